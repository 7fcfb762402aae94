/*
 * Transition from the tournament win screen to the win leaderboard. At exit, it only reparents the
 * departing element onto the destination's canvas, with no tween.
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
public class NodeTransitionTWinToLWin : NodeTransition
{
	public NodeTransitionTWinToLWin()
		: base("TournamentWinTransitionNode", "LeaderboardWinNode")
	{
	}

	protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
		// SetParent keeps the world position by default, so the element stays where it is on
		// screen while it changes canvas.
		fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform);
	}

	protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
	}
}
