/*
 * Runs the tournament leaderboard modal. On attach it fills slots with the ranks view, currency
 * balance and quests panel, wires the start button, and parks three slides below the screen.
 * Control then passes from Init through an optional rank-up animation to the quests slide when
 * quests changed, and from there, or directly, to the start-tournament slide. After that slide
 * arrives, closing is enabled and an optional auto-close timer runs. The canClose,
 * questModalOpened and infoBubbleIsOpened flags decide what a close click does. Listeners are
 * registered with this object as owner and are all removed on detach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Leaderboard;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.NavigationChannel;
using Jalbelio.QuestsV2;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.UI;
using QuestChannel = Jalbelio.QuestsV2.QuestChannel;

public class LeaderboardTournamentModal : LanmeLia, IModalEventListener
{
    /// <summary>
    /// Local y at which slides are parked; ShowSlide moves a slide to 0 and HideSlide moves it back
    /// here.
    /// </summary>
    const float offScreenPosition = -1500;

    public LeaderboardTimerView timer;
    public GameObject inputBlocker;

    public Button leaderboardButton;
    public GameObject DummyAvatar;
    public GameObject DummyTournamentScore;

    public GameObject slide1BackgroundClickHandler;
    public GameObject slide1Quests;
    public GameObject slide2StartTournament;
    public GameObject balanceHolder;

    protected ModalViewModel myModalView;
    protected Sequence autoCloseSequence;
    protected ILeaderboardTypes ldbTypesManager;

    protected LeaderboardTournamentLandmarksRanksViewModel ldbView;

    protected TournamentManager tournamentManager;

    /// <summary>
    /// False while a slide sequence is moving. It becomes true when the quests slide has arrived or
    /// when CloseWithDelay runs.
    /// </summary>
    protected bool canClose;
    protected bool infoBubbleIsOpened;
    protected bool autoHide;
    /// <summary>
    /// Seconds the modal stays after the start slide appears before closing itself, used only when
    /// autoHide is set.
    /// </summary>
    protected float timeOnScreen = 4;
    protected bool timerReachedZero;
    /// <summary>
    /// Read only inside Init and cleared at its end.
    /// </summary>
    protected bool forceDisableRankUpAnimation = false;
    /// <summary>
    /// Seconds to wait before the slot drag animation of a rank-up starts.
    /// </summary>
    protected float regularRankUpnDelay = 2.5f;
    /// <summary>
    /// True only when Init could place DummyAvatar on the user's avatar. AtModalEnter then flies
    /// the transition elements in instead of removing them.
    /// </summary>
    protected bool foundUserPositionForAnimation = false;
    /// <summary>
    /// Set only by ForceDisableRankUpAnimation. It picks the Leaderboard start origin and enables
    /// the opened/closed-by-user events.
    /// </summary>
    protected bool openedByUser = false;

    protected QuestManager questManager;
    protected QuestsV2ViewModel questViewModel;
    protected bool questModalOpened;

    #region Model callbacks

    public void AtModalAttach(AtModalAttach e)
    {
        myModalView = e.modalViewModel;

        // we subscribe to event only as an workaround
        // to provide QuestManager in SlotChannel.CustomModalSetup callback
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this,
            (ev) => { questManager = ev.instance; }
        );

        // The QuestManager listener is registered before Init because Init may call
        // ShowQuestsSlide, which reads questManager.
        Init();

        AttachStartTournamentButton();
        AttachCurrencyBalance();
        AttachQuestsModal();

        // Parking the slides at offScreenPosition makes ShowSlide's tween to zero slide them up
        // into view.
        MoveSlideOffScreen(slide1Quests);
        MoveSlideOffScreen(slide2StartTournament);
        MoveSlideOffScreen(balanceHolder);

        if (openedByUser)
        {
            EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardOpenedByUser());
        }
    }

    /// <summary>
    /// A close click is resolved in priority order. An open quests panel is closed first, then an
    /// open info bubble is dismissed, and only otherwise is the modal itself closed. While canClose
    /// is false, the click does nothing.
    /// </summary>
    public void AtModalClickClose(AtModalTouchClose e)
    {
        if (canClose && questViewModel != null && questModalOpened)
        {
            questModalOpened = false;
            questViewModel.OnCloseButtonClick();
        }
        else if (canClose && infoBubbleIsOpened)
        {
            EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
        }
        else if (canClose)
        {
            // Stops a pending auto-close so Finish does not run after the stack has been reset.
            if (autoCloseSequence != null && autoCloseSequence.IsPlaying())
            {
                autoCloseSequence.Kill();
            }

            if (openedByUser)
            {
                EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardClosedByUser());
            }

            ldbView.DetachListeners();
            // This path closes by resetting the navigation stack, while Finish closes through the
            // modal view model.
            EventBus.Instance.Publish<ResetStack>(new ResetStack());
        }
    }

    /// <summary>
    /// Called by the navigation node during modal setup; it marks both a skipped rank-up animation
    /// and a user-initiated open.
    /// </summary>
    public void ForceDisableRankUpAnimation()
    {
        openedByUser = true;
        forceDisableRankUpAnimation = true;
    }

    public void EnableAutoHide()
    {
        autoHide = true;
    }

    public void AtModalClickOverlay(AtModalClickOverlay e)
    {
    }

    public void AtModalDetach(AtModalDetach e)
    {
        // Removes every listener owned by this object, including the provider listeners added in
        // AtModalAttach, Init and GetLdbTypesManager.
        EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalEnter(AtModalEnter e)
    {
        // With a known avatar position, the transition elements fly to the dummy markers;
        // otherwise they are removed at once. The node is told the enter animation finished in
        // either case.
        if (foundUserPositionForAnimation)
        {
            StartAnimationForAvatarInTransition();
        }
        else
        {
            HideAvatarInTransition();
        }

        myModalView.node.AfterEnterAnimationFinished();
    }

    public void AtModalExit(AtModalExit e)
    {
    }

    public void AtModalHide(AtModalHide e)
    {
    }

    public void AtModalInAnimationFinished(AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e)
    {
        // If RemoveQuestsPrefab has already run, questViewModel is null and is not released a
        // second time here.
        ldbView.Release();

        if (questViewModel != null)
        {
            questViewModel.Release();
        }
    }

    /// <summary>
    /// Attaches the ranks view, positions the dummy markers on the user's avatar and score, and
    /// chooses the slide path. That path is a rank-up animation followed by the quests or start
    /// slide, the start slide alone for a forced open, or the quests slide falling back to the
    /// start slide.
    /// </summary>
    protected void Init()
    {
        // Attach ldb view
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("LeaderboardTournament", "leaderboard_ranks_win",
                                    "leaderboard_ranks_win", new SlotChannel.CustomModalSetup((go) =>
                                                                                              {
                                                                                                  ldbView =
                                                                                                      go.GetComponent
                                                                                                          <
                                                                                                              LeaderboardTournamentLandmarksRanksViewModel
                                                                                                          >();
                                                                                                  // The view is initialized before its ldb is queried
                                                                                                  // below.
                                                                                                  ldbView.Init();

                                                                                                  // The timer is shown here only when the current
                                                                                                  // leaderboard type already has ranks; otherwise a
                                                                                                  // later RankUpdate event shows it.
                                                                                                  if (
                                                                                                      ldbView.ldb.
                                                                                                          HasRanksFor(
                                                                                                              GetLdbTypesManager()
                                                                                                                  .GetCurrentLeaderboardType())
                                                                                                  )
                                                                                                  {
                                                                                                      ActivateTimer();
                                                                                                  }
                                                                                              }), gameObject)
        );

        // This runs before the ldbView null check below, so it checks ldbView itself.
        if (forceDisableRankUpAnimation && ldbView != null)
        {
            ldbView.ResetRankUpdatedDifferences();
        }

        // ldbView is set only if the attach callback ran during Publish. When it is null,
        // positioning and the rank-up animation are skipped and only the slide choice below runs.
        if (ldbView != null)
        {
            ldbView.AutoUpdate();
            if (DummyAvatar != null)
            {
                var avatar = ldbView.GetUserAvatarGO();
                if (avatar != null)
                {
                    // DummyAvatar becomes the flight target for the avatar transition element in
                    // StartAnimationForAvatarInTransition.
                    DummyAvatar.gameObject.transform.position = avatar.transform.position;
                    foundUserPositionForAnimation = true;
                }
            }

            if (DummyTournamentScore != null)
            {
                var tournamentScore = ldbView.GetUserScoreGO();
                if (tournamentScore != null)
                {
                    // DummyTournamentScore becomes the flight target for the non-avatar transition
                    // elements.
                    DummyTournamentScore.transform.position = tournamentScore.transform.position;
                }
            }

            // With a rank-up, the slides wait for regularRankUpnDelay (2.5 s) and then for the
            // slot drag animation to finish. The finish listener is added just before the drag is
            // triggered.
            if (ldbView.HasRankUpAnimation())
            {
                var sequence = DOTween.Sequence();
                sequence.AppendInterval(regularRankUpnDelay);
                sequence.AppendCallback(() =>
                                        {
                                            ldbView.AtSlotAnimationsFinished.AddListener(() =>
                                                                                         {
                                                                                             if (!ShowQuestsSlide())
                                                                                             {
                                                                                                 ShowStartTournamentSlide();
                                                                                             }
                                                                                         }
                                            );
                                            ldbView.TriggerSlotDragAnimation();
                                        }
                );
                sequence.Play();
            }
            else if (forceDisableRankUpAnimation)
            {
                ShowStartTournamentSlide();
            }
            else if(!ShowQuestsSlide())
            {
                ShowStartTournamentSlide();
            }
        }
        else if (forceDisableRankUpAnimation)
        {
            ShowStartTournamentSlide();
        }
        else if (!ShowQuestsSlide())
        {
            ShowStartTournamentSlide();
        }

        // Cleared after use; nothing outside Init reads it.
        forceDisableRankUpAnimation = false;

        // The provided manager is cast to TournamentManager, so any other BaseTournamentManager
        // type throws InvalidCastException here.
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, (ev) =>
                                                                                                       {
                                                                                                           tournamentManager =
                                                                                                               (TournamentManager
                                                                                                                   )ev
                                                                                                                   .
                                                                                                                   instance;
                                                                                                       }
        );
        EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);
        // Any rank update shows the timer, unless the countdown has already reached zero.
        EventBus.Instance.AddListener<LeaderboardChannel.RankUpdate>(this, (ev) => { ActivateTimer(); });
        EventBus.Instance.AddListener<LeaderboardChannel.LeaderboardCountdownReachZero>(this,
                                     (ev) => { timerReachedZero = true; }
        );
    }

    public void AtModalShow(AtModalShow e)
    {
    }

    /// <summary>
    /// Returns the cached manager. When none is cached, it registers a provider listener and
    /// returns whatever that listener has assigned by then, which may still be null.
    /// </summary>
    private ILeaderboardTypes GetLdbTypesManager()
    {
        if (ldbTypesManager == null)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this,
                                         (ev) => { ldbTypesManager = ev.instance; }
            );
        }

        return ldbTypesManager;
    }

    /// <summary>
    /// Ends every slide path by enabling close and showing the close button. With autoHide, Finish
    /// follows after timeOnScreen, 4 s by default.
    /// </summary>
    protected void CloseWithDelay()
    {
        canClose = true;
        myModalView.ShowCloseButton();

        if (autoHide)
        {
            autoCloseSequence = DOTween.Sequence();
            autoCloseSequence.AppendInterval(timeOnScreen);
            autoCloseSequence.AppendCallback(() =>
                                             {
                                                 Finish();
                                             }
            );
            autoCloseSequence.Play();
        }
    }

    /// <summary>
    /// Closes through the modal view model after detaching the ranks view's listeners, and kills
    /// the auto-close sequence if it is still playing.
    /// </summary>
    protected void Finish()
    {
        ldbView.DetachListeners();
        myModalView.Finish();

        if (openedByUser)
        {
            EventBus.Instance.Publish(new LeaderboardChannel.LeaderboardClosedByUser());
        }

        if (autoCloseSequence != null && autoCloseSequence.IsPlaying())
        {
            autoCloseSequence.Kill();
        }
    }

    /// <summary>
    /// Once the countdown has reached zero, the timer is never shown again by this method.
    /// </summary>
    private void ActivateTimer()
    {
        if (timerReachedZero)
        {
            return;
        }

        if (timer != null && timer.gameObject.activeSelf == false)
        {
            timer.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// While the bubble is open, the next close click publishes ShopBlockerPressed instead of
    /// closing the modal.
    /// </summary>
    private void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
    {
        infoBubbleIsOpened = e.bubbleOpened;

        if (inputBlocker != null)
        {
            inputBlocker.SetActive(e.bubbleOpened);
        }
    }

    public void OnBlockerClick()
    {
        EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
    }

    /// <summary>
    /// The start origin is Leaderboard for a user-initiated open. Otherwise it comes from the last
    /// game result: TournamentWin if any win, TournamentLost if none. The origin is published
    /// before the modal finishes.
    /// </summary>
    protected void AttachStartTournamentButton()
    {
        if (leaderboardButton != null)
        {
            leaderboardButton.onClick.AddListener(() =>
                                                  {
                                                      var origin = TournamentStartOrigin.Leaderboard;
                                                      if (!openedByUser)
                                                      {
                                                          // tournamentManager is assigned by the provider
                                                          // listener registered in Init.
                                                          var isWin = tournamentManager.GetGameResult().IsAnyWin();
                                                          if (isWin)
                                                          {
                                                              origin = TournamentStartOrigin.TournamentWin;
                                                          }
                                                          else
                                                          {
                                                              origin = TournamentStartOrigin.TournamentLost;
                                                          }
                                                      }

                                                      EventBus.Instance.Publish(
                                                          new TournamentChannel.TournamentOriginChanged(origin)
                                                      );
                                                      Finish();
                                                  }
            );
        }
    }

    protected void AttachCurrencyBalance()
    {
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
            "CurrencyBalance", "BalanceHolderPrefab", "slot_balance",
            new SlotChannel.CustomModalSetup((go) =>
                                             {
                                                 // The conversion text inside the balance prefab is
                                                 // hidden when that child exists.
                                                 var convText = go.transform.Find("ConversionText");
                                                 if (convText != null)
                                                 {
                                                     convText.gameObject.SetActive(false);
                                                 }

                                                 var balanceControler = go.GetComponent<BalanceHolder>();
                                                 if (balanceControler != null)
                                                 {
                                                     balanceControler.AddComponentsInHolders(
                                                         gameObject, null, true, this);
                                                 }
                                                 else
                                                 {
                                                     // A balance prefab without a BalanceHolder component
                                                     // fails the setup with an exception.
                                                     throw new UnityException(
                                                         "BalanceHolder prefab missing the BalanceHolder.cs!");
                                                 }
                                             }), gameObject
        ));
    }

    /// <summary>
    /// Flies each shared transition element under the canvas to its marker. Avatar elements go to
    /// DummyAvatar and other elements go to DummyTournamentScore. Each flight lasts 0.5 s, or 1 s
    /// when the ranks view has an in-animation for a rank-up.
    /// </summary>
    protected void StartAnimationForAvatarInTransition()
    {
        var elements =
            transform.GetComponentInParent<Canvas>().gameObject.transform
            .GetComponentsInChildren<NodeTransitionCommonElement>();

        for (var i = 0; i < elements.Length; i++)
        {
            var nodeT = elements[i];
            var moveDuration = 0.5f;
            if (ldbView.HasInAnimationForRankUp())
            {
                moveDuration = 1;
            }

            if (nodeT.gameObject.GetComponent<AvatarView>() != null)
            {
                // The real avatar row is hidden during the flight, then shown again as the
                // transition avatar is released. Errors there are logged rather than thrown out of
                // the tween.
                ldbView.SetUserAvatarVisibility(false);
                var sequence = DOTween.Sequence();
                sequence.Append(
                    nodeT.gameObject.transform.DOMove(
                        DummyAvatar.transform.position, moveDuration)
                );
                sequence.AppendCallback(() =>
                                        {
                                            try
                                            {
                                                ldbView.SetUserAvatarVisibility(true);
                                                nodeT.GetComponent<AvatarView>()
                                                    .ReleaseObject();
                                            }
                                            catch (Exception e)
                                            {
                                                Debug.LogError(e);
                                            }
                                        }
                );
                sequence.Play();
            }
            else
            {
                // Non-avatar elements are destroyed when their flight completes.
                nodeT.gameObject.transform.DOMove(
                    DummyTournamentScore.transform.position, moveDuration).OnComplete(
                    new TweenCallback(() =>
                                      {
                                          UnityEngine.Object.Destroy(nodeT.gameObject);
                                      })
                );
            }
        }
    }

    /// <summary>
    /// Used when no avatar position was found: avatar elements are released and all other elements
    /// destroyed, without any animation.
    /// </summary>
    protected void HideAvatarInTransition()
    {
        var elements =
            transform.GetComponentInParent<Canvas>().gameObject.transform
            .GetComponentsInChildren<NodeTransitionCommonElement>();

        foreach (var element in elements)
        {
            if (element.gameObject.GetComponent<AvatarView>() != null)
            {
                element.GetComponent<AvatarView>().ReleaseObject();
            }
            else
            {
                UnityEngine.Object.Destroy(element.gameObject);
            }
        }
    }

    public void OnBalanceHolderBlockerClick()
    {
        EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
    }

    #endregion

    #region Slides

    /// <summary>
    /// The setup hooks the panel's close event to QuestSlideClosed, so closing the quests panel
    /// leads on to the start slide.
    /// </summary>
    private void AttachQuestsModal()
    {
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
             "QuestsV2", "MainPrefab", "slot_quests_v2_prefab", new SlotChannel.CustomModalSetup((go) =>
                                                              {
                                                                  questViewModel =
                                                                      go.GetComponentInChildren<
                                                                          QuestsV2ViewModel>();
                                                                  questViewModel.Init(true);

                                                                  // Slot is required, to make quest modal NodeSignal.DidExitModal
                                                                  // but we also need to create OnCloseButtonClick event
                                                                  questViewModel.onCloseButtonClicked += () => QuestSlideClosed();
                                                              }), gameObject
             )
        );
    }

    /// <summary>
    /// Returns whether the quests slide was started; every caller shows the start slide when this
    /// is false.
    /// </summary>
    private bool ShowQuestsSlide()
    {
        var hasQuests = questManager.DidQuestsChanged();
        if (hasQuests)
        {
            slide1BackgroundClickHandler.SetActive(true);

            EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));
            
            // Close clicks are ignored until the quests slide has arrived and its callback sets
            // canClose again.
            canClose = false;

            ShowSlide(balanceHolder, null);
            ShowSlide(slide1Quests, () =>
                                    {
                                        questModalOpened = true;
                                        canClose = true;
                                        questViewModel.InAnimationFinished();
                                    }
            );
        }

        return hasQuests;
    }

    /// <summary>
    /// Hides the balance and quests slides; a quests slide that was never shown just tweens in
    /// place at the parked position. About 0.6 s later (0.1 s delay plus 0.5 s move), it removes
    /// the quests prefab and brings in the balance and start slides, and CloseWithDelay runs when
    /// the start slide arrives.
    /// </summary>
    private void ShowStartTournamentSlide()
    {
        canClose = false;
        HideSlide(balanceHolder, null);
        HideSlide(slide1Quests, () =>
                                {
                                    RemoveQuestsPrefab();
                                    ShowSlide(balanceHolder, null);
                                    ShowSlide(slide2StartTournament, () =>
                                                                    {
                                                                        CloseWithDelay();
                                                                    }
                                    );
                                }
        );
    }

    /// <summary>Called only once, when the modal is attached</summary>
    private void MoveSlideOffScreen(GameObject go)
    {
        // Sets the position directly with no tween, so the slide is parked before anything is
        // drawn.
        var pos = go.transform.localPosition;
        pos.y = offScreenPosition;

        go.transform.localPosition = pos;
    }

    private void ShowSlide(GameObject go, Action callback)
    {
        // The callback runs about 0.6 s after the call: 0.1 s of delay plus a 0.5 s move.
        go.GetComponent<RectTransform>().DoLocalMoveAnchoredPosition(Vector3.zero, 0.5f)
            .SetDelay(0.1f)
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            ).Play();
    }

    private void HideSlide(GameObject go, Action callback)
    {
        go.GetComponent<RectTransform>().DoLocalMoveAnchoredPosition(new Vector3(0, offScreenPosition), 0.5f)
            .SetDelay(0.1f)
            .OnComplete(
                () =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }
            ).Play();
    }
    #endregion

    #region Quest Slide

    /// <summary>
    /// Gives the background the same effect as the first branch of a close click.
    /// </summary>
    public void QuestSlideBackgroundClicked()
    {
        if (canClose && questViewModel != null && questModalOpened)
        {
            questModalOpened = false;
            questViewModel.OnCloseButtonClick();
        }
    }

    private void QuestSlideClosed()
    {
        EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));

        // The background handler is turned off before the start slide sequence begins.
        slide1BackgroundClickHandler.SetActive(false);
        ShowStartTournamentSlide();
    }

    private void RemoveQuestsPrefab()
    {
        // Release and Destroy run in separate steps 0.05 s apart, so the object is destroyed about
        // 0.1 s after the call. Nulling questViewModel afterwards keeps
        // AtModalOutAnimationFinished from releasing it again.
        var seq = DOTween.Sequence();
        seq.AppendInterval(0.05f);
        seq.AppendCallback(() =>
                           {
                               questModalOpened = false;
                               if (questViewModel != null)
                               {
                                   questViewModel.Release();
                               }
                           }
        );
        seq.AppendInterval(0.05f);
        seq.AppendCallback(() =>
                           {
                               if (questViewModel != null)
                               {
                                   UnityEngine.Object.Destroy(questViewModel.gameObject);
                                   questViewModel = null;
                               }
                           }
        );
        seq.Play();
    }

    private IEnumerator RemoveQuestsPrefabCoroutine()
    {
        questModalOpened = false;
        if (questViewModel != null)
        {
            questViewModel.Release();
            yield return null;
            UnityEngine.Object.Destroy(questViewModel.gameObject);
            questViewModel = null;
        }
    }

    #endregion
}
