/*
 * Pairs up the elements that the two nodes' modals have in common and hands each pair to a
 * subclass to animate. StartExitAnimation and StartEnterAnimation each search again for the pairs,
 * then call their abstract method once per pair, from element first. The nodes, status, callback
 * and display flags are public fields set from outside; this class only reads the nodes.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Navigation;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A hand-over between the modal of a closing node ("from") and of an opening one ("to"), named
/// by the nodes' type names. Elements that carry the same NodeTransitionCommonElement.commonId in
/// both modals are animated from one to the other.
/// </summary>
[Serializable]
public abstract class NodeTransition
{
	public enum Status
	{
		NodeFromStarted,
		NodeFromFinished,
		NodeToStarted,
		NodeToFinished
	}

	public string fromNodeTypeName;
	public string toNodeTypeName;
	public Node fromNode;
	public Node toNode;
	public Status status;
	public UnityAction callback;
	public bool showBothModalsAtFoundTransitions = false;
	public bool hideToModalWhileFromExits = true;

	protected NodeTransition(string fromNodeTypeName, string toNodeTypeName)
	{
		this.fromNodeTypeName = fromNodeTypeName;
		this.toNodeTypeName = toNodeTypeName;
	}

	public void StartExitAnimation()
	{
		foreach (KeyValuePair<NodeTransitionCommonElement, NodeTransitionCommonElement> pair in FindCommonElements())
		{
			StartExitAnimationElement(pair.Key, pair.Value);
		}
	}

	public void StartEnterAnimation()
	{
		foreach (KeyValuePair<NodeTransitionCommonElement, NodeTransitionCommonElement> pair in FindCommonElements())
		{
			StartEnterAnimationElement(pair.Key, pair.Value);
		}
	}

	protected abstract void StartExitAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement);

	protected abstract void StartEnterAnimationElement(NodeTransitionCommonElement fromElement, NodeTransitionCommonElement toElement);

	/// <summary>
	/// Searches both modals' content, inactive children included (the true argument), and pairs
	/// each from element with the first to element that has the same commonId; a from element
	/// without a match is left out, and several from elements can pair with one to element.
	/// </summary>
	private List<KeyValuePair<NodeTransitionCommonElement, NodeTransitionCommonElement>> FindCommonElements()
	{
		var pairs = new List<KeyValuePair<NodeTransitionCommonElement, NodeTransitionCommonElement>>();
		// With either node or either modal missing the list is empty, so both animations do
		// nothing.
		if (fromNode == null || toNode == null || fromNode.modalView == null || toNode.modalView == null)
		{
			return pairs;
		}

		NodeTransitionCommonElement[] toElements = toNode.modalView.myContentGO.GetComponentsInChildren<NodeTransitionCommonElement>(true);
		foreach (NodeTransitionCommonElement fromElement in fromNode.modalView.myContentGO.GetComponentsInChildren<NodeTransitionCommonElement>(true))
		{
			foreach (NodeTransitionCommonElement toElement in toElements)
			{
				if (toElement.commonId == fromElement.commonId)
				{
					pairs.Add(new KeyValuePair<NodeTransitionCommonElement, NodeTransitionCommonElement>(fromElement, toElement));
					break;
				}
			}
		}

		return pairs;
	}

	public override string ToString()
	{
		return fromNodeTypeName + "->" + toNodeTypeName;
	}
}
