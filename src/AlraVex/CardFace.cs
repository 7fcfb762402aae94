using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Face CardAspect:
    ///  - FACEUP for cards that should be displayed with face up
    /// - FACEDOWN for cards that should be displayed face down
    /// </summary>
    [SerializeField]
    public enum CardFace
    {
        /// <summary>
        /// FACEDOWN is 0, so a default-initialized card face is FACEDOWN.
        /// </summary>
        FACEDOWN,                                        // Card facedown
        FACEUP
    }
}
