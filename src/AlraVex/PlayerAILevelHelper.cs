/*
 * Supplies the difficulty settings for a computer opponent and adjusts a player's stored level
 * after game outcomes. Most values come from config modules fetched with GetMHModule. String
 * settings among them select a named preset from the static tables here. An unknown name falls
 * back to "default_mobile", the only key each table holds, so the fallback lookup always finds an
 * entry. The static UpdatePlayerRealLevel* methods add a configured modifier to Player.GetLevel
 * and write the result back. They publish an AiLevelPropertyUpdate only when the stored level
 * actually changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using DRADAFEN;

namespace AlraVex
{
    public class PlayerAILevelHelper : BelriLin
    {

        /// <summary>
        /// Base hint-strategy parameters per preset. GetMinMaxTimingsHintStrategy copies one inner
        /// dictionary and replaces min_move and max_move with per-level values, so the 0.37 move
        /// entries here are always overwritten. The start timings, extra_fake_operations and
        /// min_stuck_seconds pass through unless a fixed delay is set.
        /// </summary>
        protected static Dictionary<string, Dictionary<string, float>> default_params = new Dictionary<string, Dictionary<string, float>>()
        {
            {
                "default_mobile", new Dictionary<string, float>()
                {
                  {"min_move", 0.37f},
                  {"max_move", 0.37f},
                  {"min_start", 1f},
                  {"max_start", 1f},
                  {"extra_fake_operations",75},
                  {"min_stuck_seconds",90}
                }
            }
        };

        /// <summary>
        /// Per preset, maps levels 1 to 65 to a {min, max} pair, and both bounds shrink as the
        /// level rises: level 1 gives 2.59–2.92 and level 65 gives 0.14–0.16. A level outside 1–65
        /// has no entry, and GetMinMaxMoveByLevel throws for it.
        /// </summary>
        protected static Dictionary<string, Dictionary<int, float[]>> level_timings = new Dictionary<string, Dictionary<int, float[]>>()
        {
            {
                "default_mobile", new Dictionary<int, float[]>()
                {
                 { 1, new[]{ 2.59f, 2.92f} },
                 { 2, new[]{ 2.47f, 2.79f} },
                 { 3, new[]{ 2.36f, 2.66f} },
                 { 4, new[]{ 2.26f, 2.54f} },
                 { 5, new[]{ 2.15f, 2.43f} },
                 { 6, new[]{ 2.06f, 2.32f} },
                 { 7, new[]{ 1.96f, 2.22f} },
                 { 8, new[]{ 1.88f, 2.12f} },
                 { 9, new[]{ 1.8f, 2.02f} },
                 { 10, new[]{1.71f,1.93f}},
                 { 11, new[]{1.64f,1.84f}},
                 { 12, new[]{1.56f,1.76f}},
                 { 13, new[]{1.49f,1.69f}},
                 { 14, new[]{1.43f,1.61f}},
                 { 15, new[]{1.36f,1.54f}},
                 { 16, new[]{1.3f,1.46f}},
                 { 17, new[]{1.24f,1.4f}},
                 { 18, new[]{1.18f,1.34f}},
                 { 19, new[]{1.13f,1.27f}},
                 { 20, new[]{1.08f,1.22f}},
                 { 21, new[]{1.03f,1.17f}},
                 { 22, new[]{0.99f,1.11f}},
                 { 23, new[]{0.94f,1.06f}},
                 { 24, new[]{0.9f,1.02f}},
                 { 25, new[]{0.86f,0.98f}},
                 { 26, new[]{0.83f,0.93f}},
                 { 27, new[]{0.79f,0.89f}},
                 { 28, new[]{0.75f,0.85f}},
                 { 29, new[]{0.71f,0.81f}},
                 { 30, new[]{0.69f,0.77f}},
                 { 31, new[]{0.66f,0.74f}},
                 { 32, new[]{0.63f,0.71f}},
                 { 33, new[]{0.6f,0.68f}},
                 { 34, new[]{0.57f,0.65f}},
                 { 35, new[]{0.55f,0.61f}},
                 { 36, new[]{0.52f,0.58f}},
                 { 37, new[]{0.5f,0.56f}},
                 { 38, new[]{0.48f,0.54f}},
                 { 39, new[]{0.46f,0.52f}},
                 { 40, new[]{0.44f,0.5f}},
                 { 41, new[]{0.42f,0.48f}},
                 { 42, new[]{0.4f,0.46f}},
                 { 43, new[]{0.39f,0.43f}},
                 { 44, new[]{0.37f,0.41f}},
                 { 45, new[]{0.35f,0.39f}},
                 { 46, new[]{0.33f,0.37f}},
                 { 47, new[]{0.31f,0.35f}},
                 { 48, new[]{0.3f,0.34f}},
                 { 49, new[]{0.29f,0.33f}},
                 { 50, new[]{0.28f,0.32f}},
                 { 51, new[]{0.27f,0.31f}},
                 { 52, new[]{0.26f,0.3f}},
                 { 53, new[]{0.25f,0.29f}},
                 { 54, new[]{0.24f,0.28f}},
                 { 55, new[]{0.24f,0.27f}},
                 { 56, new[]{0.23f,0.25f}},
                 { 57, new[]{0.22f,0.24f}},
                 { 58, new[]{0.21f,0.23f}},
                 { 59, new[]{0.2f,0.22f}},
                 { 60, new[]{0.19f,0.21f}},
                 { 61, new[]{0.18f,0.2f}},
                 { 62, new[]{0.17f,0.19f}},
                 { 63, new[]{0.16f,0.18f}},
                 { 64, new[]{0.15f,0.17f}},
                 { 65, new[]{0.14f,0.16f}}
                }
            }
        };
        /// <summary>
        /// Keys are two-element int arrays, and arrays compare by reference, so a newly built array
        /// never finds an entry and callers must enumerate the pairs. The ranges 5–14, 15–24 and
        /// 25–int.MaxValue meet without gaps and map to 15, 25 and 35. Values below 5 fall in no
        /// range.
        /// </summary>
        protected static Dictionary<string, Dictionary<int[], int>> chance_scores = new Dictionary<string, Dictionary<int[], int>>()
        {
            {
                "default_mobile",
                    new Dictionary<int[], int>()
                    {
                        {new[]{5,14},15},
                        {new[]{15,24},25},
                        {new[]{25,int.MaxValue},35},
                    }
            }
        };

        /// <summary>
        /// Per preset, pairs the levels 1, 50 and 100 with 0, 100 and 140. Only these three keys
        /// exist, and GetChancesForLevelToUseMagic returns the table whole.
        /// </summary>
        protected static Dictionary<string, Dictionary<int, int>> chance_level = new Dictionary<string, Dictionary<int, int>>()
        {
            {
                "default_mobile",
                    new Dictionary<int, int>()
                    {
                        {1,0},
                        {50,100},
                        {100,140}
                    }
            }
        };

        /// <summary>
        /// When set to zero or more, GetMinMaxTimingsHintStrategy uses this one delay for all four
        /// move and start timings. Null or a negative value leaves the table timings in place.
        /// </summary>
        public float? fixedDelayHintStrategy = null;


        public PlayerAILevelHelper() : base()
        {
        }

        public int maxLevel
        {
            get
            {
               return GetMHModule<AutoOpponentMHModule>().max_level.AsInt;
            }
        }

        public int minLevel
        {
            get
            {
                AutoOpponentMHModule opponentsFirebaseParams = GetMHModule<AutoOpponentMHModule>();
                // Without the per-paying-status switch, the single min_level applies. With it, the
                // user's paying status picks one of four config values. min_level is the fallback
                // when no user manager is found or the status is not one of the four.
                if (!opponentsFirebaseParams.min_level_per_paying_status.AsBool)
                {
                    return opponentsFirebaseParams.min_level.AsInt;
                }
                else
                {
                    UserManager userManager = null;
                    // Registers a listener for ProviderRequestAsync<UserManager> whose callback
                    // stores the provided instance in the local. If userManager is still null once
                    // this call returns, the warning branch below falls back to min_level.
                    EventBus.Instance.AddListener<ProviderRequestAsync<UserManager>>(this, (e) => userManager = e.instance);

                    if (userManager == null)
                    {
                        Logger.Warn("Missing user manager, using defualt value for min ai level!");
                        return opponentsFirebaseParams.min_level.AsInt;
                    }
                    switch (userManager.UserPayingStatus)
                    {
                        case PayingStatus.nonPayer:
                            return opponentsFirebaseParams.min_level_non_payer.AsInt;
                        case PayingStatus.regular:
                            return opponentsFirebaseParams.min_level_regular.AsInt;
                        case PayingStatus.dolphin:
                            return opponentsFirebaseParams.min_level_dolphin.AsInt;
                        case PayingStatus.whale:
                            return opponentsFirebaseParams.min_level_whale.AsInt;
                        default:
                            Logger.Error("min_level_per_paying_status split test enabled , but unknown paying status, using default value!");
                            return opponentsFirebaseParams.min_level.AsInt;
                    }
                }
            }
        }

        public int SanitizeLevel(int newLevel)
        {
            // Clamps to [minLevel, maxLevel]: with minLevel 5 and maxLevel 65, 3 becomes 5 and 80
            // becomes 65. Max runs first, so if minLevel were above maxLevel the result would be
            // maxLevel. Both properties are re-read from config on each call.
            return Mathf.Min(maxLevel, Mathf.Max(minLevel, newLevel));
        }

        public int GetDefaultLevel()
        {
            return GetMHModule<AutoOpponentMHModule>().default_level.AsInt;
        }

        public Dictionary<string, float> GetMinMaxTimingsHintStrategy(int level)
        {
            AutoOpponentMHModule opponentsFirebaseParams = GetMHModule<AutoOpponentMHModule>();
            string hintStrategyDefaultParams = opponentsFirebaseParams.hint_strategy_default_params.AsString;
            if (!default_params.ContainsKey(hintStrategyDefaultParams))
            {
                Debug.LogError("hint_strategy_default_params in build is not implemented " + hintStrategyDefaultParams);
                hintStrategyDefaultParams = "default_mobile";
            }
            // Copies the preset so the overrides below do not change the shared static
            // default_params entry.
            Dictionary<string, float> ret = new Dictionary<string, float>(default_params[hintStrategyDefaultParams]);
            // The level is not clamped here. A level with no timings row, such as 0 or 66 with the
            // default preset, makes GetMinMaxMoveByLevel throw UnityException.
            float[] minMaxMoveByLevel = GetMinMaxMoveByLevel(level);
            ret["min_move"] = minMaxMoveByLevel[0];
            ret["max_move"] = minMaxMoveByLevel[1];
            // A null value fails both checks, so only a configured non-negative delay overrides.
            // Example: with 0.5, min_move, max_move, min_start and max_start all become 0.5, while
            // extra_fake_operations stays 75 and min_stuck_seconds stays 90.
            if (fixedDelayHintStrategy != null && fixedDelayHintStrategy >= 0.0f)
            {
                Logger.Info("overwrite timings" + fixedDelayHintStrategy);
                ret["min_move"] = ret["min_start"] = ret["max_start"] = ret["max_move"] = (float)fixedDelayHintStrategy;
            }
            return ret;
        }

        /// <summary>
        /// Returns the table's own array, not a copy; for example, level 10 gives {1.71, 1.93}. The
        /// preset name falls back to default_mobile like the other lookups.
        /// </summary>
        private float[] GetMinMaxMoveByLevel(int level)
        {
            string levelTimings = GetMHModule<AutoOpponentMHModule>().hint_strategy_level_timings.AsString;
            if (!level_timings.ContainsKey(levelTimings))
            {
                Debug.LogError("hint_strategy_level_timings in build is not implemented " + levelTimings);
                levelTimings = "default_mobile";
            }
            if (!level_timings[levelTimings].ContainsKey(level))
                throw new UnityException("Missing level move values for level " + level);
            return level_timings[levelTimings][level];
        }

        /// <summary>
        /// Returns the shared per-level dictionary itself, so any change a caller makes to it
        /// affects every later timing lookup.
        /// </summary>
        public Dictionary<int, float[]> GetTimingsForAllLevels()
        {
            string levelTimings = GetMHModule<AutoOpponentMHModule>().hint_strategy_level_timings.AsString;
            if (!level_timings.ContainsKey(levelTimings))
            {
                Debug.LogError("hint_strategy_level_timings in build is not implemented " + levelTimings);
                levelTimings = "default_mobile";
            }
            return level_timings[levelTimings];
        }

        public int GetPlayerMagicCount()
        {
            return GetMHModule<AutoOpponentMHModule>().hint_strategy_magic_quantity.AsInt;
        }

        public int GetOperationsCountToUseMagic()
        {
            return GetMHModule<AutoOpponentMHModule>().hint_strategy_magic_operations.AsInt;
        }

        public Dictionary<int[], int> GetChancesForScoreDifferenceToUseMagic()
        {
            string hintStrategyChanceScore = GetMHModule<AutoOpponentMHModule>().hint_strategy_chance_score.AsString;

            if (!chance_scores.ContainsKey(hintStrategyChanceScore))
            {
                Debug.LogError("hint_strategy_chance_score in build is not implemented " + hintStrategyChanceScore);
                hintStrategyChanceScore = "default_mobile";
            }

            return chance_scores[hintStrategyChanceScore];
        }

        /// <summary>
        /// Unlike the other presets, this name comes from SinglePlayerHelperMHModule rather than
        /// AutoOpponentMHModule.
        /// </summary>
        public Dictionary<int, int> GetChancesForLevelToUseMagic()
        {
            string levelChance = GetMHModule<SinglePlayerHelperMHModule>().level_chance.AsString;
            if (!chance_level.ContainsKey(levelChance))
            {
                Debug.LogError("level_chance in build is not implemented " + levelChance);
                levelChance = "default_mobile";
            }
            return chance_level[levelChance];
        }

        /// <summary>
        /// Parses a comma-separated config string such as "3,7,12" into [3, 7, 12]. Empty entries
        /// are dropped, so "3,,7" gives [3, 7] and an empty string gives an empty list. An entry
        /// int.Parse rejects, or a null string, raises inside the try; the method then logs and
        /// returns null rather than a partial list.
        /// </summary>
        public List<int> GetChancesForLevelToUseExtraMagic()
        {
            string extraMagicLevelChance = GetMHModule<SinglePlayerHelperMHModule>().extra_magic_level_chance.AsString;

            int[] result;
            try
            {
                string[] tokens = extraMagicLevelChance.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                result = new int[tokens.Length];
                for(int i = 0; i < tokens.Length;i++){
                    result[i] = int.Parse(tokens[i]);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not parse {" + extraMagicLevelChance + "} as int array! "+e.Message);
                return null;
            }
            return new List<int>(result);
        }

        // real level

        public static void UpdatePlayerRealLevelAtWon(Player player)
        {
            // Each outcome helper adds a signed config modifier to the current level and passes
            // the sum on without clamping. For example, level 20 with win_modifier 2 requests 22.
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().win_modifier.AsInt);
        }

        public static void UpdatePlayerRealLevelAtWon4K(Player player)
        {
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().win_4k_modifier.AsInt);
        }

        public static void UpdatePlayerRealLevelAtLose(Player player)
        {
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().lose_modifier.AsInt);
        }

        public static void UpdatePlayerRealLevelAtLose4K(Player player)
        {
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().lose_4k_modifier.AsInt);
        }

        public static void UpdatePlayerRealLevelAtLose_Divide(Player player)
        {
            int level = player.GetLevel();
            // Divides instead of adding: level 30 with lose_modifier_divide_by 2 gives 15, and
            // with 2.5 gives floor(12.0) = 12. Because this is float division, a divisor between 0
            // and 1 raises the level.
            int newLevel = Mathf.FloorToInt(level / GetMHModule<AutoOpponentMHModule>().lose_modifier_divide_by.AsFloat);
            UpdatePlayerRealLevel(player, newLevel);
        }

        public static void UpdatePlayerRealLevelAtUseMagic(Player player)
        {
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().use_magic_modifier.AsInt);
        }

        public static void UpdatePlayerRealLevelAtUseReshuffle(Player player)
        {
            // Uses use_magic_modifier, the same modifier as UpdatePlayerRealLevelAtUseMagic, so
            // both actions move the level by the same amount.
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().use_magic_modifier.AsInt);
        }

        private static void UpdatePlayerRealLevel(Player player, int newLevel)
        {
            int oldLevel = player.GetLevel();
            player.SetLevel(newLevel);
            // Reads the level back after SetLevel, so the comparison and the published event use
            // the value Player actually stored rather than the requested one. No event is sent
            // when the level ends up unchanged.
            newLevel = player.GetLevel();
            if (newLevel != oldLevel)
            {
                EventBus.Instance.Publish(new PlayerPropertiesChannel.AiLevelPropertyUpdate(newLevel));
            }
        }

        public static int GetModifierForRound(int round)
        {
            // Only rounds 1, 2 and 3 have a modifier, and any other round throws
            // NotImplementedException. The value is returned to the caller, not applied to a
            // player.
            switch (round)
            {
                case 1:
                    return GetMHModule<AutoOpponentMHModule>().ai_level_modifier_round_1.AsInt;
                case 2:
                    return GetMHModule<AutoOpponentMHModule>().ai_level_modifier_round_2.AsInt;
                case 3:
                    return GetMHModule<AutoOpponentMHModule>().ai_level_modifier_round_3.AsInt;
                default:
                    throw new NotImplementedException();
            }
        }

        public static void UpdatePlayerRealLevelAtRestoreMultiplier(Player player)
        {
            UpdatePlayerRealLevel(player, player.GetLevel() + GetMHModule<AutoOpponentMHModule>().keep_multiplier_modifier.AsInt);
            // Published after the level update on every call, even when UpdatePlayerRealLevel left
            // the level unchanged and sent no AiLevelPropertyUpdate.
            EventBus.Instance.Publish(new TournamentChannel.AfterMultiplierRestoredAndParamsUpdated());
        }
    }
}
