/*
 * Holds the basement event's tuning. It has four per-event-type integer tables and named
 * MHModuleProperty values. Properties read the table for BasementPlayerStorage's current event
 * type on every access, so values follow a change of event type. AtStartApp creates the event's
 * storage, tutorial, power and transition objects. Formulas turn a floor, a round or a score into
 * power loss, bonus points or scraps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Tower.Basement {

	using Jalbelio.Framework.Modules;
    using Jalbelio.Currencies;
    using Jalbelio.Events;

	public class BasementMHModule : MHModule
    {
        /// <summary>
        /// Each of the four event types has the same seven keys. If the current event type is
        /// missing, every property below throws KeyNotFoundException.
        /// </summary>
        private Dictionary<BasementPlayerStorage.EventType, Dictionary<string, int>> basementParameters = new Dictionary<BasementPlayerStorage.EventType, Dictionary<string, int>>() {
            {BasementPlayerStorage.EventType.Flash, new Dictionary<string, int>() { { "base_max_power", 100 },
                                                                                    { "base_charger_power_bonus", 25 },
                                                                                    { "base_battery_power_bonus", 10 },
                                                                                    { "lamp_upgrade", 125},
                                                                                    { "charger_upgrade", 60 },
                                                                                    { "battery_upgrade", 10 },
            																		{ "generator_part_reward", 1}}},
            {BasementPlayerStorage.EventType.Quick, new Dictionary<string, int>() { { "base_max_power", 75 },
                                                                                    { "base_charger_power_bonus", 20 },
                                                                                    { "base_battery_power_bonus", 8 },
                                                                                    { "lamp_upgrade", 100},
                                                                                    { "charger_upgrade", 45 },
                                                                                    { "battery_upgrade", 7 },
                                                                                    { "generator_part_reward", 2}}},
            {BasementPlayerStorage.EventType.Regular, new Dictionary<string, int>() { { "base_max_power", 50 },
                                                                                    { "base_charger_power_bonus", 10 },
                                                                                    { "base_battery_power_bonus", 5 },
                                                                                    { "lamp_upgrade", 50},
                                                                                    { "charger_upgrade", 25 },
                                                                                    { "battery_upgrade", 4 },
            																		{ "generator_part_reward", 3}}},
            {BasementPlayerStorage.EventType.Slow, new Dictionary<string, int>() { { "base_max_power", 50 },
                                                                                    { "base_charger_power_bonus", 10 },
                                                                                    { "base_battery_power_bonus", 4 },
                                                                                    { "lamp_upgrade", 40},
                                                                                    { "charger_upgrade", 20 },
                                                                                    { "battery_upgrade", 3 },
            																	    { "generator_part_reward", 5}}},
        };

        /// <summary>
        /// Evaluated again on every read, never cached.
        /// </summary>
        public int base_max_power => basementParameters[BasementPlayerStorage.Instance.eventType]["base_max_power"];
        public int base_charger_power_bonus => basementParameters[BasementPlayerStorage.Instance.eventType]["base_charger_power_bonus"];
        public int base_battery_power_bonus => basementParameters[BasementPlayerStorage.Instance.eventType]["base_battery_power_bonus"];
        public int lamp_upgrade => basementParameters[BasementPlayerStorage.Instance.eventType]["lamp_upgrade"];
        public int charger_upgrade => basementParameters[BasementPlayerStorage.Instance.eventType]["charger_upgrade"];
        public int battery_upgrade => basementParameters[BasementPlayerStorage.Instance.eventType]["battery_upgrade"];
        public int generator_part_reward => basementParameters[BasementPlayerStorage.Instance.eventType]["generator_part_reward"];

        /// <summary>
        /// Each property has a name plus a default. String or numeric defaults are read via
        /// AsString, AsInt or AsFloat.
        /// </summary>
        public MHModuleProperty max_generator_parts = new MHModuleProperty ("max_generator_parts", 5);
        public MHModuleProperty floor_drop_when_losing = new MHModuleProperty("floor_drop_when_losing", 10);
        public MHModuleProperty generator_part_reward_currency = new MHModuleProperty("generator_part_reward_currency", "magic");

        public MHModuleProperty points_for_no_upgrade = new MHModuleProperty("points_for_no_upgrade", 200);
		public MHModuleProperty score_for_scrap = new MHModuleProperty("score_for_scrap", 500);

        private BasementPlayerStorage storage;
        private BasementPowerManager powerManager;
        private BasementTransitionManager transitionManager;
		private BasementTutorialManager tutorialManager;


		/// <summary>
		/// Creates the storage first, then the tutorial, power and transition managers, and logs
		/// each one.
		/// </summary>
		public override void AtStartApp()
		{
			storage = new BasementPlayerStorage();
            tutorialManager = new BasementTutorialManager();
            powerManager = new BasementPowerManager();
            transitionManager = new BasementTransitionManager();

            Logger.Info(storage.ToString());
            Logger.Info(powerManager.ToString());
            Logger.Info(transitionManager.ToString());
            Logger.Info(tutorialManager.ToString());
		}

        /// <summary>
        /// Floors 1 and below cost nothing. Otherwise n = floor / 5 rounded down, and the result is
        /// n*(n+1)/2 plus 2. Floor 4 gives n=0, so 2. Floor 12 gives n=2, so 3+2=5. Floor 27 gives
        /// n=5, so 15+2=17.
        /// </summary>
        public int GetPowerLostWhenFlippingACard(int floor)
        {
            if (floor <= 1)
                return 0;
            
            float floatFloor = floor;

            float add1 = Mathf.FloorToInt(floatFloor / 5);
            float add2 = Mathf.FloorToInt(floatFloor / 5 + 1);

            return Mathf.FloorToInt(add1 * add2 / 2f) +2;
        }

        /// <summary>
        /// Maps the configured string (default "magic") to a CurrencyName through CurrenciesHelper.
        /// </summary>
        public CurrencyName GetGeneratorPartRewardCurrency()
        {
            return CurrenciesHelper.GetCurrencyName(generator_part_reward_currency.AsString);
        }

		/// <summary>
		/// Linear in rounds survived. With the default 200, round 3 gives 600.
		/// </summary>
		public int GetScoreBonusForNoUpgrades(int roundBeforeLose)
		{
            var score = roundBeforeLose * points_for_no_upgrade.AsInt;
            return score;
		}

		/// <summary>
		/// Divides in floating point and rounds down. With the default 500, a score of 1499 gives 2
		/// scraps and 500 gives 1.
		/// </summary>
		public int GetScrapsFromScore(long score)
		{
            var sc = (int)System.Math.Floor(score / score_for_scrap.AsFloat);
            return sc;
		}

    }
}
