/*
 * Forwards tracking events from the event bus to Firebase Analytics. Start subscribes to the
 * TrackingManager provider and to LogEvent. Each LogEvent in the Session or Sum category becomes a
 * shortened, underscore-joined event name with parameters for app version, currency balances, AI
 * level, the event's extras and, when non-zero, its value. Balances come from the TrackingManager,
 * so events handled before the provider reply carry no balances and log an error.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.TrackingChannel;
using UnityEngine;
using Firebase.Analytics;
using System.Linq;
using System;
using Jalbelio.Currencies;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.FirebaseAnalytics
{
    public class FirebaseAnalyticsTracker : LanmeLia
    {
        private TrackingManager trackingManager;

        /// <summary>
        /// Compared with the final, already shortened name; a match that carries a value also gets
        /// a USD currency parameter.
        /// </summary>
        private List<string> conversionEvents = new List<string>()
        {
            "Sum_Purchase_Purchase"
        };

        /// <summary>
        /// Cleared and refilled for every event by AddDefaultParams, so extras from one event never
        /// carry into the next.
        /// </summary>
        protected Dictionary<string, System.Object> defaultEventParams;

        /// <summary>
        /// Caches the lower-cased balance key for each currency so it is built only once.
        /// </summary>
        protected Dictionary<CurrencyName, String> parameterCacheName = new Dictionary<CurrencyName, String>();

        void Start()
        {
            AddListeners();
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<TrackingManager>>(this, (e) =>
            {
                trackingManager = e.instance;
            });

            EventBus.Instance.AddListener<LogEvent>(this, AtLoggedEvent);
        }

        protected virtual void AddDefaultParams()
        {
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
                Dictionary<CurrencyName, int> currencies = trackingManager.GetAllCurrenciesFromProject();
                if(currencies != null)
                {
                    foreach (CurrencyName currencyName in currencies.Keys)
                    {
                        defaultEventParams[GetCurrencyNameParameterName(currencyName)] = (double)currencies[currencyName];
                    }
                }
                else
                {
                    Logger.Error("trackingManager.GetAllCurrenciesFromProject() is null in FirebaseAnalyticsTracker!");
                }

            } else
            {
                Logger.Error("trackingManager is null in FirebaseAnalyticsTracker!");

            }
            
        }

        /// <summary>
        /// Only Session and Sum pass; Dev and every other category are dropped.
        /// </summary>
        bool IsEventValidForPlatform(LogEvent e)
        {
            if(e.category == "Dev") { return false; }
            if(e.category == "Session") { return true; }
            if(e.category == "Sum") { return true; }
            return false;
        }

        private void AtLoggedEvent(LogEvent e)
        {
            if (!IsEventValidForPlatform(e))
            {
                return;
            }

            AddDefaultParams();

            string action = e.action;
            // Known long prefixes are shortened first so more of the action survives the
            // ten-character cut.
            action = action.Replace("Quit modal ", "Quit ");
            action = action.Replace("Incentivized ad ", "Incent ");
            action = action.Replace("Tournament ", "Tourn ");

            // Category "Session", action "Tournament start" and label "level 3" give "Sess",
            // "Tourn star" and "level 3", joined and cleaned to "Sess_Tourn_star_level_3".
            String eventCategory = e.category.Substring(0, Mathf.Min(4, e.category.Length));
            String eventAction = action.Substring(0, Mathf.Min(10, action.Length));
            String eventLabel = e.label.Substring(0, Mathf.Min(24, e.label.Length));

            String eventName = String.Join("_", new String[] { eventCategory, eventAction, eventLabel });
            eventName = eventName.Replace("+", "p");
            eventName = eventName.Replace(" ", "_");

            // A zero value counts as absent, so no value parameter is sent for it.
            float? eventValue = null;
            if (e.value != 0)
            {
                eventValue = (float)e.value;
            }

            // Stored as double so the conversion loop emits a numeric parameter.
            defaultEventParams["ai_level"] = (double)e.ai_level;

            if (e.extras != null)
            {
                foreach (AlraVex.TrackingBase.Extras extra in e.extras.Keys())
                {
                    if (extra == AlraVex.TrackingBase.Extras.CIL_ID)
                    {
                        continue;
                    }
                    // Numeric extras that fail to parse as double are dropped; Add throws if an
                    // extra's lower-cased name is already a key.
                    if (AlraVex.TrackingBase.Extras.IsNumericValue(extra))
                    {
                        double val;
                        if (double.TryParse(e.extras[extra], out val))
                        {
                            defaultEventParams.Add(extra.GetFullName().ToLower(), val);
                        }
                    }
                    else
                    {
                        defaultEventParams.Add(extra.GetFullName().ToLower(), e.extras[extra]);
                    }
                }
            }

            List<Parameter> paramList = new List<Parameter>();
            Parameter p = null;
            foreach (var kvp in defaultEventParams)
            {
                // Long and double values become numeric Firebase parameters; everything else is
                // sent as its ToString text.
                if (kvp.Value is long)
                {
                    p = new Parameter(kvp.Key, (long)kvp.Value);
                }
                else if (kvp.Value is double)
                {
                    p = new Parameter(kvp.Key, (double)kvp.Value);
                }
                else
                {
                    p = new Parameter(kvp.Key, kvp.Value.ToString());
                }

                paramList.Add(p);
            }
            // The value goes under Firebase's standard value parameter.
            if (eventValue != null)
            {
                p = new Parameter(global::Firebase.Analytics.FirebaseAnalytics.ParameterValue, (double)eventValue);
                paramList.Add(p);

                if (conversionEvents.Contains(eventName))
                {
                    p = new Parameter(global::Firebase.Analytics.FirebaseAnalytics.ParameterCurrency, "USD");
                    paramList.Add(p);
                }
            }

            global::Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName, paramList.ToArray());
        }

        private String GetCurrencyNameParameterName(CurrencyName currencyName)
        {
            if (!this.parameterCacheName.ContainsKey(currencyName))
            {
                // A currency whose name is Gems gives the key "gems_balance".
                this.parameterCacheName.Add(currencyName, currencyName.ToString().ToLower() + "_balance");
            }
            return this.parameterCacheName[currencyName];
        }
    }
}
