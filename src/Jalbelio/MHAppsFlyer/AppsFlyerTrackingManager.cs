/*
 * Builds a dictionary of default tracking parameters from optional managers: split test version,
 * app version, paying status and one balance per currency. It can also log them as a single
 * string. The managers arrive through sticky provider events subscribed in AddListeners. Start
 * only logs a shutdown message.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.SplitTests;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using IAP = DRADAFEN.IAPChannel;

namespace Jalbelio.MHAppsFlyer {
    public class AppsFlyerTrackingManager : LanmeLia {
        protected Dictionary<string, string> defaultEventParams;
        private SplitTestsManager splitTestManager;
        private UserManager userManager;
        private TrackingManager trackingManager;

        /// <summary>
        /// Caches the parameter name for each currency so the string is built once. For example, a
        /// currency named Gems maps to "gems_balance".
        /// </summary>
        protected Dictionary<CurrencyName, string> parameterCacheName = new Dictionary<CurrencyName, string>();

        void Start() {
            this.Log("AppsFlyer disabled in project. Shutting down!");
        }

        private void AddListeners() {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SplitTestsManager>>(this, (e) => {
                splitTestManager = e.instance;
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (e) => {
                userManager = e.instance;
            });
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TrackingManager>>(this, (e) => {
                trackingManager = e.instance;
            });

            EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLoggedEvent);
            EventBus.Instance.AddListener<IAP.PurchaseEnd>(this, AtPurchase);
        }

        private void AtLoggedEvent(TrackingChannel.LogEvent e) {
        }

        private void AtPurchase(IAP.PurchaseEnd purchaseEndEvent) {
        }

        protected virtual void AddDefaultParams() {
            // Reuses one dictionary and clears it on each call, so keys from an earlier call, such
            // as a currency no longer returned, do not linger.
            if (defaultEventParams == null)
                defaultEventParams = new Dictionary<string, string>();
            else
                defaultEventParams.Clear();

            // A manager that has not arrived just leaves out its key; app_version is always
            // written. A missing trackingManager also logs a warning.
            if (splitTestManager != null)
                defaultEventParams["abtest_version"] = ToNullOk(splitTestManager.GetCurrentActiveSplitTestVersion());

            defaultEventParams["app_version"] = ConfigManager.ConfigVersion.GetFullVersion();
            if (userManager != null)
                defaultEventParams["paying_status"] = userManager.UserPayingStatus.ToString();

            if (trackingManager != null) {
                Dictionary<CurrencyName, int> currencies = trackingManager.GetAllCurrenciesFromProject();
                if (currencies != null) {
                    foreach (CurrencyName currencyName in currencies.Keys)
                        defaultEventParams[GetCurrencyNameParameterName(currencyName)] = currencies[currencyName].ToString();
                }
                else
                    Logger.Warn("trackingManager.GetAllCurrenciesFromProject() is null in AppsFlyerTrackingManager!");
            }
            else
                Logger.Warn("trackingManager is null in AppsFlyerTrackingManager!");
        }

        private string ToNullOk(string param) {
            // Turns null into an empty string so the stored parameter value is never null.
            if (param == null)
                return string.Empty;

            return param;
        }

        private string GetCurrencyNameParameterName(CurrencyName currencyName) {
            if (!parameterCacheName.ContainsKey(currencyName))
                parameterCacheName.Add(currencyName, currencyName.ToString().ToLower() + "_balance");

            return parameterCacheName[currencyName];
        }

        /// <summary>
        /// Requires AddDefaultParams to have run first, since defaultEventParams stays null until
        /// then. The output joins entries as key=value;, for example
        /// "app_version=1.2;paying_status=X;".
        /// </summary>
        protected void LogDefaultParams() {
            string defaultParamsString = string.Empty;
            foreach (KeyValuePair<string, string> pair in defaultEventParams)
                defaultParamsString += pair.Key + "=" + pair.Value + ";";

            this.Log("Default parasm : " + defaultParamsString);
        }
    }
}
