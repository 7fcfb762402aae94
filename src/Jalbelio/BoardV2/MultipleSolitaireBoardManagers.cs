/*
 * Holds one match's shared managers: bonus, end game and scores. It exposes the end-game manager
 * as the only move listener, returns no move validators, and releases whichever managers are set.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.BonusManager;

namespace Jalbelio.BoardV2 {
    public class MultipleSolitaireBoardManagers : IMultipleSolitaireBoardManagers, ISolitaireBoardManagers {
        public BonusManagerBoardV2 bonusManager;
        public MultipleBoardEndGameManager endgameManager;
        public PlayersScoreManager scoresManager;

        public List<IMoveCallbackListener> GetMoveListeners () {
            // The list holds endgameManager even when the field is null.
            return new List<IMoveCallbackListener> { endgameManager };
        }

        public List<IMoveValidator> GetMoveValidators () {
            var ret = new List<IMoveValidator> ();        
            return ret;
        }

        /// <summary>
        /// Skips any manager that was never assigned.
        /// </summary>
        public void Release () {        
            if (bonusManager != null) {
                bonusManager.Release ();
            }

            if (endgameManager != null) {
                endgameManager.Release ();
            }

            if (scoresManager != null) {
                scoresManager.Release ();
            }
        }
    }
}
