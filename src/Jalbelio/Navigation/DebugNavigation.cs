/*
 * In debug builds, draws the navigation stack as a grid of UI boxes whenever a DebugFullNavStack
 * event arrives. The event text is parsed line by line. The part before the first ':' becomes a
 * box in a vertical column under a fresh root. Each '|'-separated item after it becomes a box in a
 * row to the right of that box. Every new event destroys the previous tree and rebuilds it from
 * scratch.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Jalbelio.Events;
using UnityEngine;
using Jalbelio.Base;
using UnityEngine.UI;

namespace Jalbelio.Navigation
{
    public class DebugNavigation : LanmeLia
    {
        const string listSeparator = "|";
        const string titleSeparator = ":";
        /// <summary>
        /// Offsets are local to the parent. Each title box sits 60 units below the previous one,
        /// and each item box sits 105 units right of the previous sibling, which is the cell width
        /// of 100 plus a 5-unit gap.
        /// </summary>
        const int verticalSpacing = -60;
        const int horizontalSpacing = 105;

        Vector2 cellSize = new Vector2(100, 50);
        Font font;
        GameObject root;

        private void Start()
        {
            // Outside debug builds no font is loaded and no listener is registered, so the
            // component stays inert.
            if (!UnityEngine.Debug.isDebugBuild)
            {
                return;
            }

            font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
            EventBus.Instance.AddListener<NavigationChannel.DebugFullNavStack>(this, AtDebugFullNavStack);
            
        }

        private void AtDebugFullNavStack(NavigationChannel.DebugFullNavStack e) 
        {
            // Stops any earlier build so that only the latest event's stack is drawn.
            StopAllCoroutines();
            StartCoroutine(Create(e.fullNavStackAsString));
        }

        IEnumerator Create(string s)
        {
            Clear();
            
            string[] lines = s.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            root = CreateEmpty(gameObject);
            
            foreach (string line in lines)
            {
                // Example: "A : B|C|" splits into the title "A " and the rest " B|C|", which gives
                // the items "B" and "C" after trimming. Only the first two colon-separated pieces
                // are used.
                string[] separateSub = line.Split(new[] { titleSeparator }, StringSplitOptions.RemoveEmptyEntries);
                GameObject parentGo = AddChild(separateSub[0], root, true);
                
                if (separateSub.Length > 1)
                {
                    string[] subs = separateSub[1].Split(new[] { listSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string sub in subs)
                    {
                        string t = sub.Trim();
                        if (t.Length > 0)
                        {
                            AddChild(t, parentGo);
                        }
                    }
                }

            }

            // All the work runs before this first yield, so the coroutine finishes inside the
            // StartCoroutine call.
            yield break;
        }

        void Clear()
        {
            if (root != null)
            {
                // Destroying the root removes every box beneath it, and Create then assigns a new
                // root.
                Destroy(root);
            }
        }

        GameObject CreateEmpty(GameObject parentGO, bool hasText = false)
        {
            GameObject emptyGO = new GameObject();
            emptyGO.name = "Empty";
            emptyGO.transform.parent = parentGO.transform;
            emptyGO.transform.localPosition = Vector3.zero;
            emptyGO.AddComponent<RectTransform>().sizeDelta = cellSize;
            emptyGO.AddComponent<CanvasRenderer>();
            emptyGO.AddComponent<Image>();

            if (hasText)
            {
                GameObject ogTextGO = new GameObject();
                ogTextGO.name = "Text";
                ogTextGO.transform.parent = emptyGO.transform;
                ogTextGO.transform.localPosition = Vector3.zero;
                ogTextGO.AddComponent<RectTransform>().sizeDelta = cellSize;
                ogTextGO.AddComponent<CanvasRenderer>();
                Text text = ogTextGO.AddComponent<Text>();
                text.font = font;
                text.color = Color.black;
                text.alignment = TextAnchor.MiddleCenter;
            }

            return emptyGO;
        }

        GameObject AddChild(string name, GameObject parentGo, bool vertical = false)
        {
            Vector3 backOfLastChildInChildren = Vector3.zero;
            if (parentGo.transform.childCount > 0)
            {
                // The last existing child gives the base position. Under root, the first title
                // lands at (0,-60) and the next at (0,-120). Under a title box, the first child is
                // that box's own Text object at zero, so items land at x=105, 210 and so on.
                Transform backChild = parentGo.transform.GetChild(parentGo.transform.childCount - 1);
                backOfLastChildInChildren = backChild.localPosition;
            }

            GameObject go = this.CreateEmpty(parentGo, true);
            go.name = name;

            if (vertical)
            {
                go.transform.localPosition = backOfLastChildInChildren + new Vector3(0, verticalSpacing, 0);
            }
            else
            {
                go.transform.localPosition = backOfLastChildInChildren + new Vector3(horizontalSpacing, 0, 0);
            }

            go.GetComponentInChildren<Text>().text = SplitCamelCase(name);

            return go;
        }

        string SplitCamelCase(string input)
        {
            // Puts a space before each uppercase letter and trims the result, so "ShopPopup"
            // becomes "Shop Popup".
            return Regex.Replace(input, "([A-Z])", " $1", RegexOptions.Compiled).Trim();
        }
    }
}
