/*
 * Collects twelve player stats from two providers and serves them whole or in pages. The
 * constructor does nothing when the module is disabled. Otherwise it reads the page size, listens
 * for the storage and days-played providers, and publishes itself as a provider. Each provider's
 * arrival stores its instance and tries to build the list, and the list is built only once both
 * are present. The getters rebuild the list on every call, so the values follow the current
 * storage.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.PlayerStats.DaysPlayed;
using static Jalbelio.Events.StickyChannel;

namespace Jalbelio.MyStats
{
    public class MyStatsManager : BelriLin
    {
        private PlayerStorageTowerBase storage;
        private PlayerDaysPlayedBase daysPlayedManager;
        private List<MyStatsDataObject> statsData;

        private int numberOfStatsPerPage;

        /// <summary>
        /// When the module is disabled, no listeners are added and the manager is not published, so
        /// the other members see a null list.
        /// </summary>
        public MyStatsManager(MyStatsMHModule module)
        {
            if (!module.enabled.AsBool)
                return;

            numberOfStatsPerPage = module.stats_per_page.AsInt;

            if (storage == null)
                EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, (ev) =>
                {
                    storage = ev.instance;
                    SetMyStatsData();
                });

            if (daysPlayedManager == null)
                EventBus.Instance.AddListener<ProviderRequestAsync<PlayerDaysPlayedBase>>(this, (ev) =>
                {
                    daysPlayedManager = ev.instance;
                    SetMyStatsData();
                });

            EventBus.Instance.Publish(new ProviderRequestAsync<MyStatsManager>(this));
        }
        /// <summary>
        /// Returns early until both providers have arrived, leaving statsData as it was, or null if
        /// it was never built. When it does run, it replaces the list, so earlier references keep
        /// the old values.
        /// </summary>
        private void SetMyStatsData()
        {
            if (storage == null || daysPlayedManager == null)
                return;

            statsData = new List<MyStatsDataObject>();

            //Score Memory
            string scoreMemoryLabel = Language.Get("LIFETIME_SCORE_LABEL");
            // Scores are kept as long while the other stats are int; the boxed type sends them to
            // different formatters in MyStatsCell.
            long scoreMemoryValue = storage.ScoreLifetimeSumMemory;
            MyStatsDataObject scoreMemoryObject = new MyStatsDataObject(scoreMemoryLabel, scoreMemoryValue);
            statsData.Add(scoreMemoryObject);

            //High Score
            string highScoreLabel = Language.Get("HIGHEST_DAILY_SCORE_LABEL");
            long highScoreValue = storage.ScoreAllTimeHigh;
            MyStatsDataObject highScoreObject = new MyStatsDataObject(highScoreLabel, highScoreValue);
            statsData.Add(highScoreObject);

            //Best rank
            string bestRankLabel = Language.Get("HIGHEST_DAILY_RANK_LABEL");
            int bestRankValue = storage.RankAllTimeHigh;
            MyStatsDataObject bestRankObject = new MyStatsDataObject(bestRankLabel, bestRankValue);
            statsData.Add(bestRankObject);

            //Days Played
            string daysPlayedLabel = Language.Get("DAYS_PLAYED");
            int daysPlayedValue = daysPlayedManager.GetDaysPlayed();
            MyStatsDataObject daysPlayedObject = new MyStatsDataObject(daysPlayedLabel, daysPlayedValue);
            statsData.Add(daysPlayedObject);

            //Total Floors
            string totalFloorsLabel = Language.Get("TOTAL_FLOORS");
            int totalFloorsValue = storage.TotalFloors;
            MyStatsDataObject totalFloorsObject = new MyStatsDataObject(totalFloorsLabel, totalFloorsValue);
            statsData.Add(totalFloorsObject);

            //Highest Round
            string highestRoundLabel = Language.Get("HIGHEST_LEVEL_LABEL");
            int highestRoundValue = storage.RoundAllTimeHigh;
            MyStatsDataObject highestRoundObject = new MyStatsDataObject(highestRoundLabel, highestRoundValue);
            statsData.Add(highestRoundObject);

            //Rounds Played
            string roundsPlayedLabel = Language.Get("ROUNDS_PLAYED");
            int roundsPlayedValue = storage.TotalRoundsPlayed;
            MyStatsDataObject roundsPlayedObject = new MyStatsDataObject(roundsPlayedLabel, roundsPlayedValue);
            statsData.Add(roundsPlayedObject);

            //Highest Multiplier
            string highestMultiplierLabel = Language.Get("HIGHEST_MULTIPLIER");
            int highestMultiplierValue = storage.MaxScoreMultiplier;
            MyStatsDataObject highestMultiplierObject = new MyStatsDataObject(highestMultiplierLabel, highestMultiplierValue);
            statsData.Add(highestMultiplierObject);

            //Magic Used
            string magicUsedLabel = Language.Get("MAGIC_USED");
            int magicUsedValue = storage.TotalMagicUsed;
            MyStatsDataObject magicUsedObject = new MyStatsDataObject(magicUsedLabel, magicUsedValue);
            statsData.Add(magicUsedObject);

            //Undo used
            string undoUsedLabel = Language.Get("UNDO_USED");
            int undoUsedValue = storage.TotalUndoUsed;
            MyStatsDataObject undoUsedObject = new MyStatsDataObject(undoUsedLabel, undoUsedValue);
            statsData.Add(undoUsedObject);

            //Given up
            string givenUpLabel = Language.Get("GIVEN_UP");
            int givenUpValue = storage.TotalGaveUp;
            MyStatsDataObject givenUpObject = new MyStatsDataObject(givenUpLabel, givenUpValue);
            statsData.Add(givenUpObject);

            //Unlocked Items
            string bagItemsLabel = Language.Get("UNLOCKED_ITEMS");
            int bagItemsValue = storage.TotalUnlockedItems;
            MyStatsDataObject bagItemsObject = new MyStatsDataObject(bagItemsLabel, bagItemsValue);
            statsData.Add(bagItemsObject);
        }

        public List<MyStatsDataObject> GetMyStatsData()
        {
            SetMyStatsData();
            return statsData;
        }

        /// <summary>
        /// Pages are numbered from zero. With 12 stats and 6 per page, page 0 takes 6 from index 0
        /// and page 1 takes 12 − 6 = 6 from index 6. With 13 stats, page 2 takes 1 from index 12. A
        /// page past the end gives a negative count or start index, which List.GetRange throws on.
        /// Needs the list to be built.
        /// </summary>
        public List<MyStatsDataObject> GetStatsForPage(int pageNumber)
        {
            SetMyStatsData();

            int availableDataOnPage = pageNumber > 0 ?
                statsData.Count - (pageNumber * numberOfStatsPerPage) :
                statsData.Count;

            int numberOfDataOnPage = availableDataOnPage < numberOfStatsPerPage ? availableDataOnPage : numberOfStatsPerPage;

            List<MyStatsDataObject> listToReturn = statsData.GetRange(pageNumber * numberOfStatsPerPage, numberOfDataOnPage);


            return listToReturn;
        }

        /// <summary>
        /// Rounds up: 12 stats at 6 per page give 2 pages, and 13 give 13/6 + 1 = 3. Unlike the
        /// other getters it doesn't rebuild the list, and it returns 0 while the list is unbuilt.
        /// </summary>
        public int GetNumberOfPages()
        {
            if (statsData == null)
                return 0;

            return statsData.Count % numberOfStatsPerPage > 0 ?
                statsData.Count / numberOfStatsPerPage + 1 :
                statsData.Count / numberOfStatsPerPage;
        }
    }
}
