/*
 * Toggles an info bubble when this object is clicked while a game runs, as set by the StartGame
 * and StopGame events. Clicks go through a 0.5 second throttle to AtTouch, which plays the in or
 * out tweens found by id and publishes the open state. Deselecting an open bubble also closes it.
 * While the bubble is open, a ShopBlockerPressed listener added when the in tweens finish closes
 * it, and the out tweens remove that listener again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.Solitaire.Championships;

namespace Jalbelio.Solitaire.Championships
{
	public class GameTopItemsInfoBubbleClickHandler : MonoBehaviour, IPointerClickHandler, IDeselectHandler
	{
		public Text intoText;
		public GameObject infoButton;
		public Image infoIcon;
		public Sprite infoSpriteOpened;
		public Sprite infoSpriteClosed;
		public string tweensIdIn;
		public string tweensIdOut;

		bool canClick = false;

		ThrottleCallback eventTrigger;
		bool bubbleIsOpened = false;

		void Start ()
		{
			eventTrigger = new ThrottleCallback(AtTouch, "GameTopInfoBubbleClickHandler");
			eventTrigger.throttleTime = 0.5f;

			AttachListeners ();
		}

		private void AttachListeners()
		{
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => {
				canClick = true;
			});

			EventBus.Instance.AddListener<GameChannel.StopGame>(this, e => {
				canClick = false;
			});
		}

		private void CloseInfoBubble(ShopChannel.ShopBlockerPressed e)
		{
			StartOutAnimations();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (canClick) 
			{
				eventTrigger.Trigger ();
			}
		}

		protected void AtTouch()
		{
			if (bubbleIsOpened) 
			{
				// The second argument is true for clicks and false for the deselect path below.
				EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked (false, true));
				StartOutAnimations ();
			} 
			else 
			{
				EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked (true, true));
				StartInAnimations ();
			}
		}


		public void OnDeselect (BaseEventData eventData)
		{
			if (bubbleIsOpened) 
			{
				EventBus.Instance.Publish(new TournamentChannel.ShopHelpBubbleClicked (false, false));
				StartOutAnimations ();
			}
		}
			
		private void StartInAnimations()
		{
			// Without an id nothing happens: bubbleIsOpened stays false and the icon is unchanged.
			if (string.IsNullOrEmpty (tweensIdIn))
			{
				return;
			}

			// Published before the in tweens finish and attach this object's blocker listener, so
			// it reaches the other listeners first.
			EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());

			List<Tween> tweens2 = DOTween.TweensById (tweensIdIn);

			foreach (Tween tween in tweens2)
			{
				tween.Restart(true);
				// OnComplete replaces any earlier completion callback, so the listener and the
				// opened notice come only when each tween ends.
				tween.OnComplete(SetCloseButtonUninteractable);
			}

			// The state flips at once rather than at the end of the tween, so a quick second click
			// already plays the out tweens.
			bubbleIsOpened = true;
			infoIcon.sprite = infoSpriteOpened;
		}

		private void StartOutAnimations()
		{
			if (string.IsNullOrEmpty (tweensIdOut))
			{
				return;
			}

			List<Tween> tweens2 = DOTween.TweensById (tweensIdOut);

			foreach (Tween tween in tweens2)
			{
				tween.Restart (true);
				tween.OnComplete(SetCloseButtonInteractable);
			}

			bubbleIsOpened = false;
			infoIcon.sprite = infoSpriteClosed;
		}

		private void SetCloseButtonInteractable()
		{
			EventBus.Instance.RemoveListener<ShopChannel.ShopBlockerPressed>(this, CloseInfoBubble);
			EventBus.Instance.Publish (new ShopChannel.BalanceInfoBubbleOpened(false));
		}

		private void SetCloseButtonUninteractable()
		{
			EventBus.Instance.AddListener<ShopChannel.ShopBlockerPressed>(this, CloseInfoBubble);
			EventBus.Instance.Publish (new ShopChannel.BalanceInfoBubbleOpened(true));
		}

		private void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners (this);
		}
	}
}
