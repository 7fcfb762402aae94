/*
 * Converts one quest between its SimpleJSON form and typed fields. FromJSON reads each key into a
 * new instance, and ToJSON writes the same keys back, so a quest round-trips through the player
 * prefs that QuestStorage uses.
 */
using System;
using SimpleJSON;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// One quest as the game server sends it: the event it counts, the count to reach, the
    /// reward, and the player's progress, finish time and claim.
    /// </summary>
    public class QuestModel
    {
        public string id;
        public string name;
        public string description;
        public QuestEvent questEvent;
        public int target;
        public int progress;
        public string rewardCurrency;
        public int rewardAmount;
        public bool finished;
        public int finishedAtTimestamp;
        public bool claimed;

        public static QuestModel FromJSON(JSONNode node)
        {
            QuestModel quest = new QuestModel();
            quest.id = node["id"].Value;
            quest.name = node["name"].Value;
            quest.description = node["description"].Value;
            // The return value is ignored, so a missing or unknown event name leaves questEvent at
            // the enum's default value.
            Enum.TryParse(node["event"].Value, out quest.questEvent);
            quest.target = node["target"].AsInt;
            quest.progress = node["progress"].AsInt;
            quest.rewardCurrency = node["reward_currency"].Value;
            quest.rewardAmount = node["reward_amount"].AsInt;
            quest.finished = node["finished"].AsBool;
            quest.finishedAtTimestamp = node["finished_at"].AsInt;
            quest.claimed = node["claimed"].AsBool;
            return quest;
        }

        public JSONClass ToJSON()
        {
            JSONClass node = new JSONClass();
            node["id"] = id;
            node["name"] = name;
            node["description"] = description;
            node["event"] = questEvent.ToString();
            // Numbers and flags are written as strings. FromJSON reads them back through AsInt and
            // AsBool, so the flags must stay the literal "true" and "false".
            node["target"] = target.ToString();
            node["progress"] = progress.ToString();
            node["reward_currency"] = rewardCurrency;
            node["reward_amount"] = rewardAmount.ToString();
            node["finished"] = finished ? "true" : "false";
            node["finished_at"] = finishedAtTimestamp.ToString();
            node["claimed"] = claimed ? "true" : "false";
            return node;
        }

        public override string ToString()
        {
            // For example, quest q1 at progress 3 of target 5, finished but unclaimed, reads "q1
            // <event> 3/5 finished".
            return id + " " + questEvent + " " + progress + "/" + target + (finished ? " finished" : "") + (claimed ? " claimed" : "");
        }
    }
}
