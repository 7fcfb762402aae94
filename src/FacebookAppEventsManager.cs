/*
 * Forwards game analytics to Facebook App Events. It subscribes to the event bus when constructed
 * and logs app activation on session start and on resume. Store purchases are logged with their
 * price, and tracking events are turned into app-event names of at most 40 characters. Before each
 * log call, AddDefaultParams rebuilds one shared parameter dictionary with the app version and,
 * once a TrackingManager has arrived, one balance entry per currency. Event-specific keys are then
 * added to that same dictionary, which is passed to the SDK.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using DRADAFEN;
using AlraVex;
using UnityEngine;

public class FacebookAppEventsManager : BelriLin
{
    TrackingManager trackingManager;
    protected Dictionary<string, object> defaultEventParams;
    /// <summary>
    /// Caches the parameter key built for each currency, so the lowercased string is made only once
    /// per currency.
    /// </summary>
    protected Dictionary<CurrencyName, string> parameterCacheName = new Dictionary<CurrencyName, string>();

    /// <summary>
    /// Labels that, in the Settings category, cause the action to be logged as "Event". The string
    /// is split on ';' once per instance.
    /// </summary>
    string[] labelsForDashboardEvents = "Pre menu notification;Active menu notification;Pre details;Active details;Active action;Post details;Complete details;Post details;Event label;Open active popup;Close active popup;Button active popup;Open pre popup;Close pre popup;Button pre popup;Challenge label;Challenge started;Challenge finished".Split(';');
    const string achievementValueParameterName = "achievement_value";

	public FacebookAppEventsManager()
	{
        AddListeners();
	}
	protected virtual void AddListeners()
	{
        EventBus.Instance.AddListener<FacebookChannel.SessionStart>(this, AtSessionStart);
        EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtAppResume);
        EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchase);
        // Stores the TrackingManager handed out by its provider event; until it arrives, default
        // params carry only the app version.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TrackingManager>>(this, e => {
            trackingManager = e.instance;
        });
        EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLoggedEvent);
	}

	void RemoveListeners()
	{
        EventBus.Instance.RemoveAllListeners(this);
	}

    void LogActivateApp()
    {
        // Activation is skipped silently while the SDK is not initialized.
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
    }

	void AtSessionStart(FacebookChannel.SessionStart e)
	{
        LogActivateApp();
	}

    void AtAppResume(ApplicationChannel.ApplicationResumed e)
    {
        LogActivateApp();
    }

    void AtPurchase(IAPChannel.PurchaseEnd e)
    {
        // A notValid result still counts as a purchase but is logged with an amount of 0. For
        // example, a success at price 4.99 logs 4.99 and a notValid result logs 0. Packages whose
        // IsStorePackage() returns false are not logged.
        bool succeeded = e.package.IsStorePackage() && ((e.result == PurchaseResult.success) || (e.result == PurchaseResult.notValid));

        if (succeeded)
        {
            float amount = (e.result == PurchaseResult.success) ? e.package.price : 0.0f;
            Log("FB app events : Purchase finished " + amount + " " + e.package.currencyCode);

            // Rebuilds the shared dictionary first, so package_sku sits on top of the version and
            // balances and nothing is left over from an earlier event.
            AddDefaultParams();
            defaultEventParams["package_sku"] = e.package.GetSku();
            
            FB.LogPurchase(amount, e.package.currencyCode, defaultEventParams);
        }
    }

    void LogAdvertisingID()
    {
    }

    protected virtual void AddDefaultParams()
    {
        // The dictionary is reused and cleared rather than reallocated, so each caller sees only
        // the keys set since its own call.
        if (defaultEventParams == null)
        {
            defaultEventParams = new Dictionary<string, object>();
        }
        else
        { 
            defaultEventParams.Clear();
        }

        defaultEventParams["app_version"] = ConfigManager.ConfigVersion.GetFullVersion();

        if (trackingManager != null)
        {
            var currencies = trackingManager.GetAllCurrenciesFromProject();

            if (currencies != null)
            {
                foreach (var currencyName in currencies.Keys)
                {
                    // Balances are sent as strings under keys such as "coins_balance" for a
                    // currency whose name is Coins.
                    defaultEventParams[GetCurrencyNameParameterName(currencyName)] = currencies[currencyName].ToString();
                }
            }
            else
            {
                Logger.Error("trackingManager.GetAllCurrenciesFromProject() is null in FacebookAppEventsManager!");
            }
        }
        else
        {
            Logger.Warn("trackingManager is null in FacebookAppEventsManager!");
        }
    }

    string GetCurrencyNameParameterName(CurrencyName currencyName)
    {
        if (!parameterCacheName.ContainsKey(currencyName))
        {
            parameterCacheName.Add(currencyName, currencyName.ToString().ToLower() + "_balance");
        }

        return parameterCacheName[currencyName];
    }

    protected void LogDefaultParams()
    {
        string s = string.Empty;

        foreach (var param in defaultEventParams)
        {
            s += param.Key + "=" + param.Value.ToString() + ";";
        }

        Log("Default params = " + s);
    }

    bool IsEventValidForPlatform(TrackingChannel.LogEvent e)
    {
        // Dev-category events are never forwarded to Facebook.
        if (e.category == "Dev")
        {
            return false;
        }

        if (e.category == "Purchase" && e.action == "Order") // this is done by fb purchase event
        {
            return false;
        }

        return true;
    }

    void AtLoggedEvent(TrackingChannel.LogEvent e)
    {
        if (!IsEventValidForPlatform(e))
        {
            return;
        }

        // Must run before any key below is added, since it clears the shared dictionary.
        AddDefaultParams();

        string cat = e.category;
        string act = e.action;
        string lab = e.label;

        // categories and event-names have maximum length 40; priority cat( 4 ), act( 10 ), lab(24)

        if (cat == "Settings" && IsDashboardEventLabel(lab))
        {
            act = "Event";
        }

        // The label must parse as an integer. For example, action "Level 5" with label "3" becomes
        // achievement_value 3, and the name parts become Achi, Complete and Level 5. If parsing
        // fails, the original category, action and label are restored and the event is still sent.
        if (cat == "Achievement")
        {
            try
            {
                if (defaultEventParams.ContainsKey(achievementValueParameterName))
                {
                    throw new UnityException("Event params already contains " + achievementValueParameterName + " key");
                }

                defaultEventParams.Add(achievementValueParameterName, int.Parse(lab));
                lab = act;
                act = "Complete";
            }
            catch (System.Exception ex)
            {
                Logger.Error("Could not convert ACHIEVEMENT event to fb params! " + ex.Message);

                cat = e.category;
                act = e.action;
                lab = e.label;
            }
        }

        // Shortening known prefixes before the cut keeps more meaningful text: "Tournament
        // finished" becomes "Tourn finished", then "Tourn fini" after the 10-character limit.
        act = act.Replace("Quit modal ", "Quit ");
        act = act.Replace("Incentivized ad ", "Incent ");
        act = act.Replace("Tournament ", "Tourn ");

        // The limits 4, 10 and 24 plus the two underscores give a name of at most 40 characters.
        cat = cat.Substring(0, Mathf.Min(4, cat.Length));
        act = act.Substring(0, Mathf.Min(10, act.Length));
        lab = lab.Substring(0, Mathf.Min(24, lab.Length));    

        var name = string.Join("_", new string[] { cat, act, lab });
        name = name.Replace("+", "p"); // name must be alphanumeric

        float? val = null;

        // A zero value is sent as no value (null) rather than as 0.
        if (e.value != 0)
        {
            val = (float)e.value;
        }

        defaultEventParams["ai_level"] = e.ai_level;

        if (e.extras != null)
        {
            foreach (var extrasName in e.extras.Keys())
            {
                // Every other extra is added under its lowercased full name with a string value;
                // the CIL_ID extra is skipped.
                if (extrasName == TrackingBase.Extras.CIL_ID)
                {
                    continue;
                }

                defaultEventParams.Add(extrasName.GetFullName().ToLower(), Facebook.Unity.Utilities.ToStringNullOk(e.extras[extrasName]));
            }
        }

        FB.LogAppEvent(name, val, defaultEventParams);
    }

    bool IsDashboardEventLabel(string label)
    {
        // Exact, case-sensitive comparison against each label in turn.
        for (int i = 0; i < labelsForDashboardEvents.Length; i++)
        {
            if (labelsForDashboardEvents[i] == label)
            {
                return true;
            }
        }

        return false;
    }
}
