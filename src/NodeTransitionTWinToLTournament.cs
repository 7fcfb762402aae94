/*
 * Transition from the tournament win screen to the tournament leaderboard. After a 1.6 second
 * pause, the departing element is reparented onto the destination's canvas without moving.
 */
using System;
using Jalbelio.Base;
using DG.Tweening;
using AlraVex;
using Jalbelio.Navigation;
using DrabeLia = AlraVex.DrabeLia;
using UnityEngine;
using UnityEngine.EventSystems;
using ModalChannel = Jalbelio.Events.ModalChannel;
using NavigationChannel = Jalbelio.Navigation.NavigationChannel;

[Serializable]
public class NodeTransitionTWinToLTournament : NodeTransition
{
	public NodeTransitionTWinToLTournament()
		: base("TournamentWinTransitionNode", "LeaderboardTournamentNode")
	{
	}

	protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
		Sequence mySequence = DOTween.Sequence();
		// The pause delays only the reparent. This method returns at once, and the sequence runs
		// on DOTween's clock.
		mySequence.AppendInterval(1.6f);
		mySequence.AppendCallback(() =>
			fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform)	
		);
				
		mySequence.Play();
	}

	protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
	}
}
