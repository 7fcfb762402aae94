/*
 * Declares the message types that shop code publishes on the event bus: modal opened and finished,
 * in-round conversion, the blocker and info bubbles, currency animations, pack receipt, and gift
 * and welcome notifications. Each message is a nested type that derives from ShopChannel, so all
 * of them inherit channelName, and the shop modal subscribes to specific nested types. Types under
 * ShopEvent carry the ShopModel of the shop that raised them. Only their constructors set that
 * model, because the setter is protected. The generic types are parameterised by a Currency
 * subtype, so a listener can subscribe for one currency at a time.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Currencies;

public class ShopChannel : GameEvent
{
	public string channelName = "ShopChannel";

	#region shop events
	/// <summary>
	/// Base for events tied to one shop. Subclasses whose constructors take no model, such as
	/// BalanceInfoBubbleOpened and ShopBlockerPressed, leave shopModel null.
	/// </summary>
	public class ShopEvent : ShopChannel
	{
		public ShopModel shopModel { get; protected set; }
	}

	public class ShopModalOpened : ShopEvent
	{
		public Transform modalParent;
		/// <summary>
		/// The shop modal sets this true when the IAP package-status callback has not run yet or
		/// the model has no packages.
		/// </summary>
		public bool loadFailed;

		/// <summary>
		/// This constructor leaves modalParent null and loadFailed false.
		/// </summary>
		public ShopModalOpened(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}

		public ShopModalOpened(ShopModel shopModel, Transform parent, bool loadFailed)
		{
			this.shopModel = shopModel;
			this.modalParent = parent;
			this.loadFailed = loadFailed;
		}
	}

	public class ConvertDuringRoundOpened : ShopEvent
	{
		public Transform modalParent;

		public ConvertDuringRoundOpened(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}

		public ConvertDuringRoundOpened(ShopModel shopModel, Transform parent)
		{
			this.shopModel = shopModel;
			this.modalParent = parent;
		}
	}

	public class ShopModalFinished : ShopEvent
	{
		public bool userPurchased;
		/// <summary>
		/// Uses the same rule as on open, but it is computed again at finish time, so it can differ
		/// from the value sent when the modal opened.
		/// </summary>
		public bool loadFailed;

		public ShopModalFinished(ShopModel shopModel, bool userPurchased, bool loadFailed)
		{
			this.shopModel = shopModel;
			this.userPurchased = userPurchased;
			this.loadFailed = loadFailed;
		}
	}

	public class ConvertDuringRoundFinished : ShopEvent
	{
		public bool userPurchased;

		public ConvertDuringRoundFinished(ShopModel shopModel, bool userPurchased)
		{
			this.shopModel = shopModel;
			this.userPurchased = userPurchased;
		}
	}

	public class BalanceInfoBubbleOpened : ShopEvent
	{
		/// <summary>
		/// True when a balance info bubble opens and false when it closes. The shop modal copies
		/// this into its blocker overlay and uses it to make a close click dismiss the bubble
		/// first.
		/// </summary>
		public bool bubbleOpened;

		public BalanceInfoBubbleOpened(bool bubbleOpened)
		{
			this.bubbleOpened = bubbleOpened;
		}
	}

	/// <summary>
	/// Carries no model. The shop modal publishes it from the blocker click and also from a close
	/// attempt while an info bubble is open.
	/// </summary>
	public class ShopBlockerPressed : ShopEvent
	{

	}

	public class UseCurrencyInShop<T> : ShopEvent where T : Currency
	{
		public UseCurrencyInShop(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}
	}

	/// <summary>
	/// Derives directly from ShopChannel and not from ShopEvent, so it carries no shop model.
	/// </summary>
	public class CurrencyAnimationFinished<T> : ShopChannel where T : Currency
	{
		/// <summary>
		/// Defaults to true. When it is true the shop modal finishes itself; when it is false the
		/// modal only allows closing again.
		/// </summary>
		public bool closeModal = true;

		public CurrencyAnimationFinished()
		{

		}
		
		public CurrencyAnimationFinished(bool closeModal)
		{
			this.closeModal = closeModal;
		}
	}

	public class ShopHelpBubbleOpened : ShopEvent
	{
		public ShopHelpBubbleOpened(ShopModel shopModel)
		{
			this.shopModel = shopModel;
		}
	}

	public class CurrencyInfoBubbleOpened : ShopEvent
	{
		public CurrencyName currencyName;
		/// <summary>
		/// Another modal linked to the bubble, or null when there is none.
		/// </summary>
		public Jalbelio.Base.LanmeLia otherModal = null;

		public CurrencyInfoBubbleOpened(ShopModel shopModel, CurrencyName currencyName, Jalbelio.Base.LanmeLia otherModal)
		{
			this.shopModel = shopModel;
			this.currencyName = currencyName;
			this.otherModal = otherModal;
		}
	}

	public class CurrencyPackReceived<T> : ShopChannel where T : Currency
	{
		/// <summary>
		/// Can only be set by the constructors.
		/// </summary>
		public Vector3 packPosition { get; private set; }
		public bool withDailyFree = false;
		public bool fromConversion = false;

		public CurrencyPackReceived(Vector3 position)
		{
			packPosition = position;
		}

		/// <summary>
		/// The constructors fill position, then the daily-free flag, then the conversion flag; any
		/// flag left out stays false.
		/// </summary>
		public CurrencyPackReceived(Vector3 position, bool withDF)
		{
			packPosition = position;
			withDailyFree = withDF;
		}

		public CurrencyPackReceived(Vector3 position, bool withDF, bool fromConversion)
		{
			packPosition = position;
			withDailyFree = withDF;
			this.fromConversion = fromConversion;
		}
	}

    public class GiftModalOpened : ShopChannel
    {
        public Jalbelio.Shops.Gift.GiftModal.GiftType giftType;

        public GiftModalOpened(Jalbelio.Shops.Gift.GiftModal.GiftType giftType)
        {
            this.giftType = giftType;
        }
    }

    public class GiftModalClaimed : ShopChannel
    {
        public Jalbelio.Shops.Gift.GiftModal.GiftType giftType;
        public CurrencyName currency;
        public int currencyQuantity;

        public GiftModalClaimed(Jalbelio.Shops.Gift.GiftModal.GiftType giftType, CurrencyName currency, int currencyQuantity)
        {
            this.giftType = giftType;
            this.currency = currency;
            this.currencyQuantity = currencyQuantity;
        }
    }

	/// <summary>
	/// Marker event with no payload.
	/// </summary>
	public class WelcomeGiftAvailable : ShopChannel { }

	public class WelcomeGiftModalOpened : ShopChannel
	{
		/// <summary>
		/// Records how the welcome gift modal was reached.
		/// </summary>
		public enum Source {Icon, Automatically, GiveUp}

		public Source source;

		public WelcomeGiftModalOpened(Source source)
		{
			this.source = source;
		}
	}

	public class WelcomeGiftAvailableInNewGameShop : ShopChannel { }

	public class WelcomePackageAvailable : ShopChannel { }

	#endregion shop events
}
