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
                foreach (var go in root.GetComponentsInChildren<Transform>().Where(Shown).Select(t => t.gameObject))
                    yield return PathOf(go) + Details(go);
            var others = roots.Where(r => r.GetComponentInChildren<Canvas>() == null).Select(r => r.name).ToList();
            if (others.Count > 0) yield return "(other roots: " + string.Join(", ", others) + ")";
        }

        /// <summary>False under an object scaled to nothing (a popup hidden by its OUT animation).</summary>
        private static bool Shown(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t.localScale == Vector3.zero) return false;
            return true;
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
            return new PointerEventData(EventSystem.current) { position = center, pressPosition = center };
        }

        /// <summary>Pointer enter, down, up, click and exit on the object, each to its handler in the hierarchy;
        /// the click goes where the press went, as the input module does.</summary>
        public static void Tap(GameObject go)
        {
            var data = Pointer(go);
            data.pointerEnter = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? clickHandler;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            if (pressed != null && pressed == clickHandler) ExecuteEvents.Execute(clickHandler, data, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerExitHandler);
        }

        /// <summary>Begin-drag and drag on the first object's drag handler, then drop onto the second and end-drag.
        /// The drag is held longer than a flick, and the pointer moves on until the dragged object, which may lag
        /// behind it, is over the second.</summary>
        public static void Drag(GameObject from, GameObject to)
        {
            var data = Pointer(from);
            var dragged = ExecuteEvents.GetEventHandler<IDragHandler>(from);
            ExecuteEvents.Execute(dragged, data, ExecuteEvents.beginDragHandler);
            Engine.Run(0.5f);
            var target = Pointer(to).position;
            for (int i = 0; i < 10 && dragged != null && Vector2.Distance(Pointer(dragged).position, target) > 1f; i++)
            {
                data.delta = (target - Pointer(dragged).position) * 0.5f;
                data.position += data.delta;
                ExecuteEvents.Execute(dragged, data, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.ExecuteHierarchy(to, data, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(dragged, data, ExecuteEvents.endDragHandler);
        }
    }
}
