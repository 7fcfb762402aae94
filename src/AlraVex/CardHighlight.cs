using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Highlight is not implemented
    /// - HIGHLIGHTED for cards that should be highlighted (in AI for example)
    /// - NOT_HIGHLIGHTED for cards that should have no highlight
    /// </summary>
    [SerializeField]
    public enum CardHighlight
    {
        /// <summary>
        /// HIGHLIGHTED is 0, so a default-initialized value is HIGHLIGHTED, not NOT_HIGHLIGHTED.
        /// </summary>
        HIGHLIGHTED,                                    // Card has to be highlighted
        NOT_HIGHLIGHTED                                 // Card has no highlight
    }
}
