// Stand-in for the Google Analytics v4 Unity plug-in (global GoogleAnalyticsV4 component and the
// HitBuilder family). An analytics service is not rebuilt: hits are accepted and logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public string androidTrackingCode;
    public string IOSTrackingCode;
    public string otherTrackingCode;
    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;
    public bool sendLaunchEvent;
    public int dispatchPeriod;
    public bool enableAdId;

    public void LogEvent(EventHitBuilder builder) => Log("event", builder);
    public void LogItem(ItemHitBuilder builder) => Log("item", builder);
    public void LogTransaction(TransactionHitBuilder builder) => Log("transaction", builder);

    private void Log<T>(string kind, HitBuilder<T> builder)
    {
        // Only writes the hit to the Unity log instead of sending it, and always names
        // otherTrackingCode whatever the platform; dispatchPeriod, sendLaunchEvent, enableAdId and
        // the per-platform codes go unused here, while the plug-in uses them to pick the tracker
        // and dispatch hits.
        Debug.Log("[Google Analytics stand-in] " + otherTrackingCode + " " + kind + " " + builder);
    }
}

public abstract class HitBuilder<T>
{
    protected readonly Dictionary<string, object> fields = new Dictionary<string, object>();

    public T SetCustomDimension(int dimensionNumber, string value) => Set("cd" + dimensionNumber, value);
    public T SetCustomMetric(int metricNumber, float value) => Set("cm" + metricNumber, value);

    protected T Set(string key, object value)
    {
        fields[key] = value;
        return (T)(object)this;
    }

    public override string ToString()
    {
        return "{" + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)) + "}";
    }
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
    public EventHitBuilder SetEventCategory(string eventCategory) => Set("category", eventCategory);
    public EventHitBuilder SetEventAction(string eventAction) => Set("action", eventAction);
    public EventHitBuilder SetEventLabel(string eventLabel) => Set("label", eventLabel);
    public EventHitBuilder SetEventValue(long eventValue) => Set("value", eventValue);
}

public class ItemHitBuilder : HitBuilder<ItemHitBuilder>
{
    public ItemHitBuilder SetTransactionID(string transactionID) => Set("transaction_id", transactionID);
    public ItemHitBuilder SetName(string name) => Set("name", name);
    public ItemHitBuilder SetSKU(string sku) => Set("sku", sku);
    public ItemHitBuilder SetPrice(double price) => Set("price", price);
    public ItemHitBuilder SetQuantity(long quantity) => Set("quantity", quantity);
    public ItemHitBuilder SetCurrencyCode(string currencyCode) => Set("currency", currencyCode);
}

public class TransactionHitBuilder : HitBuilder<TransactionHitBuilder>
{
    public TransactionHitBuilder SetTransactionID(string transactionID) => Set("transaction_id", transactionID);
    public TransactionHitBuilder SetAffiliation(string affiliation) => Set("affiliation", affiliation);
    public TransactionHitBuilder SetRevenue(double revenue) => Set("revenue", revenue);
    public TransactionHitBuilder SetTax(double tax) => Set("tax", tax);
    public TransactionHitBuilder SetShipping(double shipping) => Set("shipping", shipping);
    public TransactionHitBuilder SetCurrencyCode(string currencyCode) => Set("currency", currencyCode);
}
