/*
 * Holds the debug menu as a tree of named nodes, each with an optional no-argument action. Paths
 * given as string arrays are walked one segment at a time. AddChildNode creates missing
 * intermediate nodes with null actions and puts the leaf at the last segment. RemoveChildNode
 * follows existing nodes, then prunes ancestors left empty. Sibling names are unique, children are
 * re-sorted by name after each insertion, and adding an existing name only overwrites its action.
 * A subclass overrides HasAction, HasParameter, GetDefaultParameter and InvokeAtion to carry a
 * string parameter.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using System;

namespace Jalbelio.DebugMenu
{
    public class DebugMenuTreeNode
    {
        /// <summary>
        /// Set when this node is attached by AddChildNode; pruning climbs through it.
        /// </summary>
        public DebugMenuTreeNode parent;

        /// <summary>
        /// Stays null until the first child is added, and Clear sets it back to null, so
        /// GetChildren can return null.
        /// </summary>
        List<DebugMenuTreeNode> children;
        public string name;
        public UnityAction action;

        public DebugMenuTreeNode(string name, UnityAction action)
        {
            this.name = name;
            this.action = action;
        }

        public DebugMenuTreeNode FindChild(string childName)
        {
            if (children == null || children.Count == 0)
            {
                return null;
            }
            foreach (DebugMenuTreeNode child in children)
            {
                if (child.name == childName)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: {"Cheats","Add Magic"} finds or creates "Cheats" with a null action, then
        /// recurses with {"Add Magic"} to place the leaf. An empty path does nothing.
        /// </summary>
        public void AddChildNode(string[] path, UnityAction action)
        {
            if (path.Length == 0)
            {
                return;
            }
            if (path.Length == 1)
            {
                AddChildNode(new DebugMenuTreeNode(path[0], action));
            }
            else
            {
                DebugMenuTreeNode child = FindChild(path[0]);
                string[] pathRemovedFirstElement = RemoveFirstElement(path);
                if (child == null)
                {
                    // The return value is the node that is actually in the tree, so the recursion
                    // continues on it.
                    child = AddChildNode(new DebugMenuTreeNode(path[0], null));
                }
                child.AddChildNode(pathRemovedFirstElement, action);
            }
        }

        public void AddChildNode(string[] path, UnityAction<string> action, string defaultParamValue)
        {
            if (path.Length == 0)
            {
                return;
            }
            if (path.Length == 1)
            {
                AddChildNode(new DebugMenuTreeNodeWithParameter(path[0], action, defaultParamValue));
            }
            else
            {
                DebugMenuTreeNode child = FindChild(path[0]);
                string[] pathRemovedFirstElement = RemoveFirstElement(path);
                if (child == null)
                {
                    child = AddChildNode(new DebugMenuTreeNode(path[0], null));
                }
                child.AddChildNode(pathRemovedFirstElement, action, defaultParamValue);
            }
        }

        protected DebugMenuTreeNode AddChildNode(DebugMenuTreeNode childNode)
        {
            // A same-named sibling is kept and only its action field takes the new node's action;
            // the new node, including any subclass data, is dropped.
            DebugMenuTreeNode existingNode = FindChild(childNode.name);
            if (existingNode != null)
            {
                existingNode.action = childNode.action;
                return existingNode;
            }
            if (children == null)
            {
                children = new List<DebugMenuTreeNode>();
            }
            children.Add(childNode);
            childNode.parent = this;
            // Re-sorted after every insert; string.CompareTo orders by the current culture.
            SortChildren();
            return childNode;
        }

        public void RemoveChildNode(string[] path)
        {
            if (path.Length == 0)
            {
                return;
            }
            if (path.Length == 1)
            {
                RemoveChildNode(path[0]);
            }
            else
            {
                DebugMenuTreeNode child = FindChild(path[0]);
                if (child != null)
                {
                    string[] pathRemovedFirstElement = RemoveFirstElement(path);
                    child.RemoveChildNode(pathRemovedFirstElement);
                }
            }
        }

        /// <summary>
        /// After removal, a node that is not named "root", has no action and has no children left
        /// asks its parent to remove it. This can cascade upward; for example, removing {"A","B"}
        /// when A held only B also removes A from root.
        /// </summary>
        protected void RemoveChildNode(string childName)
        {
            DebugMenuTreeNode childNode = FindChild(childName);
            if (childNode != null)
            {
                children.Remove(childNode);
                if (this.name != "root" && action == null)
                {
                    if (children == null || children.Count == 0)
                    {
                        DebugMenuTreeNode parentNode = this.parent;
                        parentNode.RemoveChildNode(this.name);
                    }
                }
            }
        }

        protected void SortChildren()
        {
            children.Sort(
                (DebugMenuTreeNode x, DebugMenuTreeNode y) => { return x.name.CompareTo(y.name); }
            );
        }

        public UnityAction GetActionForChild(string childName)
        {
            DebugMenuTreeNode node = FindChild(childName);
            if (node != null)
            {
                return node.action;
            }
            return null;
        }

        /// <summary>
        /// Returns null before any child is added; otherwise maps each child name to its plain
        /// action, which is null for intermediate and parameterised nodes. Sibling names are
        /// unique, so Add does not meet a duplicate key.
        /// </summary>
        public Dictionary<string, UnityAction> GetActionList()
        {
            if (children == null)
            {
                return null;
            }
            Dictionary<string, UnityAction> returnDictionary = new Dictionary<string, UnityAction>();
            foreach (var node in children)
            {
                returnDictionary.Add(node.name, node.action);
            }
            return returnDictionary;
        }

        /// <summary>
        /// After this call, GetChildren and GetActionList return null.
        /// </summary>
        public void Clear()
        {
            if (this.children != null)
            {
                this.children.Clear();
            }
            this.children = null;
        }

        /// <summary>
        /// Returns a copy without index 0; every caller passes at least two elements.
        /// </summary>
        protected string[] RemoveFirstElement(string[] source)
        {
            var newList = new List<string>(source);
            newList.RemoveAt(0);
            var result = newList.ToArray();
            return result;
        }

        public List<DebugMenuTreeNode> GetChildren()
        {
            return children;
        }

        public virtual bool HasAction()
        {
            return this.action != null;
        }

        public virtual bool HasParameter()
        {
            return false;
        }

        public virtual string GetDefaultParameter()
        {
            return string.Empty;
        }

        /// <summary>
        /// The base node ignores param.
        /// </summary>
        public virtual void InvokeAtion(string param)
        {
            if (action != null)
            {
                action();
            }
        }
    }
}
