/*
 * Transition from the tournament tree to the game start screen. The departing avatar is reparented
 * onto the destination canvas, glows, moves to the target over two seconds, and is then parented
 * under the target element.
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
public class NodeTransitionTreeToStart : NodeTransition
{
	public NodeTransitionTreeToStart()
		: base("TournamentTreeNode", "GameStartNode")
	{
	}

	protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
		fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform);
		fromElement.GetComponent<AvatarView>().SetGlow(true);
		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(fromElement.gameObject.transform.DOMove(toElement.transform.position, 2f));
		mySequence.AppendCallback(() =>
			{
				// The null check uses Unity's overload, so an element destroyed during the move is
				// not reparented.
				if(null != fromElement)
					fromElement.transform.SetParent(toElement.transform);
			}
		);
				
		mySequence.Play();
	}

	protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
	}
}
