/*
 * Keeps registered debug actions in a tree addressed by '/'-separated paths and tracks which node
 * the menu is showing. Add and Remove split the path and pass the segments to the root node, while
 * Select moves the current node down by child name and GoBack moves it up to its parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Jalbelio.DebugMenu
{
    public class DebugMenuTree
    {
        const string pathSeparator = "/";

        DebugMenuTreeNode root;
        DebugMenuTreeNode currentNode;

        public DebugMenuTree()
        {
            root = new DebugMenuTreeNode("root", null);
            currentNode = root;
        }

        public void Add (String path, UnityAction action)
        {
            // Empty segments are dropped, so 'Cheats//Gold/' becomes ['Cheats', 'Gold'].
            string[] pathArray = path.Split(new string[] { pathSeparator}, StringSplitOptions.RemoveEmptyEntries);

            root.AddChildNode(pathArray, action);
        }

        public void Add (String path, UnityAction<string> action, string defaultValue)
        {
            string[] pathArray = path.Split(new string[] { pathSeparator}, StringSplitOptions.RemoveEmptyEntries);

            root.AddChildNode(pathArray, action, defaultValue);
        }

        public void Remove (String path)
        {
            string[] pathArray = path.Split(new string[] { pathSeparator}, StringSplitOptions.RemoveEmptyEntries);

            root.RemoveChildNode(pathArray);
            // The view returns to the root after a removal, so it cannot stay on a deleted
            // submenu.
            currentNode = root;
        }

        public void Select (string name)
        {
            // An unknown name leaves the current node unchanged.
            var newNode = currentNode.FindChild(name);
            if (newNode != null)
            {
                currentNode = newNode;
            }
        }

        public void GoBack ()
        {
            // The root is recognised by its name, so going back from it does nothing.
            if (currentNode.name == "root")
            {
                return;
            }

            currentNode = currentNode.parent;
        }

        public Dictionary<string, UnityAction> GetActionList ()
        {
            return currentNode.GetActionList();
        }

        public List<DebugMenuTreeNode> GetActionNodes ()
        {
            return currentNode.GetChildren();
        }
        
        public void Clear ()
        {
            root.Clear();
        }

        public bool IsAtRoot()
        {
            return currentNode == root;
        }
    }
}
