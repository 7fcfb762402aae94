/*
 * End-game flow for tower games on this board. It records the tower player storage delivered
 * through a sticky provider event, and turns a finished game or the start of a reshuffle into an
 * EndGameResultTower that carries the current round. When the basement event is active, it
 * replaces the base end sequence with a timed one. That sequence announces BeforeStopGame, waits
 * longer if a RestorePlayerPower event reported that the battery can be charged, and finally
 * publishes StopGame and TheGameHasFinished.
 */
using DG.Tweening;
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Reshuffle;
using Jalbelio.Tower;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2
{
    public class TowerEndGameManagerBoardV2 : EndGameManagerBoardV2
    {
        /// <summary>
        /// Set by AtRestorePlayerPower, read when the stop delay is chosen, and cleared on release.
        /// </summary>
        private bool restoringPlayerPower;
        private const float stopGameAndRestorePowerDelay = 2.5f;
        private PlayerStorageTowerBase playerStorage;

        public TowerEndGameManagerBoardV2(SolitaireBoardModel boardModel) : base(boardModel)
        {
            // Registered in the constructor rather than in AttachListeners. GetTowerGameResult
            // throws until this handler has supplied the storage.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(
                this,
                requestAsync =>
                {
                    playerStorage = requestAsync.instance;
                }
            );
        }

        protected override void AttachListeners()
        {
            base.AttachListeners();
            EventBus.Instance.AddListener<BasementChannel.RestorePlayerPower>(this, AtRestorePlayerPower);
            EventBus.Instance.AddListener<ReshuffleChannel.StartReshuffle>(this, AtStartReshuffle);
        }

        protected override void AtFinishedGame(BoardChannel.UserFinishedGame e)
        {
            GameFinished(GetTowerGameResult(e.customResultType));
        }

        protected void AtStartReshuffle(ReshuffleChannel.StartReshuffle e)
        {
            // A reshuffle start ends the game with the PreReshuffle result type.
            GameFinished(GetTowerGameResult(ResultType.PreReshuffle));
        }

        protected IEndGameResult GetTowerGameResult(ResultType? customResultType)
        {
            if (playerStorage == null)
            {
                throw new UnityException("PlayerStorageTowerBase is null!");
            }

            // Uses the tower round by default; the basement round replaces it while the basement
            // module is enabled and its storage is active.
            int round = playerStorage.RoundCurrent;
            BasementMHModule basement = BelriLin.GetMHModule<BasementMHModule>();
            if (basement != null
                && basement.enabled.AsBool
                && BasementPlayerStorage.Instance != null
                && BasementPlayerStorage.Instance.IsActive())
            {
                round = BasementPlayerStorage.Instance.round;
            }

            EndGameResultTower gameResult = new EndGameResultTower(
                myBoard,
                round,
                customResultType
            );
            return gameResult;
        }

        protected void AtRestorePlayerPower(BasementChannel.RestorePlayerPower e)
        {
            // Stores whether this result can charge the battery, which selects the longer 2.5 s
            // stop delay.
            restoringPlayerPower = BasementPowerManager.Instance.CanChargeBattery(e.gameResult);
        }

        /// <summary>
        /// Without an active basement, the base sequence runs unchanged.
        /// </summary>
        protected override void DoEndGameSequence(IEndGameResult result, float delay = 0)
        {
            BasementMHModule basement = BelriLin.GetMHModule<BasementMHModule>();
            if (basement == null
                || !basement.enabled.AsBool
                || BasementPlayerStorage.Instance == null
                || !BasementPlayerStorage.Instance.IsActive())
            {
                // basement is not initialized!
                base.DoEndGameSequence(result, delay);
                return;
            }

            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(delay);
            seq.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new GameChannel.BeforeStopGame(result));
            });
            // restoringPlayerPower is read only after this gap, in CheckRestoringPlayerPower, so a
            // RestorePlayerPower event handled by then changes the wait.
            seq.AppendInterval(0.05f);
            seq.AppendCallback(() =>
            {
                CheckRestoringPlayerPower(result);
            });
            seq.Play();
        }

        private void CheckRestoringPlayerPower(IEndGameResult result)
        {
            Sequence seq = DOTween.Sequence();
            // For example, a chargeable result waits 2.5 s and any other result waits the
            // inherited stopGameDelay; then StopGame and TheGameHasFinished are published, in that
            // order.
            seq.AppendInterval((restoringPlayerPower) ? stopGameAndRestorePowerDelay : stopGameDelay);
            seq.AppendCallback(() =>
            {
                EventBus.Instance.Publish(new GameChannel.StopGame());
                EventBus.Instance.Publish(new GameChannel.TheGameHasFinished(result));
            });
            seq.Play();
        }

        /// <summary>
        /// Clears the flag so a reused manager does not start the next game with the longer delay.
        /// </summary>
        protected override void CustomRelease()
        {
            restoringPlayerPower = false;
            base.CustomRelease();
        }
    }
}
