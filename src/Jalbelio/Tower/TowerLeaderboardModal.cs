/*
 * Modal that hosts the tower leaderboard ranks. On show it attaches the ranks prefab, refreshes
 * the view and subscribes to connection, rank-update and countdown events. Once the intro
 * animation ends, it plays the rank-up animation if there is one and then allows closing. When
 * auto-hide is enabled and the connection is up, it also closes itself after timeOnScreen seconds.
 * All bus listeners are removed on detach.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.Base;
using DG.Tweening;
using Jalbelio.Leaderboard;
using Jalbelio.Framework.PersistentConnection;

namespace Jalbelio.Tower
{
    public class TowerLeaderboardModal : LanmeLia, IModalEventListener
    {
        private ModalViewModel myModalView;

        private bool autoHide;
        /// <summary>
        /// Close-button clicks are ignored until CloseWithDelay sets this flag.
        /// </summary>
        private bool canClose = false;
        public LeaderboardTimerView timer;
        public string titleDailyKey;
        public string titleHofKey;
        public Text leaderboardTitle;

        private Sequence autoCloseSequence;
        protected AlraVex.LeaderboardRanksViewModel ldbView;
        protected ILeaderboardTypes ldbTypesManager;

        /// <summary>
        /// Seconds between the end of the intro animation and the start of the rank-up animation.
        /// </summary>
        public float rankUpAnimationDelay = 1.0f;
        public float timeOnScreen = 4f;
        /// <summary>
        /// One-shot flag. AtModalShow clears it after resetting the view's rank differences.
        /// </summary>
        protected bool forceDisableRankUpAnimation = false;

        protected IPersistentConnectionManager connectionManager;
        /// <summary>
        /// Set only when a disconnect interrupts a running auto-close. A later successful connect
        /// then publishes a score update.
        /// </summary>
        protected bool connectionWasLost = false;
        /// <summary>
        /// Once the countdown hits zero, ActivateTimer no longer shows the timer.
        /// </summary>
        protected bool timerReachedZero = false;

        private void Start()
        {
            base.Start();
        }

        public void EnableAutoHide()
        {
            autoHide = true;
        }

        public void ForceDisableRankUpAnimation()
        {
            forceDisableRankUpAnimation = true;
        }

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            myModalView = e.modalViewModel;
        }
        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("TowerLeaderboardRanks", "Ranks", "leaderboard_ranks_win",
                new SlotChannel.CustomModalSetup((GameObject go) =>
                {
                    // The timer is shown only when the view has ranks for the current leaderboard
                    // type.
                    ldbView = go.GetComponent<AlraVex.LeaderboardRanksViewModel>();
                    ldbView.Init();

                    if (ldbView.ldb.HasRanksFor(GetLdbTypesManager().GetCurrentLeaderboardType()))
                    {
                        ActivateTimer();
                    }
                }), gameObject, false));

            if (forceDisableRankUpAnimation)
            {
                forceDisableRankUpAnimation = false;
                // Relies on ldbView having been set by the setup callback above and being a
                // TowerLeaderboardRanksViewModel.
                var towerLeaderboard = (TowerLeaderboardRanksViewModel)ldbView;
                towerLeaderboard.ResetRankUpdatedDifferences();
            }

            if (ldbView != null)
            {
                ldbView.AutoUpdate();
            }
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IPersistentConnectionManager>>(this, (ev) =>
            {
                // Until this listener runs, connectionManager stays null and CloseWithDelay skips
                // all connection checks.
                connectionManager = ev.instance;
            });
            EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, (ev) =>
            {
                ActivateTimer();
            });
            EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardCountdownReachZero>(this, (ev) =>
            {
                timerReachedZero = true;
            });

            if (!LeaderboardTypes.IsHOFType(GetLdbTypesManager().GetCurrentLeaderboardType()))
            {
                leaderboardTitle.text = Language.Get(titleDailyKey);
            }
            else
            {
                leaderboardTitle.text = Language.Get(titleHofKey);
            }
        }
        /// <summary>
        /// While the manager is unknown, each call registers another listener. The field is read
        /// after registering, so a listener that fires during AddListener is seen by this same
        /// call.
        /// </summary>
        private ILeaderboardTypes GetLdbTypesManager()
        {
            if (ldbTypesManager == null)
            {
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, (ev) =>
                {
                    ldbTypesManager = ev.instance;
                });
            }
            return ldbTypesManager;
        }
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }
        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
            if(canClose)
            {
                // Stops a pending auto-close so that Finish is not run a second time by the
                // sequence.
                if(autoCloseSequence != null && autoCloseSequence.IsPlaying())
                {
                    autoCloseSequence.Kill();
                }
                
                Finish();
            }
        }
        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
        }
        public void AtModalExit(ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
            StartRankAnimation();
        }
        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
            ldbView.Release();
        }
        /// <summary>
        /// The finished listener is added before the animation is triggered. A view that invokes
        /// the event inside TriggerSlotDragAnimation, such as when it has no data, still leads to
        /// CloseWithDelay.
        /// </summary>
        private void StartRankAnimation()
        {
            if (ldbView.HasRankUpAnimation())
            {
                Sequence seq = DOTween.Sequence();
                
                seq.AppendInterval(rankUpAnimationDelay);
                seq.AppendCallback(() =>
                {
                    ldbView.AtSlotAnimationsFinished.AddListener(() =>
                    {
                        CloseWithDelay();
                    });
                    ldbView.TriggerSlotDragAnimation();
                });

                seq.Play();
            }
            else
            {
                CloseWithDelay();
            }

        }

        /// <summary>
        /// Cancels only an auto-close that is still running. The handler then unsubscribes, so it
        /// reacts to one disconnect per subscription.
        /// </summary>
        private void AtLostInternetConnection(PersistentConnectionChannel.OnDisconnected ev)
        {
            if (autoCloseSequence != null && autoCloseSequence.IsPlaying())
            {
                connectionWasLost = true;
                autoCloseSequence.Kill();
            }
            EventBus.Instance.RemoveListener<PersistentConnectionChannel.OnDisconnected>(this, AtLostInternetConnection);
        }
        private void AtConnectRequestFinished(PersistentConnectionChannel.OnConnectRequestFinished ev)
        {
            if (ev.connected && connectionWasLost)
            {
                EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardUpdateWithCurrentScore());
            }
        }

        /// <summary>
        /// Shows the close button in every case. The connection status is checked once, so
        /// auto-close is scheduled only if autoHide is on and the connection is up or the manager
        /// is unknown.
        /// </summary>
        private void CloseWithDelay()
        {
            canClose = true;
            myModalView.ShowCloseButton();
            var isConnected = true;
            if (connectionManager != null)
            {
                EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, AtConnectRequestFinished);
                EventBus.Instance.AddListener<PersistentConnectionChannel.OnDisconnected>(this, AtLostInternetConnection);
                //NOTE: this is for slow internet connections when the connection might have died by now
                isConnected = connectionManager.GetCurrentStatus() == PersistentConnectionStatus.Connected;
            }
            if (autoHide && isConnected)
            {
                autoCloseSequence = DOTween.Sequence();
                autoCloseSequence.AppendInterval(timeOnScreen);
                autoCloseSequence.AppendCallback(() =>
                {
                    Finish();
                });
                autoCloseSequence.Play();
            }
        }

        /// <summary>
        /// Detaches the view's listeners, finishes the modal, and kills any auto-close still
        /// playing.
        /// </summary>
        public void Finish()
        {
            ldbView.DetachListeners();
            myModalView.Finish();
            if (autoCloseSequence != null && autoCloseSequence.IsPlaying())
            {
                autoCloseSequence.Kill();
            }
        }

        private void ActivateTimer()
        {
            if (timerReachedZero)
            {
                return;
            }
            // Only activates a timer that is currently inactive.
            if (timer != null && timer.gameObject.activeSelf == false)
            {
                timer.gameObject.SetActive(true);
            }
        }
    }
}
