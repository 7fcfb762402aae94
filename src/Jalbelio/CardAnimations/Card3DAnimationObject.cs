/*
 * Stores per-card placement data for a 3D animation as an asset. Each CardData holds position,
 * rotation, scale, a back-face flag, and the suit and value kept as ints so Unity serializes them.
 * GetCardData scans the array for an entry that matches a suit and value.
 */
using System;
using AlraVex;
using UnityEngine;

namespace Jalbelio.CardAnimations
{
	[Serializable]
	public class Card3DAnimationObject : ScriptableObject
	{

		[SerializeField]
		public CardData[] cards;


		/// <summary>
		/// Linear search that returns the first match, or null when no entry matches.
		/// </summary>
		public CardData GetCardData(CardSuit suit, CardValue value)
		{
            for (int i = 0; i < cards.Length; i++)
            {
                if (cards[i].GetCardSuit() == suit && cards[i].GetCardValue() == value)
                    return cards[i];
            }
            return null;
		}

	}

	[Serializable]
	public class CardData
	{
		[SerializeField]
		private Vector3 position;
		[SerializeField]
		private Vector3 rotation;
		[SerializeField]
		private Vector3 scale = new Vector3(1f,1f,1f);
		[SerializeField]
		private bool backFace;
        [SerializeField]
        private int suit;
        [SerializeField]
        private int value;

		/// <summary>
		/// This overload sets no suit or value, so both stay 0 and read back as whichever enum
		/// members have the value 0.
		/// </summary>
		public CardData(Vector3 position, Vector3 rotation, Vector3 scale, bool backFace = false)
		{
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
			this.backFace = backFace;
		}

        public CardData(Vector3 position, Vector3 rotation, Vector3 scale, CardSuit suit, CardValue value)
		{
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
			this.suit = (int) suit;
            this.value = (int) value;
			this.backFace = false;
		}

		public Vector3 GetPosition()
		{
			return position;
		}

		public Vector3 GetRotation()
		{
			return rotation;
		}

		public Vector3 GetScale()
		{
			return scale;
		}


		public bool IsBackFace()
		{
			return backFace;
		}


        public CardSuit GetCardSuit()
        {
            return (CardSuit) suit;
        }

        public CardValue GetCardValue()
        {
            return (CardValue) value;
        }

        public override string ToString()
        {
            return String.Format("[CardData] " + ((CardSuit)suit).ToString() + " " + ((CardValue)value).ToString());
        }
    }
}
