using AlraVex;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The marker of one card hint: shows the hinted card's value and suit over the pile it belongs
/// to, and goes back to the pool when hidden.
/// </summary>
public class CardHintViewModel : LanmeLia, IPoolRelease
{
	private CardHint cardHint;
	private CardPileModel pile;
	private SolitaireBoardCardHint owner;
	private float shownAt;

	public void SetCardHint(CardHint cardHint)
	{
		this.cardHint = cardHint;
		Text text = GetComponentInChildren<Text>(true);
		if (text != null)
		{
			text.text = CardDebug.CardValueText[cardHint.Value] + CardDebug.CardSuitText[cardHint.Suit];
		}
	}

	public void Show(CardPileModel pile, CardHint card, Transform target, SolitaireBoardCardHint owner)
	{
		this.pile = pile;
		this.owner = owner;
		if (target != null)
		{
			transform.position = target.position;
		}
		gameObject.SetActive(true);
		shownAt = Time.time;
	}

	/// <summary>
	/// Seconds since the hint was shown.
	/// </summary>
	public float GetViewTimeElapsed()
	{
		return Time.time - shownAt;
	}

	public void Hide(bool removedFromExpiredTime)
	{
		ReleaseObject();
	}

	public void ReleaseObject()
	{
		cardHint = null;
		pile = null;
		owner = null;
		PoolManager.ReleaseObject(gameObject);
	}
}
