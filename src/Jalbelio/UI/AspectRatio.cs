using UnityEngine;

namespace Jalbelio.UI
{
    /// <summary>
    /// Screen proportions as width:height pairs (9:16 ...).
    /// </summary>
    public static class AspectRatio
    {
        /// <summary>
        /// The height a screen of this width has at the given width:height ratio.
        /// </summary>
        public static float GetHeightFromWithAndRatio(float width, Vector2 ratio)
        {
            return width * ratio.y / ratio.x;
        }
    }
}
