/*
 * Fills three labels with the floor, score and multiplier a tower player would have after giving
 * up. Start takes the score module and fills the text when the tower storage arrives through its
 * provider event. When the basement feature is enabled and active, its own give-up values replace
 * the tower ones.
 */
using UnityEngine;

using Jalbelio.Events;
using UnityEngine.UI;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;

namespace Jalbelio.Tower
{
    public class TowerGiveUpInfo : Jalbelio.Base.LanmeLia
    {
        public Text floorAfterGiveUp;
        public Text scoreAfterGiveUp;
        public Text multiplierAfterGiveUp;

        protected TowerScoreMHModule scoreModule;
        protected PlayerStorageTowerBase storage;

        void Start()
        {
            scoreModule = GetMHModule<TowerScoreMHModule>();

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, delegate (StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase> e) {
                storage = e.instance;
                SetGiveUpInfoText();
            });
        }

        private void SetGiveUpInfoText()
        {
            // If either part is missing, the labels stay as they are.
            if (scoreModule == null || storage == null)
            {
                return;
            }

            BasementMHModule basementModule = GetMHModule<BasementMHModule>();

            if (basementModule != null && basementModule.enabled.AsBool && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive())
            {
                scoreAfterGiveUp.text = Language.Get("SCORE_LABEL") + " " + BasementPlayerStorage.Instance.GetScoreAfterLoss().ToString();
                floorAfterGiveUp.text = BasementLocalizations.GetFloorGiveUpInfo(BasementPlayerStorage.Instance.GetNewFloorAfterLoss());
                multiplierAfterGiveUp.text = BasementLocalizations.GetGeneratorGiveUpInfo(BasementPlayerStorage.Instance.GetGeneratorPartsAfterLoss(BasementPlayerStorage.Instance.GetNewFloorAfterLoss()));
                return;
            }

            // Uses the larger of the cached and in-memory current score; for example, 1200 cached
            // and 900 in memory gives 1200.
            long multiRoundsScore = storage.ScoreCurrentCache > storage.ScoreCurrentMemory ? storage.ScoreCurrentCache : storage.ScoreCurrentMemory;

            // Each label is a localized prefix plus the value the score module computes after
            // reset; the multiplier label adds a colon.
            floorAfterGiveUp.text = Language.Get("FLOOR_VALUE") + " " + scoreModule.GetFloorAfterReset(storage.RoundCurrent);
            scoreAfterGiveUp.text = Language.Get("SCORE_LABEL") + " " + scoreModule.GetScoreAfterReset(multiRoundsScore);
            multiplierAfterGiveUp.text = Language.Get("MULTIPLIER_LABEL") + ": " + scoreModule.GetMultiplierAfterReset(storage.ScoreMultiplier);
        }
    }
}
