/*
 * Transition from the tournament tree to the tournament win screen. The departing avatar glows if
 * it has an AvatarView and moves to the target over 0.7 seconds. It then takes the target's place
 * under the target's parent at unit scale, and the target's GameObject is destroyed.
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
public class NodeTransitionTreeToTWin : NodeTransition
{
	public NodeTransitionTreeToTWin()
		: base("TournamentTreeNode", "TournamentWinTransitionNode")
	{
	}

	protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
		fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform);
		var avatar = fromElement.GetComponent<AvatarView>();
		if (avatar != null) {
			avatar.SetGlow(true);
		}
		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(fromElement.gameObject.transform.DOMove(toElement.transform.position, 0.7f));
		mySequence.AppendCallback(() =>
			{
				if(null != fromElement) {
					// Parenting to the target's parent rather than to the target keeps the avatar
					// alive when the target's GameObject is destroyed just after.
					fromElement.transform.SetParent(toElement.transform.parent);
					// Reset scale from TreeToTransitionNode transition
					fromElement.transform.localScale = Vector3.one;
				}
				// Remove the cup
				if(toElement.gameObject != null)
					GameObject.Destroy(toElement.transform.gameObject);
			}
		);
				
		mySequence.Play();
	}

	protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
	}
}
