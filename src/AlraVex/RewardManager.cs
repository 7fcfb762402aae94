/*
 * Hands out rewards by publishing a currency-quantity update event tagged with the Reward source,
 * for magic, tournaments without cooldown or diamonds. Whatever listens on the currencies channel
 * applies the change. The class keeps no state of its own, and its string constants name the
 * reward types and a quest identifier key.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Framework;
using Jalbelio.Framework.FTUE;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace AlraVex {
    [DisallowMultipleComponent]
    public class RewardManager : LanmeLia {
        #region rewards
        public const string REWARD_MAGIC = "magic";
        public const string REWARD_TOURNAMENTSNOCD = "tournament";
        public const string REWARD_DIAMOND = "diamond";
        #endregion

        #region questKeys
        public const string QUEST_ID = "mhid";
        #endregion

        void Start () {}

        public void GiveRewardMagic (int quantity) {

            this.Log ("Reward", "Give " + quantity + " magic");
            // The quantity is passed on as given, so what its sign or size does is up to the
            // currency listener.
            EventBus.Instance.Publish (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> (quantity, CurrencyUpdateSource.Reward));
        }

        public void GiveRewardTournaments (int quantity) {

            this.Log ("Reward", "Give " + quantity + " tournaments");
            EventBus.Instance.Publish (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown> (quantity, CurrencyUpdateSource.Reward));
        }

        public void GiveRewardDiamond (int quantity) {

            this.Log ("Reward", "Give " + quantity + " diamonds");
            EventBus.Instance.Publish (new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds> (quantity, CurrencyUpdateSource.Reward));

        }
    }
}
