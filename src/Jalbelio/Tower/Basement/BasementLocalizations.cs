/*
 * Builds the player-facing strings of the basement event by choosing localization keys and
 * placeholder values for Language.Get. Most methods read BasementPlayerStorage.Instance and switch
 * on its eventSkin, giving Basement or TrickOrTreat wording; any other skin value throws
 * NotImplementedException. Basement floors are written with a leading minus sign, such as -3,
 * while TrickOrTreat houses are plain numbers. Several methods build on each other:
 * GetGeneratorName and GetEventName feed titles and placeholders, and GetScrapsText supplies the
 * currency label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Currencies;

namespace Jalbelio.Tower.Basement
{
	public static class BasementLocalizations
    {
        /// <summary>
        /// lineBreak must stay declared above paragraphSeparator. Static field initializers run in
        /// text order, so if the two were swapped, paragraphSeparator would be built from a
        /// still-null lineBreak and end up empty.
        /// </summary>
        private static string lineBreak = Environment.NewLine;
        private static string paragraphSeparator = lineBreak + lineBreak;

        /// <summary>
        /// Other methods here use this as the event_name placeholder, so its skin check applies to
        /// them too.
        /// </summary>
        public static string GetEventName()
        {
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("BASEMENT");
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT");
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the text for the info at the start of the event in the transition panel
        /// </summary>
        public static string GetTransitionInfoText(bool isNewUser, BasementPlayerStorage.EventSkin? eventSkin = null)
        {
            // A null argument means the skin stored on the player storage is used. An explicit
            // value lets callers ask for another skin's text.
            if(eventSkin == null)
            {
                eventSkin = BasementPlayerStorage.Instance.eventSkin;
            }

            if(eventSkin.HasValue)
            {
                switch (eventSkin.Value)
                {
                    case BasementPlayerStorage.EventSkin.Basement:
                    {
                        if (isNewUser)
                        {
                            return Language.Get("BASEMENT_TRANSITION_INFO_NEW_USER");
                        }
                        else
                        {
                            return Language.Get("BASEMENT_TRANSITION_INFO");
                        }
                    }

                    case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    {
                        // Only the TrickOrTreat new-user text takes a placeholder, which is filled
                        // with the event name.
                        if (isNewUser)
                        {
                            var replacements = new Dictionary<string, string>();
                            replacements.Add("event_name", GetEventName());
                            return Language.Get("TRICK_OR_TREAT_TRANSITION_NEW_USER", replacements);
                        }
                        else
                        {
                            return Language.Get("TRICK_OR_TREAT_TRANSITION");
                        }
                    }
                }
            }

            // Reached when the skin value matches neither case above.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the event scraps label
        /// </summary>
        /// <param name="plural">Whether you want the plural of scraps</param>
        public static string GetScrapsText(bool plural = false)
        {
            // Reads the currency from the storage, so the label follows whatever currency the
            // event is set to.
            return Jalbelio.Currencies.Currency.GetCurrencyLabel(BasementPlayerStorage.Instance.currency, plural);
        }

        public static string GetScrapsInfoText()
        {
            string key_part1 = "BASEMENT_SCRAPS_INFO_1";
            string key_part2 = "BASEMENT_SCRAPS_INFO_2";
            string key_part3 = "BASEMENT_SCRAPS_INFO_3";            
            // The same dictionary serves the first two keys; the third paragraph is fetched
            // without replacements.
            var replacements = new Dictionary<string, string>
            {
                { "scraps_name", GetScrapsText(true) }
            };

            // Joins the three paragraphs with a blank line between each, e.g. "A" + two newlines +
            // "B" + two newlines + "C".
            var text = Language.Get(key_part1, replacements) + paragraphSeparator + Language.Get(key_part2, replacements) + paragraphSeparator + Language.Get(key_part3);
            return text;
        }

        /// <summary>
        /// Shows the current round. The placeholder is named floor_number for Basement and
        /// house_number for TrickOrTreat, so each key and its placeholder name must change
        /// together.
        /// </summary>
        public static string GetMadeItToFloorText()
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>();

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    replacements.Add("floor_number", BasementPlayerStorage.Instance.round.ToString());
                    return Language.Get("MADE_IT_TO_FLOOR", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    replacements.Add("house_number", BasementPlayerStorage.Instance.round.ToString());
                    return Language.Get("TRICK_OR_TREAT_START_OVER_TEXT_1", replacements);
                default:
                    throw new System.NotImplementedException();
            }
        }


        /// <summary>
        /// Basement names the item a generator, while TrickOrTreat uses the costume key. Item
        /// titles and every generator_name placeholder go through here.
        /// </summary>
        public static string GetGeneratorName()
        {
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("GENERATOR");
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_INVENTORY_COSTUME");
                default:
                    throw new System.NotImplementedException();
            }
        }

        public static string GetActiveExtraInfo()
        {
            // The floor_number placeholder is filled for both skins, already formatted by
            // GetBasementBestRoundText; only TrickOrTreat adds event_name.
            Dictionary<string, string> replacements = new Dictionary<string, string>()
            {
                { "floor_number", GetBasementBestRoundText() }
            };
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("ACTIVE_BASEMENT_EXTRA_INFO", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    replacements.Add("event_name", GetEventName());
                    return Language.Get("ACTIVE_TRICK_OR_TREAT_EXTRA_INFO", replacements);
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Formats bestRound for display, showing the first floor or house for a value of zero or
        /// less. Example: bestRound 4 gives "-4" for Basement and "4" for TrickOrTreat, while
        /// bestRound 0 gives "-1" or "1".
        /// </summary>
        private static string GetBasementBestRoundText()
        {
            var floor = BasementPlayerStorage.Instance.bestRound;
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    if (floor > 0)
                    {
                        return "-" + floor;
                    }
                    else
                    {
                        return "-1";
                    }
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    if (floor > 0)
                    {
                        return floor.ToString();
                    }
                    else
                    {
                        return "1";
                    }
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Chooses among three texts by the scraps count. Zero or negative shows the no-scraps
        /// text, with scoreForScrap as its number. Exactly one uses the singular label. More uses
        /// the plural label with the count; e.g. scraps 3 fills scraps_name with the plural label,
        /// score with the stored score and number_of_scraps with "3".
        /// </summary>
        public static string GetScrapsStartOverText(int scraps)
        {            
            var scrapsWordSingular = "BASEMENT_SCRAPS_REWARD_SINGULAR";
            var scrapsWordPlural = "BASEMENT_SCRAPS_REWARD_PLURAL";
            var noScrapsText = "BASEMENT_NO_SCRAPS_EARNED_INFO";
            var replacements = new Dictionary<string, string>();
            if (scraps <= 0)
            {
                replacements.Add("scraps_name", GetScrapsText(true));
                replacements.Add("number", BasementPlayerStorage.Instance.scoreForScrap.ToString());
                return Language.Get(noScrapsText, replacements);
            }
            else if (scraps == 1)
            {
                // The singular text uses the placeholder name scrap_name, not scraps_name.
                replacements.Add("scrap_name", GetScrapsText(false));
                replacements.Add("score", BasementPlayerStorage.Instance.score.ToString());
                return Language.Get(scrapsWordSingular, replacements);
            }
            else
            {
                replacements.Add("scraps_name", GetScrapsText(true));
                replacements.Add("score", BasementPlayerStorage.Instance.score.ToString());
                replacements.Add("number_of_scraps", scraps.ToString());
                return Language.Get(scrapsWordPlural, replacements);
            }
            
        }

        /// <summary>
        /// Only a count of exactly 1 uses the singular key, which has no number. Every other value,
        /// including 0, goes to the plural key with the count filled in.
        /// </summary>
        public static string GetNeedGeneratorParts(int requiredParts)
        {
            var replacements = new Dictionary<string, string>();
            replacements.Add("generator_name", GetGeneratorName());

            if (requiredParts == 1)
            {
                return Language.Get("NEED_GENERATOR_PART", replacements);
            }
            else
            {
                replacements.Add("generator_parts_number", requiredParts.ToString());
                return Language.Get("NEED_GENERATOR_PARTS", replacements);
            }
        }

        /// <summary>
        /// Builds two lines, the round label and the score. Example: Basement, round 4 and score
        /// 1200 give the FLOOR_VALUE text + " -4", then Environment.NewLine, then the SCORE_LABEL
        /// text + " 1200".
        /// </summary>
        public static string GetUpdgradeModalCheckpointInfo(int round, long score)
        {
            string roundString = string.Empty;
            switch (BasementPlayerStorage.Instance.eventSkin) {
                case BasementPlayerStorage.EventSkin.Basement:
                    {
                        roundString = Language.Get("FLOOR_VALUE") + " -" + round;
                        break;
                    }
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    {
                        roundString = Language.Get("HOUSE_VALUE") + " " + round;
                        break;
                    }
                default:
                    throw new NotImplementedException();
            }

            return roundString + Environment.NewLine + Language.Get("SCORE_LABEL") + " " + score;
		}

        /// <summary>
        /// Switches on eventUpgradeStyle, not on the skin, so both skins get the same wording; only
        /// the Scraps style inserts the scraps label.
        /// </summary>
        public static string GetEmptyPowerFTUEInfo()
        {
            switch (BasementPlayerStorage.Instance.eventUpgradeStyle)
            {
                case BasementPlayerStorage.UpgradeStyle.GeneratorParts:
                    {
                        return Language.Get("BASEMENT_FTUE_POWER_EMPTY");
                    }
                case BasementPlayerStorage.UpgradeStyle.Scraps:
                    {
                        var replacements = new Dictionary<string, string>();
                        replacements.Add("scraps_name", GetScrapsText(true));
                        return Language.Get("BASEMENT_FTUE_SCRAPS_POWER_EMPTY", replacements);
                    }
                default:
                    throw new NotImplementedException();
            }
        }

        public static string GetGeneratorFTUEInfo()
        {
            // The currency label is plural only when the reward is greater than 1, so a reward of
            // 1 or less gets the singular form.
            var currency = BasementPlayerStorage.Instance.generatorPartRewardCurrency;
            var reward = BasementPlayerStorage.Instance.generatorPartReward;            
            var replacements = new Dictionary<string, string>
            {
                { "number", reward.ToString() },
                { "currency", Jalbelio.Currencies.Currency.GetCurrencyLabel(currency, reward > 1) }
            };

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("BASEMENT_FTUE_GENERATOR", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_TUTORIAL_COSTUME_1", replacements);
                default:
                    throw new NotImplementedException();
            }
        }

        public static string GetLampFTUEInfo()
        {
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("BASEMENT_FTUE_LAMP");
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_TUTORIAL_LAMP_1");
                default:
                    throw new NotImplementedException();
            }
        }

		public static string GetGeneratorRewardInfo()
		{
            // Same placeholders and plural rule as GetGeneratorFTUEInfo; only the keys differ.
            var currency = BasementPlayerStorage.Instance.generatorPartRewardCurrency;
            var reward = BasementPlayerStorage.Instance.generatorPartReward;            
            var replacements = new Dictionary<string, string>
            {
                { "number", reward.ToString() },
                { "currency", Jalbelio.Currencies.Currency.GetCurrencyLabel(currency, reward > 1) }
            };

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("INVENTORY_GENERATOR_1", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_INVENTORY_COSTUME_TEXT", replacements);
                default:
                    throw new NotImplementedException();
            }
		}

		/// <summary>
		/// Formats floor with a minus sign for Basement and unchanged for TrickOrTreat, e.g. 5
		/// becomes "-5" or "5".
		/// </summary>
		public static string GetUnlocksAtFloor(int floor)
		{            
			var replacements = new Dictionary<string, string>();

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    replacements.Add("floor_number", "-" + floor.ToString());
                    return Language.Get("UNLOCKS_AT_FLOOR", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    replacements.Add("house_number", floor.ToString());
                    return Language.Get("TRICK_OR_TREAT_INVENTORY_UNLOCK", replacements);
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Formats floor like GetUnlocksAtFloor, but the TrickOrTreat placeholder has its own
        /// longer name, which the localized text must match.
        /// </summary>
        public static string GetNextBatteryFloor(int floor)
        {
            string KEY_3 = "INVENTORY_BATTERY_3";
            string KEY_6 = "TRICK_OR_TREAT_INVENTORY_BATTERY_TEXT_1";            
			var replacements = new Dictionary<string, string>();

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    replacements.Add("floor_number", "-" + floor.ToString());
                    return Language.Get(KEY_3, replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    replacements.Add("house_number_when_you_get_next_battery", floor.ToString());
                    return Language.Get(KEY_6, replacements);
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Every item except Generator maps to a fixed key. Generator goes through GetGeneratorName
        /// and so depends on the skin. Any item not listed throws.
        /// </summary>
        public static string GetInventoryItemTitle(BasementPlayerStorage.InventoryItem item)
        {
            string result = string.Empty;
            switch(item)
            {
                case BasementPlayerStorage.InventoryItem.Battery:
                    result = Language.Get("BATTERY");
                    break;
                case BasementPlayerStorage.InventoryItem.Charger:
                    result = Language.Get("CHARGER");
                    break;
                case BasementPlayerStorage.InventoryItem.Checkpoint:
                    result = Language.Get("CHECKPOINT");
                    break;
                case BasementPlayerStorage.InventoryItem.Generator:
                    result = GetGeneratorName();
                    break;
                case BasementPlayerStorage.InventoryItem.Lamp:
                    result = Language.Get("LAMP");
                    break;
                case BasementPlayerStorage.InventoryItem.PowerLoss:
                    result = Language.Get("POWER_LOSS");
                    break;
                default: { throw new NotImplementedException(); }
            }
            return result;
        }

        /// <summary>
        /// Takes the reward amount and currency from the given module rather than from the player
        /// storage, while the skin still comes from the storage. The currency label is plural only
        /// when the reward exceeds 1.
        /// </summary>
        public static string GetBasementRewardPage1Text(BasementMHModule module)
        {
            var currency = module.GetGeneratorPartRewardCurrency();
            var replacements = new Dictionary<string, string>
            {
                { "number", module.generator_part_reward.ToString() },
                { "currency", Jalbelio.Currencies.Currency.GetCurrencyLabel(currency, module.generator_part_reward > 1) }
            };

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("GENERATOR_COMPLETE_REWARD", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_COMPLETE_TEXT_1", replacements);
                default:
                    throw new System.NotImplementedException();
            }
        }

        public static string GetBasementRewardPage2Text1()
        {
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("INVENTORY_CHECKPOINT_1");
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_COMPLETE_TEXT_2");
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Fills number with floorDropWhenLosing from the storage for both skins.
        /// </summary>
        public static string GetBasementRewardPage2Text2()
        {
            var replacements = new Dictionary<string, string>
            {
                { "number", BasementPlayerStorage.Instance.floorDropWhenLosing.ToString() }
            };                        

            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("INVENTORY_CHECKPOINT_2", replacements);
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("TRICK_OR_TREAT_COMPLETE_TEXT_3", replacements);
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Uses the FLOOR and HOUSE keys, unlike GetFloorGiveUpInfo and
        /// GetUpdgradeModalCheckpointInfo, which use FLOOR_VALUE and HOUSE_VALUE. For example,
        /// round 2 on Basement gives the FLOOR text + " -2".
        /// </summary>
        public static string GetInventoryCheckpointInfo(int round)
        {
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("FLOOR") + " -" + round;
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("HOUSE") + " " + round;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Same minus-sign rule as the other floor texts: Basement, give-up floor 3 gives the
        /// FLOOR_VALUE text + " -3", while TrickOrTreat gives the HOUSE_VALUE text + " 3".
        /// </summary>
        public static string GetFloorGiveUpInfo(int floorAfterGiveUp)
        {
            switch (BasementPlayerStorage.Instance.eventSkin)
            {
                case BasementPlayerStorage.EventSkin.Basement:
                    return Language.Get("FLOOR_VALUE") + " -" + floorAfterGiveUp;
                case BasementPlayerStorage.EventSkin.TrickOrTreat:
                    return Language.Get("HOUSE_VALUE") + " " + floorAfterGiveUp;
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Does not switch on the skin itself; the skin matters only through GetGeneratorName. The
        /// parts count is added after a space, e.g. 3 gives the localized label + " 3".
        /// </summary>
        public static string GetGeneratorGiveUpInfo(int generatorParts)
        {            
            var replacements = new Dictionary<string, string> { { "generator_name", GetGeneratorName() } };
            return Language.Get("BASEMENT_GENERATOR_PARTS_VALUE", replacements) + " " +
                generatorParts;
        }
    }
}
