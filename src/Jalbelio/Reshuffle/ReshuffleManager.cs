/*
 * Supplies reshuffle-specific settings to the generic timestamped currency manager: the currency
 * name, the storage keys for quantity and last update time, a starting amount taken from the
 * module's install_quantity, and the reaction when an availability check fails. The constructor
 * fetches the module before anything else, attaches listeners, and then publishes itself through
 * the sticky channel.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

namespace Jalbelio.Reshuffle
{
    public class ReshuffleManager : CurrencyWithTimestampManager<Currency.Reshuffle>
    {
        private ReshuffleMHModule module;
        private const string reshuffleLastUpdateTimeKey = "ppKeyReshuffleLastUpdate";
        private const string reshuffleQuantityKey = "ppKeyReshuffleQuantity";

        public ReshuffleManager()
        {
            module = BelriLin.GetMHModule<ReshuffleMHModule>();
            AttachListeners();
            // Publishes this instance as a provider so that async requesters of ReshuffleManager
            // can obtain it.
            Jalbelio.Events.EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<ReshuffleManager>>(new StickyChannel.ProviderRequestAsync<ReshuffleManager>(this));
        }

        protected override CurrencyName GetCurrencyName()
        {
            return CurrencyName.Reshuffle;
        }

        protected override string GetCurrencyKey()
        {
            return reshuffleQuantityKey;
        }

        protected override string GetCurrencyTimestampKey()
        {
            return reshuffleLastUpdateTimeKey;
        }
        
        protected override int GetStartingAmount()
        {
            return module.install_quantity.AsInt;
        }

        /// <summary>
        /// When the base class reports a failed availability check, it opens the magic shop meta
        /// screen instead of the reshuffle shop.
        /// </summary>
        protected override void CheckAvailableCurrencyFailed()
        {
            Jalbelio.Events.EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopMetaScreen()));
        }
    }
}
