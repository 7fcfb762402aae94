/*
 * Defines an enum-like set of achievement conditions. Each is a static instance with a numeric
 * value, a name, a short name used in achievement ids, an ordering and a source index. The
 * ordering decides how progress is judged: Ascending values rise to the target, Descending values
 * fall to it, and None marks a true/false flag. Achievement calls GetDefaultValue, NewValueUnlocks
 * and NewValueIsValid to drive progress, and relies on GetEnum to resolve names from data rows and
 * after deserialization. All lists conditions by source index rather than by value.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Assertions;

namespace Jalbelio.Achievements
{
    [System.Serializable]
    public sealed class AchievementCondition : SerializableEnumBase<AchievementCondition, int>
    {
        /// <summary>
        /// This is the sort key for All, so HighestScore (0) comes first and BasementFloor (14)
        /// last.
        /// </summary>
        public int sourceIndex;
        public AchievementConditionOrdering ordering;
        public string ShortName;

        /// <summary>
        /// Leaves every field at its default; Achievement.OnAfterDeserialize swaps such instances
        /// for a static one.
        /// </summary>
        public AchievementCondition()
        {

        }

        public AchievementCondition(int Value, string Name, string ShortName, AchievementConditionOrdering ordering, int sourceIndex) : base(Value, Name)
        {
            this.ordering = ordering;
            this.sourceIndex = sourceIndex;
            this.ShortName = ShortName;
        }

        /// <summary>
        /// Values 1 to 15 and source indexes 0 to 14 are each used once. RankReached is the only
        /// descending condition and LoggedInFacebook the only flag condition.
        /// </summary>
        public static readonly AchievementCondition ReachFloor = new AchievementCondition(1, "floor_reached", "fr", AchievementConditionOrdering.Ascending, 8);
        public static readonly AchievementCondition ScoreMultiplier = new AchievementCondition(2, "score_multiplier", "sm", AchievementConditionOrdering.Ascending, 2);
        public static readonly AchievementCondition HighestScore = new AchievementCondition(3, "highest_score", "hs", AchievementConditionOrdering.Ascending, 0);
        public static readonly AchievementCondition LifetimeScore = new AchievementCondition(4, "lifetime_score", "ls", AchievementConditionOrdering.Ascending, 1);
        public static readonly AchievementCondition TotalFloors = new AchievementCondition(5, "total_floors", "tf", AchievementConditionOrdering.Ascending, 9);
        public static readonly AchievementCondition MagicUsed = new AchievementCondition(6, "magic_used", "mu", AchievementConditionOrdering.Ascending, 3);
        public static readonly AchievementCondition UnlockedItems = new AchievementCondition(7, "unlocked_items", "ui", AchievementConditionOrdering.Ascending, 13);
        public static readonly AchievementCondition RankReached = new AchievementCondition(8, "rank_reached", "rr", AchievementConditionOrdering.Descending, 6);
        public static readonly AchievementCondition UndoUsed = new AchievementCondition(9, "undo_used", "uu", AchievementConditionOrdering.Ascending, 4);
        public static readonly AchievementCondition RoundsPlayed = new AchievementCondition(10, "rounds_played", "rp", AchievementConditionOrdering.Ascending, 7);
        public static readonly AchievementCondition GaveUp = new AchievementCondition(11, "give_up", "gu", AchievementConditionOrdering.Ascending, 12);
        public static readonly AchievementCondition LoggedInFacebook = new AchievementCondition(12, "facebook_log_in", "fb", AchievementConditionOrdering.None, 11);
        public static readonly AchievementCondition DaysPlayed = new AchievementCondition(13, "days_played", "dp", AchievementConditionOrdering.Ascending, 10);
        public static readonly AchievementCondition ReshuffleUsed = new AchievementCondition(14, "reshuffle_used", "ru", AchievementConditionOrdering.Ascending, 5);
        public static readonly AchievementCondition BasementFloor = new AchievementCondition(15, "basement_floor", "bf", AchievementConditionOrdering.Ascending, 14);

        /// <summary>
        /// Only a None-ordered condition accepts a flag, and it is met when the flag is true; every
        /// other ordering throws.
        /// </summary>
        public bool NewValueIsValid(bool newValue)
        {
            var flagValue = true;
            switch (ordering)
            {
                case (AchievementConditionOrdering.None):
                    return newValue == flagValue;
                default:
                    throw new UnityException(
                        "bool value Achievement condition cannot be used with current ordering " + ordering);
            }
        }

        /// <summary>
        /// Negative values are rejected first. Otherwise the value must move strictly in the
        /// condition's direction, so an ascending current of 5 with a new value of 5 returns false.
        /// </summary>
        public bool NewValueIsValid(long currentValue, long newValue)
        {
            if (newValue < 0)
            {
                return false;
            }

            switch (ordering)
            {
                case (AchievementConditionOrdering.Ascending):
                    return currentValue < newValue;
                case (AchievementConditionOrdering.Descending):
                    return currentValue > newValue;
                default:
                    throw new UnityException(
                        "int Achievement condition cannot be used with current ordering " + ordering);
            }
        }

        /// <summary>
        /// The comparison is inclusive in both directions, so a target of 10 unlocks at exactly 10.
        /// There is no negative check here, and None throws.
        /// </summary>
        public bool NewValueUnlocks(long requiredAmount, long newValue)
        {
            switch (ordering)
            {
                case (AchievementConditionOrdering.Ascending):
                    return requiredAmount <= newValue;
                case (AchievementConditionOrdering.Descending):
                    return requiredAmount >= newValue;
                default:
                    throw new UnityException(
                        "int Achievement condition cannot be used with current ordering " + ordering);
            }
        }

        /// <summary>
        /// Descending conditions start at int.MaxValue so that any real value below it counts as an
        /// improvement.
        /// </summary>
        public int GetDefaultValue()
        {
            switch (ordering)
            {
                case (AchievementConditionOrdering.Ascending):
                    return 0;
                case (AchievementConditionOrdering.Descending):
                    return int.MaxValue;
                case (AchievementConditionOrdering.None):
                    return 0;
                default:
                    throw new UnityException("Unknown default value for ordering " + ordering);
            }

        }

        public static IEnumerable<AchievementCondition> All
        {
            get
            {
                // Builds and sorts a fresh copy on each call, so callers never reorder the base
                // list; the unique source indexes give a fixed order.
                var theValues = new List<AchievementCondition>(EnumBase<AchievementCondition, int>.All);
                theValues.Sort(delegate (AchievementCondition a, AchievementCondition b)
                {
                    return a.sourceIndex.CompareTo(b.sourceIndex);
                });
                return theValues;
            }
        }

        public static explicit operator AchievementCondition(string str)
        {
            return Parse(str);
        }

        /// <summary>
        /// Walks the conditions in source-index order and matches Name exactly, so "floor_reached"
        /// gives ReachFloor. Short names such as "fr" and any unknown text give null.
        /// </summary>
        public static AchievementCondition GetEnum(string str)
        {
            foreach (var currency in AchievementCondition.All)
            {
                if (currency.Name == str)
                {
                    return currency;
                }
            }

            return null;
        }
    }
}
