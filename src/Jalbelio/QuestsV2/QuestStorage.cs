using System.Collections.Generic;
using SimpleJSON;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// Keeps lists of quests in the player prefs, as JSON under a key: the current quests under
    /// questsLocalStorageKey and the finished ones not claimed yet under
    /// notClaimedQuestsLocalStorageKey.
    /// </summary>
    public static class QuestStorage
    {
        public const string questsLocalStorageKey = "questsLocalStorageKey";
        public const string notClaimedQuestsLocalStorageKey = "notClaimedQuestsLocalStorageKey";

        /// <summary>
        /// When set, quest times are read from this device's clock instead of the server's.
        /// </summary>
        public static bool UseLocalTimestamp;

        public static List<QuestModel> GetQuestsFromStorage(string key)
        {
            List<QuestModel> quests = new List<QuestModel>();
            string stored = MHPlayerPrefs.GetPref(key, string.Empty);
            if (string.IsNullOrEmpty(stored))
            {
                return quests;
            }

            foreach (JSONNode node in JSON.Parse(stored).Childs)
            {
                quests.Add(QuestModel.FromJSON(node));
            }
            return quests;
        }

        public static void SaveQuestsToStorage(string key, List<QuestModel> quests)
        {
            JSONArray array = new JSONArray();
            foreach (QuestModel quest in quests)
            {
                array.Add(quest.ToJSON());
            }
            MHPlayerPrefs.SetPref(key, array.ToString());
        }
    }
}
