// Stand-in for Unity's UI graphics: Canvas, CanvasGroup, CanvasRenderer, CanvasScaler, the
// graphics (Graphic, Text, Image, RawImage) with the values the game reads back, effects,
// layout components and the GraphicRaycaster that hit-tests graphics by their rectangles.
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object
    {
    }

    public sealed class Canvas : Behaviour
    {
        public int targetDisplay;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        /// <summary>No enabled canvas above it.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) return false;
                return true;
            }
        }
    }

    /// <summary>Alpha, interactable and blocksRaycasts, combined with the parents' groups as Unity does.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>False when a group on the object or above turns interaction (or raycasts) off.</summary>
        internal static bool Allows(GameObject go, bool raycasts)
        {
            for (var t = go.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!(raycasts ? g.blocksRaycasts : g.interactable)) return false;
                }
            return true;
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;
        public void SetAlpha(float a) => alpha = a;
        public float GetAlpha() => alpha;
    }
}

namespace UnityEngine.UI
{
    /// <summary>The mesh a graphic would draw; nothing is drawn, so it holds nothing.</summary>
    public class VertexHelper
    {
        public void Clear() { }
    }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetNativeSize() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
        /// <summary>A fade completes at once: nothing is drawn, the end value is what is read back.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        /// <summary>
        /// Ignores the position and camera and only reports whether the graphic is active and
        /// enabled; Unity's Graphic.Raycast also asks the raycast filters (such as masks and image
        /// alpha tests) on the object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10;
        public int resizeTextMaxSize = 40;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        /// <summary>A size estimate (half the font size a character); nothing is laid out.</summary>
        public virtual float preferredWidth => (m_Text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        /// <summary>
        /// One fontSize per line; Unity measures the laid-out text with its font, wrapping and line
        /// spacing.
        /// </summary>
        public virtual float preferredHeight => (m_Text ?? "").Split('\n').Length * fontSize;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] private Sprite m_Sprite;
        public Type type;
        public bool preserveAspect;
        public Sprite overrideSprite { get; set; }
        public bool hasBorder => (overrideSprite ?? sprite) is Sprite s && s.border != Vector4.zero;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public override void SetNativeSize()
        {
            var s = overrideSprite ?? sprite;
            // Takes the sprite rect's size as is; Unity divides it by the sprite's pixels per unit
            // relative to the canvas reference and also sets anchorMax to anchorMin.
            if (s != null) rectTransform.sizeDelta = s.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    /// <summary>
    /// Clips nothing and does not stop raycasts; Unity's Mask hides children outside its rectangle
    /// and rejects hits there.
    /// </summary>
    public class Mask : UIBehaviour { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }
    public class Outline : Shadow { }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>The active raycast-target graphics under this canvas whose world rectangle holds the
        /// position, topmost (last drawn) first; a CanvasGroup that blocks no raycasts hides its graphics.</summary>
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var corners = new Vector3[4];
            var p = eventData.position;
            foreach (var g in GetComponentsInChildren<Graphic>().Reverse())
            {
                if (!g.raycastTarget || !g.isActiveAndEnabled || !CanvasGroup.Allows(g.gameObject, true)) continue;
                g.rectTransform.GetWorldCorners(corners);
                // Tests the screen position against the world corners with no camera conversion
                // and no call to Graphic.Raycast; Unity converts through the event camera, applies
                // each graphic's filters and sorts hits by depth.
                if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this });
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] protected float m_MatchWidthOrHeight;
        private Canvas m_Canvas;
        private float m_PrevScaleFactor = 1f;
        private float m_PrevReferencePixelsPerUnit = 100f;

        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }

        protected override void OnEnable() { m_Canvas = GetComponent<Canvas>(); Handle(); }
        protected override void OnDisable() { SetScaleFactor(1f); SetReferencePixelsPerUnit(100f); }
        protected virtual void Update() => Handle();

        protected virtual void Handle()
        {
            if (m_Canvas == null || !m_Canvas.isRootCanvas) return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: HandleConstantPixelSize(); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                case ScaleMode.ConstantPhysicalSize: HandleConstantPhysicalSize(); break;
            }
        }
        protected virtual void HandleConstantPixelSize() { SetScaleFactor(m_ScaleFactor); SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit); }
        protected virtual void HandleScaleWithScreenSize()
        {
            var size = new Vector2(Screen.width, Screen.height);
            float scale = 1f;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(size.x / m_ReferenceResolution.x, 2f), Mathf.Log(size.y / m_ReferenceResolution.y, 2f), m_MatchWidthOrHeight));
                    break;
                case ScreenMatchMode.Expand: scale = Mathf.Min(size.x / m_ReferenceResolution.x, size.y / m_ReferenceResolution.y); break;
                case ScreenMatchMode.Shrink: scale = Mathf.Max(size.x / m_ReferenceResolution.x, size.y / m_ReferenceResolution.y); break;
            }
            SetScaleFactor(scale);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }
        /// <summary>
        /// Reuses the constant pixel size values; Unity derives the scale from Screen.dpi and the
        /// physical unit settings.
        /// </summary>
        protected virtual void HandleConstantPhysicalSize() => HandleConstantPixelSize();
        protected void SetScaleFactor(float scaleFactor)
        {
            if (scaleFactor == m_PrevScaleFactor) return;
            if (m_Canvas != null) m_Canvas.scaleFactor = scaleFactor;
            m_PrevScaleFactor = scaleFactor;
        }
        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (referencePixelsPerUnit == m_PrevReferencePixelsPerUnit) return;
            if (m_Canvas != null) m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
            m_PrevReferencePixelsPerUnit = referencePixelsPerUnit;
        }
    }

    // ---------- layout: the values are kept; nothing is laid out ----------
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1, preferredHeight = -1;
    }

    public abstract class LayoutGroup : UIBehaviour { }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }
}
