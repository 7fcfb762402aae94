/*
 * Holds NodeTransition entries and finds them by matching a node's short type name
 * (GetType().Name, without namespace) against each entry's stored names. Lookups walk the list in
 * insertion order and return the first match, or null. GetDatabase hands out the list itself, so
 * edits to it change later lookups.
 */
using System.Collections.Generic;
using Jalbelio.Navigation;

/// <summary>
/// The transitions NodeTransitionsViewModel knows, looked up by the nodes' type names.
/// </summary>
public class NodeTransitionList
{
	private List<NodeTransition> database = new List<NodeTransition>();

	public int Count
	{
		get { return database.Count; }
	}

	public void Add(NodeTransition transition)
	{
		database.Add(transition);
	}

	public void Remove(NodeTransition transition)
	{
		database.Remove(transition);
	}

	public void Clear()
	{
		database.Clear();
	}

	public List<NodeTransition> GetDatabase()
	{
		return database;
	}

	/// <summary>
	/// Ignores toNodeTypeName, so when several transitions leave the same node type, the one added
	/// first wins.
	/// </summary>
	public NodeTransition ContainsFrom(Node fromNode)
	{
		foreach (NodeTransition transition in database)
		{
			if (transition.fromNodeTypeName == fromNode.GetType().Name)
			{
				return transition;
			}
		}
		return null;
	}

	public NodeTransition Contains(Node fromNode, Node toNode)
	{
		foreach (NodeTransition transition in database)
		{
			if (transition.fromNodeTypeName == fromNode.GetType().Name && transition.toNodeTypeName == toNode.GetType().Name)
			{
				return transition;
			}
		}
		return null;
	}
}
