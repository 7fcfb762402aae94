/*
 * Adds a quests panel to the piggy-bank tournament tree and holds back opponent winner animations
 * while a quest progress update is still running. Initialisation listens for the quest manager
 * provider and subscribes to the progress-finished event only if an update is in flight. It may
 * also attach the quests prefab. WaitMatchAndAnimateWinner either waits itself or stores the match
 * in fields so AtFinishedUpdateProgressForQuests can replay it. Finish clears the flags, removes
 * every listener of this object and releases the quests view model.
 */
using System;
using System.Collections;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using UnityEngine;
using DG.Tweening;

namespace AlraVex
{
    /// <summary>
    /// PiggyBank tree modal with INSTANCE QuestsV2 modal animation
    /// </summary>
    public class TreeViewModelPiggyBankAndQuests : TreeViewModelPiggyBank
    {
        public GameObject questsHolder;
        /// <summary>
        /// Bounds in seconds for the random wait before an ordinary opponent win is animated.
        /// </summary>
        private float minProgressDelay = 1.0f;
        private float maxProgressDelay = 10.0f;
        private float delayBeforeLastRound = 1f;
        private float delayForUpdateRequestRunning = 3f;
        private QuestsV2ViewModel questViewModel;
        private QuestManager questManager;

        /// <summary>
        /// Copied from the quest manager when its provider answers, and cleared by the
        /// progress-finished event or by Finish.
        /// </summary>
        private bool isUpdateQuestRequestRunning;
        /// <summary>
        /// While this is set, the deferred winner animation is left to
        /// AtFinishedUpdateProgressForQuests.
        /// </summary>
        private bool delayForUpdateRunning;

        /// <summary>
        /// Arguments of the deferred match, kept so the progress-finished handler can replay the
        /// winner animation; a single set of fields holds them, so a later deferred match
        /// overwrites an earlier one.
        /// </summary>
        private AvatarView avatarToAnimate;
        private AvatarView avatarEnd;
        private BoardChannel.AtFinish callback;
        private int round;

        protected override IEnumerator MyCustomInit()
        {
            EventBus.Instance.AddListener<TournamentTreeChannel.LocalPlayerAvatarAnimationFinished>(this, AtLocalPlayerAvatarAnimationFinished);

            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this,
                delegate(StickyChannel.ProviderRequestAsync<QuestManager> ev)
                {
                    questManager = ev.instance;
                    // The progress-finished listener is only added when an update is already
                    // running as the manager arrives.
                    isUpdateQuestRequestRunning = questManager.IsUpdateRequestRunning();

                    if (isUpdateQuestRequestRunning)
                    {
                        EventBus.Instance.AddListener<QuestChannel.FinishedUpdateProgressForQuests>(this, AtFinishedUpdateProgressForQuests);
                    }
                });

            // In dummy mode the tournament counts as finished once the current round is one past
            // the last, e.g. round 5 with maxRounds 4; otherwise the tournament model decides.
            var finishedTournamentAndWaitingForRewardsCondition = useDummyData
                ? GetCurrentRound() == maxRounds + 1
                : tournament.IsFinishedWithFinalePlayed();
            
            // questManager is only set here if the provider handler already ran during the
            // AddListener call above. The quests prefab is attached only when quests changed and
            // the tournament is not waiting for rewards.
            if (questManager != null && questManager.DidQuestsChanged() && !finishedTournamentAndWaitingForRewardsCondition)
            {
                EventBus.Instance.Publish(
                    new SlotChannel.AttachPrefab("QuestsV2", "MainPrefab", "slot_quests_v2_prefab",
                        (go) =>
                        {
                            GameObjectHelper.ResetLocalPositionScaleRotation(go, true);
                            questViewModel = go.GetComponentInChildren<QuestsV2ViewModel>();
                            questViewModel.Init(false, false);
                        }, gameObject, false));
            }

            // You need to do this, just in case you start the tree with some custom components
            return base.MyCustomInit();
        }

        private void AtFinishedUpdateProgressForQuests(QuestChannel.FinishedUpdateProgressForQuests ev)
        {
            // Only the first finish event after an update started can replay the stored match;
            // later ones find the flag cleared.
            if (isUpdateQuestRequestRunning)
            {
                isUpdateQuestRequestRunning = false;

                if (delayForUpdateRunning)
                {
                    delayForUpdateRunning = false;
                    GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, animationTimings["winner_duration"], callback, round);
                }
            }
        }

        private void AtLocalPlayerAvatarAnimationFinished(TournamentTreeChannel.LocalPlayerAvatarAnimationFinished e)
        {
        }

        protected override void GenerateAvatarCloneAndAnimate(AvatarView avatarToAnimate, AvatarView avatarEnd, float duration, BoardChannel.AtFinish callback, int round)
        {
            base.GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, duration, callback, round);
        }

        protected override IEnumerator StartTheDo()
        {
            AnimationHelper.StartAllAnimationsInChildren(questsHolder, "QUESTS_IN_ANIMATION");
            EventBus.Instance.Publish(new QuestChannel.QuestModalOpened(this));

            // You need to call this, so that start animation is called
            return base.StartTheDo();
        }

        protected override IEnumerator WaitMatchAndAnimateWinner(AvatarView avatarToAnimate, AvatarView avatarEnd,
            BoardChannel.AtFinish callback,
            bool isLocalPlayerMatch, int round = 0)
        {
            // Waits one frame before deciding; a win by the local player skips every delay and is
            // animated at once.
            yield return null;
            bool deferred = false;
            // For an opponent win the wait depends on the case: it is deferred while a quest
            // update runs in a local-player match, lasts delayBeforeLastRound (1 s) when round
            // equals maxRounds, and is a random 1 to 10 s otherwise.
            if (!avatarToAnimate.GetModel().isLocalPlayer)
            {
                // if the local player is in the match and update quests request is not finished
                // delay the execution until the finish event is received
                if (isLocalPlayerMatch && isUpdateQuestRequestRunning)
                {
                    // In the deferred branch the stored arguments are animated later by
                    // AtFinishedUpdateProgressForQuests, not at the end of this coroutine.
                    delayForUpdateRunning = true;
                    deferred = true;

                    this.avatarToAnimate = avatarToAnimate;
                    this.avatarEnd = avatarEnd;
                    this.callback = callback;
                    this.round = round;

                    yield return StartCoroutine(Delay(delayForUpdateRequestRunning));
                }
                else if (round == maxRounds)
                {
                    //final match longer wait
                    yield return StartCoroutine(Delay(delayBeforeLastRound));
                }
                else
                {
                    //normal delay
                    yield return StartCoroutine(Delay(Mathf.Max(0f, UnityEngine.Random.Range(minProgressDelay, maxProgressDelay))));
                }

                if (isLocalPlayerMatch)
                {
                    BreadcrumbsTimeTracker.Instance.Track(GetTreeRoundAction(), "Opponent decided");
                }
            }

            if (!deferred)
            {
                GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, animationTimings["winner_duration"], callback, round);
            }

            yield return null;
        }

        protected override void AnimateWinnersBetweenRounds(int newRound)
        {
            base.AnimateWinnersBetweenRounds(newRound);
        }

        protected override IEnumerator WaitAndClose()
        {
            // The quests out animation and QuestModalClosed run half a second later in a DOTween
            // sequence, while the base close starts right away without waiting for them.
            float delayBeforeQuestsOutAnimation = 0.5f; //wait for the last coins to finish

            var seq = DG.Tweening.DOTween.Sequence();
            seq.AppendInterval(delayBeforeQuestsOutAnimation);
            seq.AppendCallback(() =>
            {
                //animate out the quests
                if (questsHolder != null)
                {
                    AnimationHelper.StartAllAnimationsInChildren(questsHolder, "QUESTS_OUT_ANIMATION");
                }

                EventBus.Instance.Publish(new QuestChannel.QuestModalClosed(this));
            });
            seq.Play();

            return base.WaitAndClose();
        }

        /// <summary>
        /// Forwards the end of the quests in animation to the view model, which exists only if the
        /// quests prefab was attached.
        /// </summary>
        public void AtFinishedQuestsInAnimation()
        {
            if (questViewModel != null)
            {
                questViewModel.InAnimationFinished();
            }
        }

        public void AtFinishedQuestsOutAnimation()
        {
            Finish();
        }

        void OnDestroy()
        {
            Finish();
        }

        /// <summary>
        /// Can run twice, from the out animation and from OnDestroy; the null check and reset of
        /// questViewModel keep Release to one call.
        /// </summary>
        private void Finish()
        {
            isUpdateQuestRequestRunning = false;
            delayForUpdateRunning = false;

            EventBus.Instance.RemoveAllListeners(this);

            if (questViewModel != null)
            {
                questViewModel.Release();
                questViewModel = null;
            }
        }
    }
}
