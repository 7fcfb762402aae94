/*
 * Turns event bus traffic into Google Analytics hits on the GoogleAnalyticsV4 component of the
 * same object. Start wires three listeners: one stores the TrackingManager once a provider request
 * delivers it, one turns each logged event into an event hit, and one turns finished store
 * purchases into an item hit and a transaction hit. Every hit passes through AddParams, which adds
 * the app version. Once the tracking manager has arrived, AddParams also adds currency balances.
 */
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using static Jalbelio.Events.TrackingChannel;
using Jalbelio.Base;
using Jalbelio.Currencies;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using static DRADAFEN.IAPChannel;
using System;

public class GoogleAnalyticsTracker : LanmeLia
{
    public GoogleAnalyticsV4 googleAnalytics;

    private const string affliliation = "Google Play Store";

    /// <summary>
    /// Stays null until a ProviderRequestAsync delivers the manager, and until then AddParams skips
    /// the currency balances.
    /// </summary>
    private TrackingManager trackingManager = null;

    void Start()
    {
        base.Start();
        googleAnalytics = GetComponent<GoogleAnalyticsV4>();
        EventBus.Instance.AddListener<ProviderRequestAsync<TrackingManager>>(this, (providerRequest) =>
        {
            trackingManager = providerRequest.instance;
        });
        EventBus.Instance.AddListener<LogEvent>(this, AtLoggedEvent);
        EventBus.Instance.AddListener<PurchaseEnd>(this, AtPurchaseEnd);
    }

    /// <summary>
    /// Drops every listener registered with this component as owner, so the bus no longer calls
    /// into a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        EventBus.Instance.RemoveAllListeners(this);
    }

    /// <summary>
    /// Filters out the "Dev" category and Purchase/Order events, so neither produces an event hit.
    /// </summary>
    bool IsEventValidForPlatform(LogEvent e)
    {
        if (e.category == "Dev")
        {
            return false;
        }
        if (e.category == "Purchase" && e.action == "Order")
        {
            return false;
        }

        return true;
    }

    private void AtLoggedEvent(LogEvent e)
    {
        if (googleAnalytics == null)
        {
            throw new UnityException("GAT: GAV4 object not present!");
        }
        if (!IsEventValidForPlatform(e))
        {
            return;
        }
        var eventBuilder = new EventHitBuilder();
        // For an XPromo Install event labelled AppsFlyer that carries a campaign name extra, the
        // label sent is that campaign name instead of e.label, and a null name is sent as the text
        // "null".
        if (e.category == "XPromo" && e.action == "Install" && e.label == "AppsFlyer" && e.extras != null && e.extras.ContainsKey(AlraVex.TrackingBase.Extras.CAMPAIGN_NAME))
        {
            var campaignName = e.extras[AlraVex.TrackingBase.Extras.CAMPAIGN_NAME];
            if (campaignName == null)
            {
                campaignName = "null";
            }
            eventBuilder.SetEventCategory(e.category).SetEventAction(e.action).SetEventLabel(campaignName).SetEventValue(e.value);
        }
        else
        {
            eventBuilder.SetEventCategory(e.category).SetEventAction(e.action).SetEventLabel(e.label).SetEventValue(e.value);
        }

        int id;
        GoogleAnalyticsCustomDefinitions.Type type;
        if (e.extras != null)
        {
            // Each extra key is lower-cased and resolved. A dimension takes the raw string, and a
            // metric takes the value parsed with float.Parse, which throws on non-numeric text. A
            // key outside GetType's list makes IsValid throw.
            foreach (var param in e.extras.Keys())
            {
                if (GoogleAnalyticsCustomDefinitions.IsValid(param.GetFullName().ToLower(), out id, out type))
                {
                    if (type == GoogleAnalyticsCustomDefinitions.Type.Dimension)
                    {
                        eventBuilder.SetCustomDimension(id, e.extras[param]);
                    }
                    else
                    {
                        eventBuilder.SetCustomMetric(id, float.Parse(e.extras[param]));
                    }
                }
            }
        }

        // Ai level is sent as metric
        if (GoogleAnalyticsCustomDefinitions.IsValid("ai_level", out id, out type))
        {
            if (type == GoogleAnalyticsCustomDefinitions.Type.Metric)
            {
                eventBuilder.SetCustomMetric(id, e.ai_level);
            }
            else
            {
                throw new UnityException("GA: Trying to send ai level param as dimension, should be Metric!");
            }
        }

        eventBuilder.AddParams(trackingManager);
        googleAnalytics.LogEvent(eventBuilder);
    }

    private void AtPurchaseEnd(PurchaseEnd purchaseEndEvent)
    {
        // Only store packages count, and a notValid result is still logged, with price 0. Example:
        // a package priced 4.99 gives revenue 4.99 on success and 0 on notValid.
        var success = purchaseEndEvent.package.IsStorePackage() && (purchaseEndEvent.result == PurchaseResult.success || purchaseEndEvent.result == PurchaseResult.notValid);
        if (success)
        {
            var price = purchaseEndEvent.result == PurchaseResult.success ? purchaseEndEvent.package.price : 0f;

            // The item and transaction hits share the order id from the purchase response, which
            // ties them into one transaction of one item with no tax or shipping.
            var itemHitBuilder = new ItemHitBuilder()
                .SetTransactionID(purchaseEndEvent.response.orderId)
                .SetName(purchaseEndEvent.package.name)
                .SetSKU(purchaseEndEvent.package.GetSku())
                .SetPrice(price)
                .SetQuantity(1)
                .SetCurrencyCode(purchaseEndEvent.package.currencyCode);

            itemHitBuilder.AddParams(trackingManager);
            googleAnalytics.LogItem(itemHitBuilder);

            var transactionHitBuilder = new TransactionHitBuilder()
                .SetTransactionID(purchaseEndEvent.response.orderId)
                .SetAffiliation(affliliation)
                .SetCurrencyCode(purchaseEndEvent.package.currencyCode)
                .SetRevenue(price)
                .SetTax(0)
                .SetShipping(0);

            transactionHitBuilder.AddParams(trackingManager);
            googleAnalytics.LogTransaction(transactionHitBuilder);
        }
    }

    /// <summary>
    /// Builds the balance parameter name for a currency; a currency named Magic gives
    /// "magic_balance", one of the metric names in GoogleAnalyticsCustomDefinitions.
    /// </summary>
    public static string GetCurrencyNameParameterName(CurrencyName currencyName)
    {
        return currencyName.ToString().ToLower() + "_balance";
    }
}
