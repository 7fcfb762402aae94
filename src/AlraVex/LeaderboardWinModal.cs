/*
 * Drives the modal shown after a tournament win through the modal lifecycle callbacks: attach,
 * show, enter, then hide, exit and detach. On attach it publishes slot prefabs, finds its child
 * objects and the embedded LeaderboardRanksViewModel, and wires the play button. On enter, the
 * user's avatar from the previous screen is tweened onto a placeholder inside the ranking. After
 * that, the list avatar is revealed and either a swipe hint or the slot drag animation starts. The
 * canClose flag blocks the play and close actions until the animations finish, and each action may
 * show a cross-promo interstitial before navigating on. LeaderboardWinNode opens this modal
 * through navigation.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Modals;
using CrossPromo;
using Jalbelio;
using Jalbelio.Leaderboard;
using Jalbelio.Navigation;
using DG.Tweening;

namespace AlraVex
{
    public class LeaderboardWinModal : LanmeLia, IModalEventListener
    {
        protected ModalViewModel myModalView;

        /// <summary>
        /// Marks the spot where the flying avatar lands; once it is non-null, it also shows that
        /// Init has done its one-time setup.
        /// </summary>
        protected GameObject DummyAvatar;
        protected GameObject swipeContainer;
        protected GameObject slide1;
        protected GameObject slide2;

        protected LeaderboardRanksViewModel ldbView;

        protected GameObject timerResetGO;
        public Text lastWeekText;
        public Button playButton;

        /// <summary>
        /// Guards the play and close actions. It is set true when the slot animations or the avatar
        /// tween finish, and false on hide, on exit, when the avatar tween starts and when play is
        /// pressed.
        /// </summary>
        protected bool canClose;

        private void Init()
        {
            // Looked up before the early return, so it is refreshed on every Init call.
            swipeContainer = gameObject.transform.Find("SwipeContainer").gameObject;

            // Everything below runs only on the first Init, and later attaches reuse the objects
            // already found.
            if (DummyAvatar != null)
            {
                return;
            }

            // Requests the ranks list and the reset timer prefabs to be attached into their named
            // slots.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardRanks3", "LeaderboardSlotsAndTimer", "leaderboard_ranks_win", null));
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardResetTimer", "TimerWin", "leaderboard_timer_win", null));
			
            DummyAvatar = gameObject.transform.Find("DummyAvatar").gameObject;
            slide1 = gameObject.transform.Find("Reset/Slide_1").gameObject;
            timerResetGO = gameObject.transform.Find("Reset/TimerSlot").gameObject;


			ldbView = GetComponentInChildren<LeaderboardRanksViewModel> ();
			ldbView.AtEnterAnimationFinished.AddListener (delegate {
			});

			// Only after the rank slots finish animating does the player get the close button and
			// an enabled play button.
			ldbView.AtSlotAnimationsFinished.AddListener (delegate {
				myModalView.ShowCloseButton();
                playButton.gameObject.SetActive(true);
                playButton.interactable = true;
				canClose = true;
			});

            ldbView.Init();

            // This is null when the ranks view cannot report the user's avatar position, and the
            // placeholder then keeps its authored position.
            Vector3? position = ldbView.GetUserAvatarOriginalPosition();
            if (position != null)
            {
                DummyAvatar.gameObject.transform.position = position.Value;
            }
            
            // The list's own user avatar stays hidden until the flying avatar reaches the
            // placeholder.
            ldbView.SetUserAvatarVisibility(false);
        }

        #region LanmeLia implementation

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            Log("LDBWINM", "AtModalAttach");

            myModalView = e.modalViewModel;

            this.Init();

            // Clearing canClose first makes repeated presses do nothing while navigation is under
            // way.
            playButton.onClick.AddListener(delegate {
                if(!canClose) return;

                canClose = false;

                EventBus.Instance.Publish(new TournamentChannel.TournamentOriginChanged(TournamentStartOrigin.TournamentWin));

                // When an interstitial for this placement is shown, finishing the modal and
                // resetting the navigation stack to the post-win screen wait for XPromoClosed;
                // otherwise both happen at once.
                if (MHCrossPromo.GetInstance().HasAnyValidInterstitials(global::CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN)) {											
                    bool triggered = MHCrossPromo.GetInstance().ShowAnyInterstitialType(global::CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN);									
                    if (triggered) {
                        // hide view
                        EventBus.Instance.AddListener<XPromoChannel.XPromoClosed>(this, delegate(XPromoChannel.XPromoClosed ev) {
                            this.myModalView.Finish();

                            // reset stack and open the play again modal
                            EventBus.Instance.Publish(new NavigationChannel.ResetStack(new DrabeLia.AfterWinTournamentMetaScreen()));
                        });

                    } else {
                        // hide view
                        myModalView.Finish();

                        // reset stack and open the play again modal
                        EventBus.Instance.Publish(new NavigationChannel.ResetStack(new DrabeLia.AfterWinTournamentMetaScreen()));
                    }
                } else {
                    // hide view
                    myModalView.Finish();

                    // reset stack and open the play again modal
                    EventBus.Instance.Publish(new NavigationChannel.ResetStack(new DrabeLia.AfterWinTournamentMetaScreen()));
                }
			});
        }

        /// <summary>
        /// The last-week summary is decided here at show time, before the enter callback starts the
        /// avatar tween.
        /// </summary>
        public void AtModalShow(ModalChannel.AtModalShow e) {
            Log("LDBWINM", "AtModalShow");

            this.ShowLastWeekSlide();
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e) {

        }

        /// <summary>
        /// Hiding and exiting disable the actions, so clicks during the out transition are ignored.
        /// </summary>
        public void AtModalHide(ModalChannel.AtModalHide e) {
            canClose = false;
        }

		/// <summary>
		/// Removing all listeners also drops any pending XPromoClosed handler, so a promo closing
		/// after detach no longer finishes this modal.
		/// </summary>
		public void AtModalDetach(ModalChannel.AtModalDetach e) {
            EventBus.Instance.RemoveAllListeners(this);

            ldbView.DetachListeners();

            ldbView = null;
		}

		/// <summary>
		/// Uses the same promo gating as the play button, but it ends by opening the rate-us modal
		/// instead of resetting the stack.
		/// </summary>
		public void AtModalClickClose(ModalChannel.AtModalTouchClose e) {
            if(!canClose) return;

            if (MHCrossPromo.GetInstance().HasAnyValidInterstitials(global::CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED)) {											
                bool triggered = MHCrossPromo.GetInstance().ShowAnyInterstitialType(global::CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_TOURNEY_WIN_CLOSED);									
                if (triggered) {
                    // hide view
                    EventBus.Instance.AddListener<XPromoChannel.XPromoClosed>(this, delegate(XPromoChannel.XPromoClosed ev) {
                        this.myModalView.Finish();

                        // open the rate us modal
                        EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.RateUsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
                    });

                } else {
                    // hide view
                    myModalView.Finish();

                    // open the rate us modal
                    EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.RateUsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
                }
            } else {
                // hide view
                myModalView.Finish();

                // open the rate us modal
                EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.RateUsScreen(Jalbelio.Navigation.Manager.ScreenType.Modal)));
            }
		}

        #endregion

        /// <summary>
        /// The node is told the enter animation finished right after the tweens are started, not
        /// when they end.
        /// </summary>
        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
            Log("LDBWINM", "AtModalEnter");

            this.StartAnimationForAvatarInTransition();

            ldbView.TriggerInAnimationIfARankUp();

            AtModalInAnimationFinished();
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
            canClose = false;
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {

        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {

        }

        #region win specific functions

        /// <summary>
        /// Called directly from AtModalEnter, unlike the event overload above, which has an empty
        /// body.
        /// </summary>
        public void AtModalInAnimationFinished()
        {
            Log("LDBWINM", "AtModalInAnimationFinished");

            myModalView.node.AfterEnterAnimationFinished();
        }

        private void ShowLastWeekSlide()
        {
            // The flag starts true, so the slide is still allowed when no weekly ranks exist, and
            // only weekly points of one or less turn it off. For example, 1 point hides the slide,
            // while 5 points leaves the decision to the checks below.
            bool lastWeekSlide = true;
            if (ldbView.ldb.HasRanksFor(LeaderboardTypes.Types.GLOBAL_WEEKLY)) {
                long? userPoints = null;
                userPoints = ldbView.ldb.GetLatestRank(LeaderboardTypes.Types.GLOBAL_WEEKLY).GetCurrentVersionPoints ();

                if (userPoints == null || (userPoints != null && userPoints <= 1)) {
                    lastWeekSlide = false;
                }
            }

            // if there is no data about last week then ignore this slide
            if (ldbView.HasLastWeekData() && lastWeekSlide && ldbView.GetLastWeekTournamentsCount() > 0) {
                // The localized text fills the tournaments_count and rank placeholders from last
                // week's data.
                string txt = Language.Get("LDB_LAST_WEEK", new Dictionary<string, string>{
                    {"tournaments_count", ldbView.GetLastWeekTournamentsCount().ToString()},
                    {"rank", ldbView.GetLastWeekRank().ToString()}
                });

                this.lastWeekText.text = txt;
                slide1.SetActive(true);
            } else {
                LastWeekSlideFinishedInAnimation();
            }
        }

        public void AtNextButtonClick()
        {
            // Starts every child animation tagged SLIDE1_OUT.
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "SLIDE1_OUT");
        }

        public void LastWeekSlideFinishedInAnimation()
        {
        }

        private void StartAnimationForAvatarInTransition() {
            // Searches the whole parent canvas, so it can find transition elements from the
            // previous screen, and it moves only the first one that carries an AvatarView.
            NodeTransitionCommonElement[] elements = transform.GetComponentInParent<Canvas>().gameObject.transform.GetComponentsInChildren<NodeTransitionCommonElement>();
            for (int i = 0; i < elements.Length; ++i) {
                NodeTransitionCommonElement nodeT = elements[i];
                if (nodeT.gameObject.GetComponent<AvatarView>() != null) {
                    // The actions stay blocked during the flight, and the tween callback
                    // re-enables them.
                    this.canClose = false;

                    // A rank-up in-animation doubles the flight time from 0.5 to 1 second.
                    float time = 0.5f;
                    if (ldbView.HasInAnimationForRankUp()) {
                        time = 1;
                    }

                    Sequence seq = DOTween.Sequence();
                    seq.Append(nodeT.gameObject.transform.DOMove(DummyAvatar.transform.position, time, false));
                    // Exceptions here are logged instead of escaping the tween callback, and a
                    // failure before the last step leaves canClose false.
                    seq.AppendCallback(() => {
                        try {
                            ldbView.SetUserAvatarVisibility(true);

                            // release obj
                            nodeT.GetComponent<AvatarView>().ReleaseObject();

                            timerResetGO.SetActive(true);

                            // Invoke looks the method up by its name string, so any rename of
                            // ShowSwipeAnimation must be matched here.
                            this.Invoke("ShowSwipeAnimation", 0.5f);
                            this.canClose = true;
                        } catch (Exception e) {
                            Debug.LogError(e);
                        }
                    });
                    seq.Play();

                    return;
                }
            }
        }

        private void ShowSwipeAnimation() {
            // With a rank-up, the rows move under the swipe container's ParentForRows and the
            // swipe hint plays, and the drag animation then waits for AtTouchUserAfterSwipeHint.
            // Without a rank-up, the drag animation starts at once.
            if (ldbView.HasRankUpAnimation()) {
                swipeContainer.SetActive(true);
                ldbView.ChangeParentForRowsToSwipe(swipeContainer.transform.Find("ParentForRows"));

                AnimationHelper.StartAllAnimationsInChildren(gameObject, "SWIPE_IN");
            } else {
                ldbView.TriggerSlotDragAnimation();
            }
        }

        /// <summary>
        /// Hides the hint and starts the slot drag animation that the hint held back.
        /// </summary>
        public void AtTouchUserAfterSwipeHint()
        {
            swipeContainer.SetActive(false);
            ldbView.TriggerSlotDragAnimation();
        }
            
        #endregion

    }

}

namespace Jalbelio.Navigation
{
    /// <summary>
    /// Navigation node for the win modal: it is always valid, attaches the LeaderboardWin modal
    /// resource on Attach and does nothing on Deattach.
    /// </summary>
    public class LeaderboardWinNode : Node
    {

        public LeaderboardWinNode()
        {
        }

        public override bool IsValid(object args)
        {
            return true;
        }

        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("LeaderboardWin"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {
        }

        public override string GetFeatureSlug()
        {
            return "LeaderboardWinModal";
        }
    }
}
