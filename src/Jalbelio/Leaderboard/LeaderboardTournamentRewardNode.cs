/*
 * Decides whether the tournament reward modal should be shown and holds the pending reward for it.
 * When a LeaderboardReset event arrives, it stores the rank, score, reward and currency, marks
 * itself valid and writes them as JSON to player prefs. The constructor reads that JSON back, so a
 * pending reward is kept across restarts. Attach picks a prefab by currency, and CustomModalSetup
 * passes the data and a callback that invalidates the node and deletes the stored JSON once the
 * reward is claimed.
 */
using Jalbelio.Currencies;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.Leaderboard {
    public class LeaderboardTournamentRewardNode : Node {
        private const string cacheKey = "ldb_tournament_reward_ppkey";

        private bool isValid;

        private int lastRank;
        private long lastPoints;
        private int lastReward;
        private CurrencyName lastRewardCurrency;

        public LeaderboardTournamentRewardNode () {
            // Loads any stored reward first, so a reward saved in an earlier session makes the
            // node valid before any new reset event arrives.
            LoadFromCache ();

            EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardReset> (this, AtLeaderboardReset);
        }

        private void AtLeaderboardReset (LeaderboardChannel.LeaderboardReset e) {
            // A new reset overwrites any unclaimed reward still stored.
            isValid = true;
            lastRank = e.playerRank;
            lastPoints = e.score;
            lastReward = e.reward;
            lastRewardCurrency = e.currency;

            SaveToCache ();
        }

        public override bool IsValid (object args) {
            // A bool argument overrides the stored validity, for example false hides the modal
            // even with a pending reward.
            if (args is bool) {
                return (bool) args;
            }
            return isValid;
        }

        public override void Attach (MHScreen screen, object args) {
            // Magic rewards use the first-place prefab and every other currency uses the
            // multi-panel prefab.
            if (lastRewardCurrency == CurrencyName.Magic) {
                AttachModalWithCallback (GetResourceSlug ("LeaderboardRewardPrefabFirstPlace"), screen);
            } else {
                AttachModalWithCallback (GetResourceSlug ("LeaderboardRewardPrefab"), screen);
            }
        }

        protected override void CustomModalSetup (GameObject go) {
            // GetComponent with the base modal type also returns the derived multi-panel modal, so
            // both prefabs are set up through this one Init call.
            go.GetComponent<LeaderboardTournamentRewardModalFirstPlace> ().Init (lastRank, lastPoints, lastReward, lastRewardCurrency, () => {
                isValid = false;
                ClearCache ();
            });
        }

        public override void Deattach (MHScreen screen, object args) {

        }

        public override string GetFeatureSlug () {
            return "LeaderboardRewardModal";
        }

        /// Store/Load data for later use

        private void SaveToCache () {
            var json = JSON.Parse ("{}");
            json.Add ("lastRank", new JSONData (lastRank));
            json.Add ("lastPoints", new JSONData (lastPoints));
            json.Add ("lastReward", new JSONData (lastReward));
            // The currency is stored as its int value and cast back in LoadFromCache.
            json.Add ("lastRewardCurrency", new JSONData ((int) lastRewardCurrency));

            MHPlayerPrefs.SetPref (cacheKey, json.ToString ());
        }

        private void LoadFromCache () {
            // Without a stored value nothing is loaded and isValid keeps its default of false.
            string pref = MHPlayerPrefs.GetPref (cacheKey, string.Empty);
            if (!string.IsNullOrEmpty (pref)) {
                JSONNode json = JSON.Parse (pref);
                lastRank = json ["lastRank"].AsInt;
                lastPoints = json ["lastPoints"].AsLong;
                lastReward = json ["lastReward"].AsInt;
                lastRewardCurrency = (CurrencyName) json ["lastRewardCurrency"].AsInt;
                // Validity needs a positive reward; a stored reward of 0 loads its values but
                // leaves the node invalid.
                if (lastReward > 0) {
                    isValid = true;
                }
            }
        }

        private void ClearCache () {
            // Deleting the key makes the next LoadFromCache find nothing, so a claimed reward is
            // not offered again.
            MHPlayerPrefs.DeletePref (cacheKey);
        }
    }
}
