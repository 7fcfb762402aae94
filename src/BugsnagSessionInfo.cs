/*
 * Keeps a "session" tab of Bugsnag error-report metadata up to date with player state. Start
 * writes the session id once, then subscribes to six event types on the shared EventBus. Each
 * handler overwrites a single key in that tab with the latest value as a string, so a report
 * carries whatever values arrived last.
 */
using UnityEngine;

public class BugsnagSessionInfo : MonoBehaviour
{
	void Start()
	{
		AddMhCrossPromoListeners();
		Bugsnag.AddToTab("session", "MHSessionID", MHSessionID.Get());
	}

	void Update()
    {
        
    }

	void AddMhCrossPromoListeners()
	{
		// Each listener is registered with this component as its owner. Keys other than
		// MHSessionID are written only when their event arrives.
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.FacebookIdPropertyUpdate>(this, AtFacebookIdUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.FacebookBusinessTokenUpdate>(this, AtFacebookBusinessTokenUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, AtPayingStatusUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic>>(this, AtMagicQuantityUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.AiLevelPropertyUpdate>(this, AtAiLevelUpdate);
		Jalbelio.Events.EventBus.Instance.AddListener<PlayerPropertiesChannel.UserLifetimePropertyUpdate>(this, AtLifetimeReset);
	}

	void AtFacebookIdUpdate(PlayerPropertiesChannel.FacebookIdPropertyUpdate ev)
	{
		// A null id is stored as the literal text "null" rather than skipped. That way the key is
		// overwritten instead of keeping an earlier value.
		Bugsnag.AddToTab("session", "fb_id", ev.facebookId == null ? "null" : ev.facebookId.ToString());
	}
	void AtFacebookBusinessTokenUpdate(PlayerPropertiesChannel.FacebookBusinessTokenUpdate ev)
	{
		Bugsnag.AddToTab("session", "fb_btoken", ev.businessToken == null ? "null" : ev.businessToken.ToString());
	}

	void AtPayingStatusUpdate(PlayerPropertiesChannel.PayingStatusPropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "paying", ev.newValue.ToString());
	}

	void AtMagicQuantityUpdate(Jalbelio.Currencies.CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Jalbelio.Currencies.Currency.Magic> ev)
	{
		Bugsnag.AddToTab("session", "magic", ev.newValue.ToString());
	}

	void AtAiLevelUpdate(PlayerPropertiesChannel.AiLevelPropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "ai_level", ev.aiLevel.ToString());
	}

	void AtLifetimeReset(PlayerPropertiesChannel.UserLifetimePropertyUpdate ev)
	{
		Bugsnag.AddToTab("session", "lifetime", ev.lifetimeDays.ToString());
	}
}
