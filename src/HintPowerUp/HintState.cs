using UnityEngine;

namespace HintPowerUp
{
	/// <summary>
	/// HintState represents the possible states of the HintPowerUp. If its <b>Disabled</b>
	/// or <b>Off</b> it means that there is no hint available, otherwise <b>Lighted</b>
	/// means that a hint is available.
	/// </summary>
    [SerializeField]
    public enum HintState
    {
        /// <summary>
        /// The Hint Power-Up Button is disabled or does not exist. 
        /// </summary>
        Disabled, 

        /// <summary>
        /// The Hint Power-Up Button is enabled and there is a Hint available.
        /// </summary>
        Lighted, 

        /// <summary>
        /// The Hint Power-Up Button is enabled but there is no available Hint.
        /// </summary>
        Off
    }
}
