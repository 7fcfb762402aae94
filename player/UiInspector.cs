using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The player's view of the screen: the active objects under the canvases by path, found
    /// again by that path, and taps and drags delivered to them through the EventSystems
    /// handlers, as the input module would. A name shared by siblings gets "#2", "#3"... in its path.
    /// </summary>
    public static class UiInspector
    {
        public static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.parent)
            {
                var siblings = t.parent != null ? t.parent.Cast<Transform>().Select(c => c.gameObject) : Engine.Roots;
                int n = siblings.Where(s => s.activeSelf && s.name == t.name).TakeWhile(s => s != t.gameObject).Count();
                parts.Insert(0, n == 0 ? t.name : t.name + "#" + (n + 1));
            }
            return string.Join("/", parts);
        }

        /// <summary>The active object at the path, or null.</summary>
        public static GameObject Find(string path)
        {
            IEnumerable<GameObject> level = Engine.Roots;
            GameObject found = null;
            foreach (var part in path.Trim('/').Split('/'))
            {
                var name = part;
                int index = 1;
                int hash = part.LastIndexOf('#');
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out var i)) { name = part.Substring(0, hash); index = i; }
                found = level.Where(g => g.activeInHierarchy && g.name == name).Skip(index - 1).FirstOrDefault();
                if (found == null) return null;
                level = found.transform.Cast<Transform>().Select(c => c.gameObject);
            }
            return found;
        }

        /// <summary>One line per active object under a canvas root, with what it shows; then the other roots.</summary>
        public static IEnumerable<string> Describe()
        {
            var roots = Engine.Roots.Where(r => r.activeInHierarchy).ToList();
            foreach (var root in roots.Where(r => r.GetComponentInChildren<Canvas>() != null))
                foreach (var go in root.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
                    yield return PathOf(go) + Details(go);
            var others = roots.Where(r => r.GetComponentInChildren<Canvas>() == null).Select(r => r.name).ToList();
            if (others.Count > 0) yield return "(other roots: " + string.Join(", ", others) + ")";
        }

        private static string Details(GameObject go)
        {
            var s = "";
            if (go.GetComponent<Text>() is Text text && text.enabled) s += " text=\"" + text.text.Replace("\n", "\\n") + "\"";
            if (go.GetComponent<Image>() is Image image && image.enabled && image.sprite != null) s += " image=" + image.sprite.name;
            if (go.GetComponent<Button>() is Button button) s += button.IsInteractable() ? " [button]" : " [button, not interactable]";
            if (go.GetComponent<Toggle>() is Toggle toggle) s += toggle.isOn ? " [toggle on]" : " [toggle off]";
            return s;
        }

        private static PointerEventData Pointer(GameObject at)
        {
            var corners = new Vector3[4];
            ((RectTransform)at.transform).GetWorldCorners(corners);
            var center = (corners[0] + corners[2]) * 0.5f;
            var data = new PointerEventData(EventSystem.current) { position = center, pressPosition = center };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = at, screenPosition = center };
            return data;
        }

        /// <summary>Pointer enter, down, up, click and exit on the object, each to its handler in the hierarchy.</summary>
        public static void Tap(GameObject go)
        {
            var data = Pointer(go);
            data.pointerEnter = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            data.eligibleForClick = true;
            data.rawPointerPress = go;
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? clickHandler;
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.pointerPress != null && data.pointerPress == clickHandler)
            {
                data.clickCount = 1;
                data.clickTime = Time.unscaledTime;
                ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerExitHandler);
        }

        /// <summary>Begin-drag and drag on the first object, then drop onto the second and end-drag.</summary>
        public static void Drag(GameObject from, GameObject to)
        {
            var data = Pointer(from);
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(from);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
            data.dragging = true;
            var target = Pointer(to);
            data.delta = target.position - data.position;
            data.position = target.position;
            data.pointerCurrentRaycast = target.pointerCurrentRaycast;
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(to, data, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;
        }
    }
}
