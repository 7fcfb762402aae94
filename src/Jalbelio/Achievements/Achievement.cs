/*
 * Holds one serializable achievement: its id, title key, condition, required and current amounts,
 * status, and an item or currency reward. An achievement is filled either from a string dictionary
 * row or through the constructor, then advanced by DoProgress with number or flag values. Whether
 * a value counts is decided by the AchievementCondition's ordering rules. It also gives UI
 * amounts, a progress ratio and a localized title. After Unity deserializes it, the condition is
 * swapped for the matching static condition instance so that comparisons against the static fields
 * keep working.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Utils;
using Jalbelio.Currencies;
using UnityEngine.Assertions;
using UnityEngine;

namespace Jalbelio.Achievements
{
    [Serializable]
    public class Achievement : ISerializationCallbackReceiver
    {
        [SerializeField]
        public string id;
        [SerializeField]
        public int index;
        [SerializeField]
        public string title;
        [SerializeField]
        public string description;
        [SerializeField]
        public AchievementCondition condition;
        [SerializeField]
        public long requiredAmount;
        /// <summary>
        /// Starts at the condition's default, 0 for ascending conditions and int.MaxValue for
        /// descending ones. For example, RankReached starts at int.MaxValue, so any lower rank
        /// counts as progress.
        /// </summary>
        [SerializeField]
        public long currentAmount;
        [SerializeField]
        public string itemRewardId;
        [SerializeField]
        public AchievementStatus status;
        [SerializeField]
        public CurrencyName rewardCurrencyName;
        [SerializeField]
        public int rewardCurrencyQuantity;

        public Achievement()
        {
        }

        public Achievement(string id, int index, string title, string description, AchievementCondition condition,
            long requiredAmount, string itemRewardId, CurrencyName rewardCurrencyName = CurrencyName.None, int rewardCurrencyQuantity = 0)
        {
            this.id = id;
            this.index = index;
            this.title = title;
            this.description = description;
            this.condition = condition;
            this.requiredAmount = requiredAmount;
            this.currentAmount = condition.GetDefaultValue();
            this.itemRewardId = itemRewardId;
            this.status = AchievementStatus.LockedNotSeen;
            this.rewardCurrencyName = rewardCurrencyName;
            this.rewardCurrencyQuantity = rewardCurrencyQuantity;
        }

        /// <summary>
        /// The condition's short name joined to the target, so ReachFloor with 50 gives "fr_50";
        /// this throws if condition is null.
        /// </summary>
        public string shortId
        {
            get
            {
                return condition.ShortName+"_"+requiredAmount;
            }
        }

        /// <summary>
        /// The keys Id, Item ID (0), Title, Condition ID, Index and Count must be present or the
        /// indexer throws; Description is optional. The row also resets the status and clears any
        /// currency reward.
        /// </summary>
        public void BuildAchievementFromDictionary(Dictionary<string, string> achievementData)
        {
            id = achievementData["Id"];
            itemRewardId = achievementData["Item ID (0)"];
            title = achievementData["Title"];
            description = achievementData.ContainsKey("Description") ? achievementData["Description"] : string.Empty;
            condition = AchievementCondition.GetEnum(achievementData["Condition ID"]);
            status = AchievementStatus.LockedNotSeen;
            rewardCurrencyName = CurrencyName.None;
            rewardCurrencyQuantity = 0;
            // An unknown Condition ID leaves condition null, so currentAmount keeps its old value
            // and IsValidAchievement then fails.
            if (condition != null)
            {
                currentAmount = condition.GetDefaultValue();
            }
            int i = 0;
            // If Index or Count fails to parse as an int, the previous value stays; Count values
            // outside int range therefore never load.
            if (int.TryParse(achievementData["Index"].Trim(), out i))
            {
                index = i;
            }
            int amount = 0;
            if (int.TryParse(achievementData["Count"].Trim(), out amount))
            {
                requiredAmount = amount;
            }
        }

        /// <summary>
        /// Only locked (seen or not) or New achievements move; Unlocked ones ignore new values. Returns true
        /// each time the target is met, including again while still New.
        /// </summary>
        public bool DoProgress(long newValue)
        {
            bool result = false;
            if (status == AchievementStatus.Locked || status == AchievementStatus.LockedNotSeen || status == AchievementStatus.New)
            {
                // Unlocking is tested before progress. For a descending target of 10 with current
                // int.MaxValue, a new value of 8 unlocks it, while 15 only lowers current to 15.
                if (condition.NewValueUnlocks(requiredAmount, newValue))
                {
                    // The amount is clamped to the target, so reaching 120 on a target of 100
                    // stores 100.
                    currentAmount = requiredAmount;
                    status = AchievementStatus.New;
                    result = true; 
                }
                else if (condition.NewValueIsValid(currentAmount, newValue))
                {
                    currentAmount = newValue;
                }
            }
            return result;
        }

        /// <summary>
        /// For flag conditions only, since NewValueIsValid(bool) throws for any ordering other than
        /// None. Passing true completes the achievement and false changes nothing.
        /// </summary>
        public bool DoProgress(bool newValue)
        {
            bool result = false;
            if (status == AchievementStatus.Locked || status == AchievementStatus.LockedNotSeen || status == AchievementStatus.New)
            {
                if (condition.NewValueIsValid(newValue))
                {
                    currentAmount = requiredAmount;
                    status = AchievementStatus.New;
                    result = true;
                }
            }
            return result;
        }

        public bool HasCurrencyReward()
        {
            return (rewardCurrencyName != CurrencyName.None && rewardCurrencyQuantity > 0);
        }

        public bool IsValidAchievement()
        {
            // Needs an id, a resolved condition and at least one reward: an item id or a currency
            // with a positive quantity.
            return (!string.IsNullOrEmpty(id) && condition != null && (!string.IsNullOrEmpty(itemRewardId) || HasCurrencyReward()));
        }

        
        public string GetTitleAsString()
        {
            return string.IsNullOrEmpty(title) ? string.Empty : Language.Get(title);
        }

        public long GetUICurrentAmount()
        {
            // BasementFloor amounts are sign-flipped for display, so a stored -3 shows as 3.
            return (condition == AchievementCondition.BasementFloor) ? currentAmount * -1 : currentAmount;
        }

        public long GetUIRequiredAmount()
        {
            return (condition == AchievementCondition.BasementFloor) ? requiredAmount * -1 : requiredAmount;
        }

        /// <summary>
        /// Ascending divides current by required, so 3 of 10 gives 0.3. Descending divides required
        /// by current, so a rank target of 10 at rank 40 gives 0.25. None ordering stays 0. Any
        /// exception, such as a null condition, is logged and yields 0.
        /// </summary>
        public float GetRatio()
        {
            try
            {

                double ratio = 0.0;
                // Returning early on either zero also keeps the descending branch from dividing by
                // zero.
                if (GetUIRequiredAmount() == 0 || GetUICurrentAmount() == 0)
                    return (float)ratio;
                if (condition.ordering == AchievementConditionOrdering.Ascending)
                    ratio = GetUICurrentAmount() / (double)GetUIRequiredAmount();
                if (condition.ordering == AchievementConditionOrdering.Descending)
                    ratio = GetUIRequiredAmount() / (double)GetUICurrentAmount();
                return (float)ratio;
            }
            catch (Exception t)
            {
                Debug.LogError(t);
                return 0.0f;
            }

        }

        /// <summary>
        /// None ordering gives "Title." and numbered orderings give "Title: number." with the
        /// number formatted for en-US. BasementFloor's target is negated first, and an unknown
        /// ordering throws.
        /// </summary>
        public string GetTitleWithRequiredAmountAsString()
        {
            if (string.IsNullOrEmpty(title))
            {
                return string.Empty;
            }
            switch (condition.ordering)
            {
                case (AchievementConditionOrdering.None):
                    return string.Format("{0}.", Language.Get(title));
                case (AchievementConditionOrdering.Ascending):
                case (AchievementConditionOrdering.Descending):
                    var numberAsString = string.Empty;
                    if (condition == AchievementCondition.BasementFloor)
                    {
                        numberAsString = FormattingUtils.GetFormattedNumberLocalized(-requiredAmount, FormattingUtils.EN_US);
                    }
                    else
                    {
                        numberAsString = FormattingUtils.GetFormattedNumberLocalized(requiredAmount, FormattingUtils.EN_US);
                    }
                    return string.Format("{0}: {1}.", Language.Get(title), numberAsString);
                default:
                    throw new UnityException(
                        "Unknown condition ordering when getting title and required amount"
                        );
            }
        }

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// The deserialized condition carries only its serialized value, so it is replaced by the
        /// static instance with that Name; an unmatched name leaves condition null.
        /// </summary>
        public void OnAfterDeserialize()
        {
            var previousName = this.condition.SerializedValue;
            this.condition = AchievementCondition.GetEnum(previousName);
        }

        public override string ToString()
        {
            return string.Format("[Achievement: Title:{0}, Description={1}, Condition:{2}, RequiredAmount:{3}, ItemReward:{4}, Index:{5}, Id:{6}]" +
                "Status:{7}]" +  "RewardCurrencyName:{8}]" +  "RewardCurrencyQuantity:{9}]",
                this.title, this.description, this.condition, this.requiredAmount, this.itemRewardId, this.index,  this.id, this.status, 
                this.rewardCurrencyName, this.rewardCurrencyQuantity);
        }

        /// <summary>
        /// The constructor resets currentAmount to the condition default and status to
        /// LockedNotSeen, so the copy keeps the definition but not the progress.
        /// </summary>
        public Achievement Clone()
        {
            return new Achievement(id, index, title, description, condition, requiredAmount, itemRewardId, rewardCurrencyName, rewardCurrencyQuantity);
        }

        #region OnGUI

        public void DrawAchievement(Achievement ach, Action<Achievement> removeAction, Action<Achievement> duplicateAction, Action saveChanges)
        {
        }

        private void AddAchievementCurrencyRewardDropdown(ref Achievement ach)
        {
        }

        private void AddAchievementConditionDropdown(ref Achievement ach)
        {
        }
        #endregion
    }
}
