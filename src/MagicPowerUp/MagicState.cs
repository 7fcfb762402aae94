using UnityEngine;

namespace MagicPowerUp
{
    /// <summary>
    /// Disabled is 0, so a default value reads as blocked.
    /// </summary>
    [SerializeField]
    public enum MagicState
    {
        /// <summary>
        /// State that the Magic Power Up is in when BlockMagic is called.
        /// </summary>
        Disabled, 
        
        /// <summary>
        /// State that the Magic Power Up is in when UnblockMagic is called.
        /// </summary>
        Enabled
    }
}
