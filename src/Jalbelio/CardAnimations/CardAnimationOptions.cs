/*
 * Inspector-set timing, fade, ordering and card-count settings for card animations. The defaults
 * are 52 cards, 0.1 s between cards and single-card fades.
 */
using UnityEngine;

namespace Jalbelio.CardAnimations
{
	public class CardAnimationOptions : MonoBehaviour
	{

		public enum FadeMode
		{
			None,
			Single,
			All,
			AllWhilePlaying
		}

		public enum CardOrder
		{
			Suite,
			Value
		}

		public int cardCount = 52;
		public float fadeDelay = 1f;
		public float fadeDuration = .2f;
		public float delayBetweenCards = .1f;
		public FadeMode fadeMode = FadeMode.Single;
		public bool stopCardsOnPath;
		public CardOrder cardOrder = CardOrder.Suite;
    }
}
