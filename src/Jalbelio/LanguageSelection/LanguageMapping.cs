/*
 * Serializable pairing of a country ID string with its flag sprite, for Unity serialization.
 */
using UnityEngine;

namespace Jalbelio.LanguageSelection
{
	[System.Serializable]
	public struct LanguageMapping
	{
		public string countryID;
		public Sprite countryFlag;
	}
}
