/*
 * Calls MHPlayerPrefs.Save on a fixed interval and also after game start, game end and every Magic
 * currency update. Start subscribes to the three events and launches the periodic coroutine, which
 * runs until this component stops it or is destroyed. Magic updates pass true and the other saves
 * pass false.
 */
using System.Collections;

using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;

using UnityEngine;

namespace Jalbelio.DataSaving {
    public class DataSavingManager : LanmeLia {
        /// <summary>
        /// Seconds between periodic saves; the first save happens one interval after Start.
        /// </summary>
        public float playerPrefsSaveDelay = 1f;

        private void Start() {
            AddListeners();

            StartCoroutine(PlayerPrefsSaving());
        }

        private void AddListeners() {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtStartGame);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtEndGame);

            EventBus.Instance.AddListener<CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic>>(this, AtMagicUpdate);
        }

        private IEnumerator PlayerPrefsSaving() {
            while (true) {
                yield return new WaitForSeconds(playerPrefsSaveDelay);

                MHPlayerPrefs.Save(false);
            } 
        }

        private void AtStartGame(GameChannel.StartGame e) {
            MHPlayerPrefs.Save(false);
        }

        private void AtEndGame(GameChannel.TheGameHasFinished e) {
            MHPlayerPrefs.Save(false);
        }

        /// <summary>
        /// This is the only save call here that passes true.
        /// </summary>
        private void AtMagicUpdate(CurrenciesChannel.CurrencyQuantityHasBeenUpdated<Currency.Magic> e) {
            MHPlayerPrefs.Save(true);
        }
    }
}
