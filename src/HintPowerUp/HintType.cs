using UnityEngine;

namespace HintPowerUp
{
	/// <summary>
	/// HintType represents the possible types for Hint Power-Ups.
	/// </summary>
    [SerializeField]
    public enum HintType
    {
        /// <summary>
        /// Hint for a Card Move action.
        /// </summary>
        CardMove,

        /// <summary>
        /// Hint for a Draw Card action.
        /// </summary>
        DrawCard,

        /// <summary>
        /// Hint for a Reset Deck action.
        /// </summary>
        ResetDeck,

        /// <summary>
        /// Hint for a Magic action.
        /// </summary>
        Magic,
        
        /// <summary>
        /// Hint for a Reshuffle action.
        /// </summary>
        Reshuffle
    }

}
