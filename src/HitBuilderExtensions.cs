/*
 * Adds the slots every hit carries: the app version as a dimension and, when a tracking manager is
 * given, each project currency balance as a metric. Each slot is resolved through
 * GoogleAnalyticsCustomDefinitions, and the same builder is returned for chaining.
 */
using Jalbelio.Currencies;
using UnityEngine;

public static class HitBuilderExtensions
{
    public static HitBuilder<T> AddParams<T>(this HitBuilder<T> hitBuilder, TrackingManager trackingManager)
    {
        int id;
        GoogleAnalyticsCustomDefinitions.Type type;
        if (GoogleAnalyticsCustomDefinitions.IsValid("app_version", out id, out type))
        {
            if (type == GoogleAnalyticsCustomDefinitions.Type.Dimension)
            {
                hitBuilder.SetCustomDimension(id, ConfigManager.ConfigVersion.GetFullVersion());
            }
            else
            {
                throw new UnityException("GA: Trying to send app version param as metric, should be dimension!");
            }
        }

        if (trackingManager != null)
        {
            // Each currency name must map through GetCurrencyNameParameterName to a name GetType
            // knows, or IsValid throws; names with no slot in the current table are skipped.
            var currenciesDatabase = trackingManager.GetAllCurrenciesFromProject();
            foreach (var currencyName in currenciesDatabase.Keys)
            {
                if (GoogleAnalyticsCustomDefinitions.IsValid(GoogleAnalyticsTracker.GetCurrencyNameParameterName(currencyName), out id, out type))
                {
                    if (type == GoogleAnalyticsCustomDefinitions.Type.Dimension)
                    {
                        throw new UnityException("GA: Trying to send currency param as string, should be number!");
                    }
                    else
                    {
                        hitBuilder.SetCustomMetric(id, currenciesDatabase[currencyName]);
                    }
                }
            }
        }
        return hitBuilder;
    }
}
