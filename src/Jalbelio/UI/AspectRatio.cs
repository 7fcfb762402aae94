using UnityEngine;

namespace Jalbelio.UI
{
    /// <summary>
    /// Sizes from an aspect ratio given as (width, height), such as (9, 16).
    /// </summary>
    public static class AspectRatio
    {
        /// <summary>
        /// The height that goes with the width at this ratio: 900 wide at 9:16 is 1600 high.
        /// </summary>
        public static float GetHeightFromWithAndRatio(float width, Vector2 ratio)
        {
            return width * ratio.y / ratio.x;
        }
    }
}
