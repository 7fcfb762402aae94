/*
 * Holds the welcome gift settings with their defaults: reward currency and quantity, the register
 * age limit, the minimum rounds, and which storage counts rounds. It also creates the
 * WelcomeGiftManager when the app starts.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using Jalbelio.Events;
using Jalbelio.Currencies;

namespace Jalbelio.Shops.Gift
{
    public class WelcomeGiftModule : MHModule
    {
        private WelcomeGiftManager manager;

        #region Editor Properties
        public MHModuleProperty currency = new MHModuleProperty("currency", "magic");

        public MHModuleProperty currency_quantity = new MHModuleProperty("currency_quantity", 2);

        public MHModuleProperty max_hours_after_register = new MHModuleProperty("max_hours_after_register", 48);

        public MHModuleProperty minimum_finished_rounds = new MHModuleProperty("minimum_finished_rounds", 5);

        public MHModuleProperty use_tower_storage = new MHModuleProperty("use_tower_storage", true);
        #endregion

        public WelcomeGiftModule() : base() { }

        public override void AtStartApp()
        {
            // Kept in a field; the manager wires itself to the event bus in its constructor and
            // publishes itself once ready.
            manager = new WelcomeGiftManager();
            manager.ToString();
        }

        public CurrencyName GetCurrencyName()
        {
            return CurrenciesHelper.GetCurrencyName(currency.AsString);
        }
    }
}
