/*
 * Defines player-property change notifications as event classes nested in the channel, each
 * inheriting from it so listeners can subscribe per type. A publisher builds one with the changed
 * values; most values come only through the constructor, behind private setters, while a few types
 * also expose public fields or settable flags. TowerServerDataUpdated pairs a document key and its
 * JSON data with change flags that start false and are read back through HasChanged.
 * PiggyBankServerDataUpdated follows the same shape without that summary.
 */
using DRADAFEN;
using SimpleJSON;

public class PlayerPropertiesChannel : Jalbelio.Events.GameEvent
{
    #region Properties-update

    public class FacebookIdPropertyUpdate : PlayerPropertiesChannel
    {      
        /// <summary>
        /// Stores the id exactly as passed; null or empty values are kept unchanged because no
        /// check is made.
        /// </summary>
        public FacebookIdPropertyUpdate(string fbId)
        {
            facebookId = fbId;
        }

        public string facebookId { get; private set; }
    }

    public class FacebookBusinessTokenUpdate : PlayerPropertiesChannel
    {
        public FacebookBusinessTokenUpdate(string bToken)
        {
            businessToken = bToken;
        }

        public string businessToken
        {
            get; private set;
        }
    }
    public class UserLifetimePropertyUpdate : PlayerPropertiesChannel
    {
        /// <summary>
        /// Stores the day count as given; there is no range check, so zero or negative values pass
        /// through.
        /// </summary>
        public UserLifetimePropertyUpdate(int days)
        {
            lifetimeDays = days;
        }
        public int lifetimeDays
        {
            get; private set;
        }
    }

    public class AiLevelPropertyUpdate : PlayerPropertiesChannel
    {
        public int aiLevel;
        public AiLevelPropertyUpdate(int level)
        {
            aiLevel = level;
        }
    }
    #endregion

    public class PayingStatusPropertyUpdate : PlayerPropertiesChannel
    {
        public PayingStatus oldValue { get; private set; }
        public PayingStatus newValue { get; private set; }
        /// <summary>
        /// Starts false from the initializer, but the two-argument constructor sets it to true, so
        /// only the three-argument constructor can leave it false.
        /// </summary>
        public bool triggerCILSync = false;

        public PayingStatusPropertyUpdate(PayingStatus oldValue, PayingStatus newValue)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.triggerCILSync = true;
        }

        public PayingStatusPropertyUpdate(PayingStatus oldValue, PayingStatus newValue, bool triggerCILSync)
        {
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.triggerCILSync = triggerCILSync;
        }
    }
    public class TowerServerDataUpdated : PlayerPropertiesChannel
    {
        public TowerServerDataUpdated(string documentKey, JSONNode data)
        {
            this.documentKey = documentKey;
            this.data = data;
        }

        public string documentKey { get; private set; }

        public JSONNode data { get; private set; }

        /// <summary>
        /// Each change flag stays false until set after construction, since the constructor sets
        /// only the key and data.
        /// </summary>
        public bool newBestRank { get; set; }

        public bool newBestFloor { get; set; }

        public bool newBestScore { get; set; }

        public bool newMaxScoreMultiplier { get; set; }

        public bool newTotalFloors { get; set; }

        public bool newTotalMagicUsed { get; set; }

        public bool newTotalRoundsPlayed { get; set; }

        public bool newTotalUndoUsed { get; set; }

        public bool newTotalGaveUp { get; set; }

        public bool newTotalUnlockedItems { get; set; }

        public bool newShuffleId { get; set; }

        public bool currentWinStreak { get; set; }

        public bool bestWinStreak { get; set; }

        public bool currentLoseStreak { get; set; }

        public bool bestLoseStreak { get; set; }

        public bool newTotalReshuffleUsed { get; set; }

        /// <summary>
        /// Returns true when at least one of the checked flags is set; for example, an event with
        /// only newBestScore = true gives true. currentWinStreak and currentLoseStreak are not in
        /// the expression, so an event with only those set reports false.
        /// </summary>
        public bool HasChanged()
        {
            return newBestRank || newBestFloor || newBestScore || newMaxScoreMultiplier || newTotalFloors || newTotalFloors || newTotalMagicUsed || newTotalRoundsPlayed || newTotalUndoUsed || newTotalGaveUp || newTotalUnlockedItems || newShuffleId || bestWinStreak || bestLoseStreak || newTotalReshuffleUsed;
        }
    }

    public class PiggyBankServerDataUpdated : PlayerPropertiesChannel
    {
        public PiggyBankServerDataUpdated(string documentKey, JSONNode data)
        {
            this.documentKey = documentKey;
            this.data = data;
        }

        public string documentKey { get; private set; }

        public JSONNode data { get; private set; }

        /// <summary>
        /// These flags have public setters and start false; the constructor sets only the key and
        /// data.
        /// </summary>
        public bool newPiggyBankBankQunatity { get; set; }

        public bool newPiggyBankPurchaseNumber { get; set; }
    }
    public class NewScoreAllTimeHigh : PlayerPropertiesChannel
    {
        public long newScore;
        public long oldScore;
        /// <summary>
        /// Takes the new score first, then the old one; the same new-then-old order holds for the
        /// round, rank and days-played events.
        /// </summary>
        public NewScoreAllTimeHigh(long newScore, long oldScore)
        {
            this.newScore = newScore;
            this.oldScore = oldScore;
        }
    }
    public class NewRoundAllTimeHigh : PlayerPropertiesChannel
    {
        public int newRound;
        public int oldRound;
        public NewRoundAllTimeHigh(int newRound, int oldRound)
        {
            this.newRound = newRound;
            this.oldRound = oldRound;
        }
    }
    public class NewRankAllTimeHigh : PlayerPropertiesChannel
    {
        public int newRank;
        public int oldRank;

        public NewRankAllTimeHigh(int newRank, int oldRank)
        {
            this.newRank = newRank;
            this.oldRank = oldRank;
        }
    }

    public class DaysPlayedIncreased : PlayerPropertiesChannel
    {
        public int oldDaysPlayed;
        public int newDaysPlayed;

        /// <summary>
        /// Parameter order is new then old, the reverse of the field declarations above.
        /// </summary>
        public DaysPlayedIncreased(int newDaysPlayed, int oldDaysPlayed)
        {
            this.newDaysPlayed = newDaysPlayed;
            this.oldDaysPlayed = oldDaysPlayed;
        }
    }

    public class LoginTimesUpdated : PlayerPropertiesChannel
    {
        public string loginTimes
        {
            get; private set;
        }

        /// <summary>
        /// Stores the login-times text as one string with no parsing; AfterLoginTimesUpdated below
        /// carries the same value in a separate event type.
        /// </summary>
        public LoginTimesUpdated(string loginTimes)
        {
            this.loginTimes = loginTimes;
        }
    }
    public class AfterLoginTimesUpdated : PlayerPropertiesChannel
    {
        public string loginTimes
        {
            get; private set;
        }
        public AfterLoginTimesUpdated(string loginTimes)
        {
            this.loginTimes = loginTimes;
        }
    }
}
