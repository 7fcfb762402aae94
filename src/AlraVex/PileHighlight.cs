using UnityEngine;

namespace AlraVex
{
    [SerializeField]
    public enum PileHighlight
    {
        /// <summary>
        /// HIGHLIGHTED is 0, so a default value is HIGHLIGHTED.
        /// </summary>
        HIGHLIGHTED,                                    // Card has to be highlighted
        NOT_HIGHLIGHTED                                 // Card has no highlight
    }
}
