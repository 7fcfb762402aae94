/*
 * Transition from the game start screen into the game. The departing avatar element is reparented
 * onto the destination canvas and slides to the target position over one second. Then the start
 * avatar is returned to its pool, and the game's avatars are switched on.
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
public class NodeTransitionStartToGame : NodeTransition
{
	public NodeTransitionStartToGame(string fromNode, string toNode)
		: base(fromNode.ToString(), toNode.ToString()) {
		hideToModalWhileFromExits = false;
		showBothModalsAtFoundTransitions = true;
	}

	protected override void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
		// SetParent keeps the world position by default, so the element changes canvas without
		// jumping before DOMove tweens it.
		fromElement.transform.SetParent(toElement.transform.GetComponentInParent<Canvas>().gameObject.transform);
		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(fromElement.gameObject.transform.DOMove(toElement.transform.position, 1f));
		mySequence.AppendCallback(() =>
			{
				// Unity's == treats destroyed objects as null, so an element destroyed during the
				// tween is skipped with a warning. Other errors are logged rather than thrown out
				// of the tween callback.
				try
				{
					if(null == fromElement)
						Debug.LogWarning("NodeTransitionStartToGame fromElement is null");
					else
						AfterFinishedReleaseAvatars(fromElement);

					if(null == toElement)
						Debug.LogWarning("NodeTransitionStartToGame toElement is null");
					else
						AfterFinishedActivateGameAvatars(toElement);
				}
				catch(Exception e)
				{
					Debug.LogError(e);
				}
			}
		);
				
		mySequence.Play();
	}

	static private void AfterFinishedReleaseAvatars(NodeTransitionCommonElement fromElement)
	{
		// Destroy the avatar
		AvatarView av = fromElement.GetComponent<AvatarView> ();
		// Handles two layouts: the avatar on the element itself, where the transition component is
		// then removed, or the avatar on the element's only child. With any other child count,
		// nothing is released.
		if (av != null) {
			av.ReleaseObject ();

			// Destroy the node transition component
			GameObject.Destroy (fromElement.GetComponent<NodeTransitionCommonElement> ());
		} else if (fromElement.transform.childCount == 1) {

			av = fromElement.transform.GetChild(0).GetComponent<AvatarView>();
			if (av != null) {
				av.ReleaseObject ();
				
				// Destroy the parent
				GameObject.Destroy (fromElement);			
			}
		}
	}

	/// <summary>
	/// Passing true to GetComponentsInChildren also finds inactive avatars, so they can be switched
	/// on.
	/// </summary>
	static private void AfterFinishedActivateGameAvatars(NodeTransitionCommonElement toElement)
	{
		// Activate the local player and opp avatars in the game
		foreach (AvatarView av in toElement.gameObject.GetComponentsInChildren<AvatarView>(true))
			av.gameObject.SetActive (true);	
	}


	protected override void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement)
	{
	}
}
