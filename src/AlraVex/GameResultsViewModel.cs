/*
 * Drives the end-of-game results modal. Init takes the tournament manager from the event bus,
 * reads the last match's local and remote players and the game result, then sets the background,
 * ribbon, mascot, separators, avatars and names for a win, loss or draw. DoScoreBreakdownAnimation
 * later runs a coroutine that counts each side's total up in three phases: cards sent, cards sent
 * first, and kings bonus. Within a phase both players and the matching detail counters run side by
 * side, and the coroutine waits for all of them before the next phase. After a reading pause it
 * plays the "OutAnim" tweens, and OnAllAnimationsCompleted publishes the finished event.
 */
using DG.Tweening;
using AlraVex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.TelvoZo;

namespace AlraVex
{
    public class GameResultsViewModel : Jalbelio.Base.LanmeLia, IGameResultsVM
    {
        /// <summary>
        /// When true and running in the editor, Debug.Break pauses play after Init, after the first
        /// and last breakdown phases, and on completion, so each step can be inspected.
        /// </summary>
        public bool pauseDebugs;

        #region UI references
        public Sprite[] winMascots = null;
        public Sprite[] loseMascots = null;
        public Sprite[] drawMascots = null;

        public Sprite winBackground = null;
        public Sprite loseBackground = null;
        public Sprite drawBackground = null;

        public Sprite winRays = null;
        public Sprite normalRays = null;

        public Sprite winSeparator = null;
        public Sprite loseSeparator = null;
        public Sprite drawSeparator = null;

        public GameObject backgroundPlaceholder = null;
        public GameObject raysPlaceholder = null;
        public GameObject mascotPlaceholder = null;
        public GameObject ribbonPlaceholder = null;        

        public GameObject userAvatarPlaceholder = null;
        public GameObject userNamePlaceholder = null;
        public Text userTotalScorePlaceholder = null;
        public Text userCardsSentPlaceholder = null;
        public Text userSentFirstPlaceholder = null;
        public Text userKingsBonusPlaceholder = null;

        public GameObject opponentAvatarPlaceholder = null;
        public GameObject opponentNamePlaceholder = null;
        public Text opponentTotalScorePlaceholder = null;
        public Text opponentCardsSentPlaceholder = null;
        public Text opponentSentFirstPlaceholder = null;
        public Text opponentKingsBonusPlaceholder = null;

        public Text ribbonText = null;
        public Image[] scoreBreakdownSeparators;

        #endregion

        #region ANIMATION PARAMETERS

        /// <summary>
        /// Delay per counter step when there is no positive range to spread animationTime over; for
        /// example, a 0-to-0 counter shows 0 once and then waits 0.03 seconds.
        /// </summary>
        protected const float DEFAUlT_TIME_BETWEEN_ANIMATION_UPDATE = 0.03f;
        /// <summary>
        /// Durations in seconds that GetScoreAnimationDuration picks for small, medium and large
        /// point gains, so indexes 0 to 2 must exist or GetAnimationTiming throws. The _FAST array
        /// replaces this one while the single-player helper module is enabled.
        /// </summary>
        public float[] ANIMATION_TOTAL_TIMINGS = { 0.7f, 1.1f, 1.4f };
        public float[] ANIMATION_TOTAL_TIMINGS_FAST = { 0.35f, 0.55f, 0.7f };


        /// <summary>
        /// Seconds the finished breakdown stays on screen before the out animation starts; it is
        /// read through the virtual GetTimeToWaitToRead.
        /// </summary>
        public float timeToWaitToRead = 2f;

        /// <summary>
        /// Uses the fast array when a SinglePlayerHelperMHModule is present and enabled, otherwise
        /// the normal array. An index outside the chosen array falls through to the exception, so
        /// an inspector array shorter than three entries stops the breakdown animation.
        /// </summary>
        private float GetAnimationTiming(int index)
        {
            var smpModule = GetMHModule<SinglePlayerHelperMHModule>();
            if (smpModule == null || !smpModule.enabled.AsBool)
            {
                if (index >= 0 && index < ANIMATION_TOTAL_TIMINGS.Length)
                {
                    return ANIMATION_TOTAL_TIMINGS[index];
                }
            }
            else
            {
                if (index >= 0 && index < ANIMATION_TOTAL_TIMINGS_FAST.Length)
                {
                    return ANIMATION_TOTAL_TIMINGS_FAST[index];
                }
            }

            throw new UnityException(string.Format("Invalid index {0} when getting GameResults animation timing! Did you forget to assign it in the inspector?", index));
        }

        /// <summary>
        /// Upper bounds of the point-gain bands in GetScoreAnimationDuration: 1 to 10, 11 to 30,
        /// and above 30.
        /// </summary>
        private enum POINTS_SCORED_STEPS { NO_POINTS = 0, TEN_POINTS = 10, THIRTY_POINTS = 30};
        #endregion

        #region GameResultsData
        /// <summary>
        /// Filled by Init and shared by every view setter and the breakdown coroutine; all of them
        /// are null until Init runs.
        /// </summary>
        protected BaseTournamentManager tournamentManager;
        protected Player user;
        protected Player opponent;
        protected IEndGameResult gameResult;
        #endregion

        /// <summary>
        /// Must run before DoScoreBreakdownAnimation, because it fills user, opponent and
        /// gameResult, which the breakdown reads.
        /// </summary>
        public virtual void Init()
        {
            // The listener is registered with this as owner, so OnDestroy can remove it. The null
            // check right after only passes if the handler has already set tournamentManager by
            // the time AddListener returns.
            EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this,
                ev =>
                {
                    tournamentManager = ev.instance;
                });

            if (tournamentManager == null)
            {
                throw new UnityException("GameResultsViewModel init missing Tournament manager");
            }

            //populate data
            PlayerMatch lastMatch = ((TournamentManager)tournamentManager).GetLastPlayedMatch();
            user = lastMatch.GetLocalPlayer();
            opponent = lastMatch.GetNonLocalPlayer();
            gameResult = tournamentManager.GetGameResult();

            // All three steps read gameResult and the players set just above. The animation-in
            // event is published once the view is filled.
            SetCommonGFX();
            SetRibbonText();
            InitView();

            EventBus.Instance.Publish(new TournamentChannel.GameResultsModalAnimationInStarted());

            if (Application.isEditor && pauseDebugs)
            {
                Debug.Break();
            }
        }

        #region data getters
        protected virtual ResultType GetGameResult()
        {
            return gameResult.GetResult();
        }

        /// <summary>
        /// Maps the result to a background sprite and a ribbon style: Won and Won4K share the win
        /// look, and Lost and Lost4K share the loss look. Any other result keeps a null background
        /// and the TournamentRed ribbon.
        /// </summary>
        protected virtual void SetCommonGFX()
        {
            Sprite bg = null;
            RibbonViewModel.Backgrounds ribbonBg = RibbonViewModel.Backgrounds.TournamentRed;

            switch (GetGameResult())
            {
                case ResultType.Won:
                case ResultType.Won4K:
                    bg = winBackground;
                    ribbonBg = RibbonViewModel.Backgrounds.GameResultWin;
                    break;
                case ResultType.Lost:
                case ResultType.Lost4K:
                    bg = loseBackground;
                    ribbonBg = RibbonViewModel.Backgrounds.GameResultLose;
                    break;
                case ResultType.Draw:
                    bg = drawBackground;
                    ribbonBg = RibbonViewModel.Backgrounds.GameResultDraw;
                    break;
            }

            //setup ribbon
            GameObject RibbonPrefab = GameObject.Instantiate(ResourceLoader.LoadPrefab("TopRibbon", "Ribbon")) as GameObject;
            // A new ribbon is instantiated under ribbonPlaceholder on each call, and its local
            // transform is then reset so it sits at the placeholder's origin.
            RibbonPrefab.transform.SetParent(ribbonPlaceholder.transform);
            RibbonPrefab.ResetLocalPositionScaleRotation();
            RibbonPrefab.GetComponent<RibbonViewModel>().Init(null, ribbonBg);

            backgroundPlaceholder.GetComponent<Image>().sprite = bg;
        }

        /// <summary>
        /// Builds the ribbon message from localized keys. The time-up and draw variants get the
        /// opponent's trimmed first name as opponent_name, while the 4K variants take no
        /// parameters. Any other result leaves the text empty.
        /// </summary>
        protected virtual void SetRibbonText()
        {
            Dictionary<string, string> ribbonParam = new Dictionary<string, string>()
            {
                { "opponent_name", TrimName(opponent.GetFirstName()) }
            };

            string tempResultText = string.Empty;

            switch (GetGameResult())
            {
                case ResultType.Won:
                    tempResultText = Language.Get("GAME_END_TIME_UP_WIN", ribbonParam);
                    break;
                case ResultType.Won4K:
                    tempResultText = Language.Get("GAME_END_4K_WIN");
                    break;
                case ResultType.Lost:
                    tempResultText = Language.Get("GAME_END_TIME_UP_LOSE", ribbonParam);
                    break;
                case ResultType.Lost4K:
                    tempResultText = Language.Get("GAME_END_4K_LOSE");
                    break;
                case ResultType.Draw:
                    tempResultText = Language.Get("GAME_END_TIME_UP_DRAW", ribbonParam);
                    break;
            }

            // When the game ran its full time, the GAME_END_TIME_UP string and a space are put in
            // front. For example, a time-up win reads as the GAME_END_TIME_UP text, a space, then
            // the GAME_END_TIME_UP_WIN text.
            if(gameResult is EndGameResult && ((EndGameResult)gameResult).GetWasFullTimeElapsed()){
                tempResultText = Language.Get("GAME_END_TIME_UP") + " " + tempResultText;
            }

            ribbonText.text = tempResultText;
        }

        /// <summary>
        /// Entry point for the score counters; call it after Init, since the coroutine needs user,
        /// opponent and gameResult.
        /// </summary>
        public virtual void DoScoreBreakdownAnimation()
        {
            StartCoroutine(StartScoreBreakdownAnimation());
        }
        #endregion

        #region view setter
        /// <summary>
        /// Skipped when no tournament manager is set, which leaves mascot, separators, avatars and
        /// names untouched.
        /// </summary>
        protected virtual void InitView()
        {
            if (tournamentManager != null)
            {
                SetMascotGFX();
                SetSeperatorGFX();
                SetAvatarForPlayer(user, userAvatarPlaceholder);
                SetAvatarForPlayer(opponent, opponentAvatarPlaceholder);
                SetNameForPlayer(user, userNamePlaceholder);
                SetNameForPlayer(opponent, opponentNamePlaceholder);
            }
        }

        /// <summary>
        /// Picks the rays and a random mascot for the result. Random.Range with int bounds excludes
        /// the upper bound, so the index always falls inside the array; for example, three win
        /// mascots yield 0, 1 or 2.
        /// </summary>
        protected void SetMascotGFX()
        {
            Sprite rays = null;
            Sprite mascot = null;

            switch (GetGameResult())
            {
                case ResultType.Won:
                case ResultType.Won4K:
                    rays = winRays;
                    if (winMascots != null && winMascots.Length > 0)
                    {
                        mascot = winMascots[Random.Range(0, winMascots.Length)];
                    }
                    break;
                case ResultType.Lost:
                case ResultType.Lost4K:
                    rays = normalRays;
                    if (loseMascots != null && loseMascots.Length > 0)
                    {
                        mascot = loseMascots[Random.Range(0, loseMascots.Length)];
                    }
                    break;
                case ResultType.Draw:
                    rays = normalRays;
                    if (drawMascots != null && drawMascots.Length > 0)
                    {
                        mascot = drawMascots[Random.Range(0, drawMascots.Length)];
                    }
                    break;
            }

            // With no mascot, from an empty array or an unmatched result, the mascot image is
            // disabled instead of keeping whatever sprite it had.
            if(mascot != null)
            {
                mascotPlaceholder.GetComponent<Image>().sprite = mascot;
                mascotPlaceholder.GetComponent<Image>().SetNativeSize();
            }
            else
            {
                mascotPlaceholder.GetComponent<Image>().enabled = false;
            }

            // When no rays sprite was chosen, the rays image is left as the scene set it.
            // SetNativeSize resizes the image to the sprite's pixel size.
            if (rays != null)
            {
                raysPlaceholder.GetComponent<Image>().sprite = rays;
                raysPlaceholder.GetComponent<Image>().enabled = true;
                raysPlaceholder.GetComponent<Image>().SetNativeSize();
            }
        }

        /// <summary>
        /// Applies the result's separator sprite to every breakdown separator. If that result's
        /// separator sprite is null, the existing sprites stay in place.
        /// </summary>
        protected void SetSeperatorGFX()
        {
            //some tempates might not need this component
            if(scoreBreakdownSeparators == null) {
                return;
            }

            switch (GetGameResult())
            {
                case ResultType.Won:
                case ResultType.Won4K:
                    foreach (Image separator in scoreBreakdownSeparators)
                    {
                        if(winSeparator != null) {
                            separator.sprite = winSeparator;
                        }
                    }
                    break;
                case ResultType.Lost:
                case ResultType.Lost4K:
                    foreach (Image separator in scoreBreakdownSeparators)
                    {
                        if (loseSeparator != null)
                        {
                            separator.sprite = loseSeparator;
                        }
                    }
                    break;
                case ResultType.Draw:
                    foreach (Image separator in scoreBreakdownSeparators)
                    {
                        if (drawSeparator != null)
                        {
                            separator.sprite = drawSeparator;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each call takes a new avatar from the pool and binds it to the player with highlight on.
        /// It is then parented under the placeholder with a reset local transform before being
        /// activated.
        /// </summary>
        protected void SetAvatarForPlayer(Player player, GameObject parentObject)
        {
            GameObject avDisplay = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Avatar", "Avatar"));
            avDisplay.GetComponent<AvatarView>().AttachModel(player);
            avDisplay.GetComponent<AvatarView>().SetHightlight(true);
            avDisplay.transform.SetParent(parentObject.transform);
            avDisplay.ResetLocalPositionScaleRotation();
            avDisplay.SetActive(true);
        }

        protected void SetNameForPlayer(Player player, GameObject parentObject)
        {
            var playerName = player.GetFirstName();
            parentObject.GetComponent<Text>().text = TrimName(playerName);
        }

        /// <summary>
        /// Keeps the text before the first space or, if there is no space past index 0, before the
        /// first dash; a space wins over a dash wherever each sits. Examples: "Ab Cd" gives "Ab",
        /// "Ab-Cd" gives "Ab", and "Ab-Cd Ef" gives "Ab-Cd". A separator at index 0 is ignored, so
        /// "-Ab" stays whole. A null name throws.
        /// </summary>
        protected static string TrimName(string name)
        {
            int indexSpaceEnd = name.IndexOf(" ");
            int indexDashEnd  = name.IndexOf("-");
            int restIndex = indexSpaceEnd > 0 ? indexSpaceEnd : indexDashEnd > 0 ? indexDashEnd : 0;

            if (restIndex > 0)
            {
                name = name.Substring(0, restIndex);
            }

            return name;
        }

        /// <summary>
        /// Wraps DoScoreAnimation so ParallelCoroutines can wait on it as one subtask. The three
        /// detail setters below do the same with a counter that starts at 0.
        /// </summary>
        protected IEnumerator SetTotalScoreForPlayer(Player player, Text parentObject, int startValue, int valueToReach, float animationTime)
        {
            yield return StartCoroutine(DoScoreAnimation(parentObject, startValue, valueToReach, animationTime));            
        }

        protected IEnumerator SetCardsSentForPlayer(Player player, Text parentObject, float animationTime)
        {            
            yield return StartCoroutine(DoScoreAnimation(parentObject, 0, GetNumberOfCardsSendWithPoints(player), animationTime));            
        }

        protected IEnumerator SetSentFirstForPlayer(Player player, Text parentObject, float animationTime)
        {
            yield return StartCoroutine(DoScoreAnimation(parentObject, 0, GetNumberOfCardsSendFirst(player), animationTime));            
        }

        protected IEnumerator SetKingsBonusForPlayer(Player player, Text parentObject, float animationTime)
        {            
            yield return StartCoroutine(DoScoreAnimation(parentObject, 0, GetKingsBonus(player), animationTime));            
        }

        /// <summary>
        /// Exceptions from publishing the scoring-started event are only logged, so a failing
        /// listener does not stop the breakdown.
        /// </summary>
        protected virtual void TriggerStartScoringEvents()
        {
            try
            {
                EventBus.Instance.Publish(new TournamentChannel.GameResultsModalScoreAnimationStarted(GetGameResult()));
            }
            catch(System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs three phases: card points, first-send points, then kings bonus. In each phase, both
        /// totals count up from their running totals while the matching detail counters count from
        /// 0. All four use the longer of the two players' durations, and WaitForAll blocks until
        /// they end. Example: the user gains 8 and the opponent 25 in phase one, giving 0.7 and 1.1
        /// seconds, so all four use 1.1. Without both players the counters are skipped, but the
        /// reading pause and the out animation still run.
        /// </summary>
        protected IEnumerator StartScoreBreakdownAnimation()
        {
            if (user != null && opponent != null)
            {
                TriggerStartScoringEvents();

                ParallelCoroutines parCoroutines = new ParallelCoroutines(this);
                int totalUserScore = 0;
                int totalOpponentScore = 0;            

                int pointsForSendingCardsUser = GetPointsForCardsSend(user);
                int pointsForFirstSendCardsUser  = GetPointsForCardsSendFirst(user);
                int pointsForSendingCardsOpponent = GetPointsForCardsSend(opponent);
                int pointsForFirstSendCardsOpponent = GetPointsForCardsSendFirst(opponent);

                //total
                float animationTime = GetAnimationTiming(1);
                animationTime = Mathf.Max(GetScoreAnimationDuration(totalUserScore, totalUserScore + pointsForSendingCardsUser), GetScoreAnimationDuration(totalOpponentScore, totalOpponentScore + pointsForSendingCardsOpponent));
                parCoroutines.StartSubtask(SetTotalScoreForPlayer(user, userTotalScorePlaceholder, totalUserScore, totalUserScore + pointsForSendingCardsUser, animationTime));
                parCoroutines.StartSubtask(SetTotalScoreForPlayer(opponent, opponentTotalScorePlaceholder, totalOpponentScore, totalOpponentScore + pointsForSendingCardsOpponent, animationTime));
                

                //cards
                parCoroutines.StartSubtask(SetCardsSentForPlayer(user, userCardsSentPlaceholder, animationTime));                
                parCoroutines.StartSubtask(SetCardsSentForPlayer(opponent, opponentCardsSentPlaceholder, animationTime));                

                yield return parCoroutines.WaitForAll();

                if (Application.isEditor && pauseDebugs)
                {
                    Debug.Break();
                }

                // The running totals advance after each phase, so the next phase starts where the
                // last one ended. For example, 8 card points and then 3 first-send points count
                // the user from 8 to 11.
                totalUserScore += pointsForSendingCardsUser;
                totalOpponentScore += pointsForSendingCardsOpponent;

                animationTime = Mathf.Max(GetScoreAnimationDuration(totalUserScore, totalUserScore + pointsForFirstSendCardsUser), GetScoreAnimationDuration(totalOpponentScore, totalOpponentScore + pointsForFirstSendCardsOpponent));
                parCoroutines.StartSubtask(SetTotalScoreForPlayer(user, userTotalScorePlaceholder, totalUserScore, totalUserScore + pointsForFirstSendCardsUser, animationTime));
                parCoroutines.StartSubtask(SetTotalScoreForPlayer(opponent, opponentTotalScorePlaceholder, totalOpponentScore, totalOpponentScore + pointsForFirstSendCardsOpponent, animationTime));

                //first send
                parCoroutines.StartSubtask(SetSentFirstForPlayer(user, userSentFirstPlaceholder, animationTime));
                parCoroutines.StartSubtask(SetSentFirstForPlayer(opponent, opponentSentFirstPlaceholder, animationTime));

                yield return parCoroutines.WaitForAll();

                totalUserScore += pointsForFirstSendCardsUser;
                totalOpponentScore += pointsForFirstSendCardsOpponent;

                //kings bonus
                if (GetKingsBonus(user) != 0)
                {
                    // Published only when the user's kings bonus is nonzero; the opponent's bonus
                    // never triggers it.
                    EventBus.Instance.Publish(new TournamentChannel.GameResultsModalKingBonusAnimationStarted());
                }
                animationTime = Mathf.Max(GetScoreAnimationDuration(totalUserScore, totalUserScore + GetKingsBonus(user)), GetScoreAnimationDuration(totalOpponentScore, totalOpponentScore + GetKingsBonus(opponent)));
                parCoroutines.StartSubtask(SetTotalScoreForPlayer(user, userTotalScorePlaceholder, totalUserScore, totalUserScore + GetKingsBonus(user), animationTime));
                parCoroutines.StartSubtask(SetTotalScoreForPlayer(opponent, opponentTotalScorePlaceholder, totalOpponentScore, totalOpponentScore + GetKingsBonus(opponent), animationTime));

                parCoroutines.StartSubtask(SetKingsBonusForPlayer(user, userKingsBonusPlaceholder, animationTime));
                parCoroutines.StartSubtask(SetKingsBonusForPlayer(opponent, opponentKingsBonusPlaceholder, animationTime));

                yield return parCoroutines.WaitForAll();

                if (Application.isEditor && pauseDebugs)
                {
                    Debug.Break();
                }

                totalUserScore += GetKingsBonus(user);
                totalOpponentScore += GetKingsBonus(opponent);
            }

            // Reached whether or not the counters ran; after the pause, AtTimerFinished starts the
            // outro.
            yield return new WaitForSeconds(GetTimeToWaitToRead());
            AtTimerFinished();
        }
        #endregion

        protected virtual int GetKingsBonus(Player player)
        {
            return player.gameData.KingsBonus;
        }

        protected virtual int GetNumberOfCardsSendFirst(Player player)
        {
            return player.gameData.CardsSentFirst;
        }

        /// <summary>
        /// Counts trackPoints entries with a positive value; zero and negative entries are not
        /// counted as cards sent with points.
        /// </summary>
        protected virtual int GetNumberOfCardsSendWithPoints(Player player)
        {
            int noOfCardsSentWithPoints = 0;
            foreach (int points in player.gameData.trackPoints.Values)
            {
                if (points > 0)
                {
                    noOfCardsSentWithPoints++;
                }
            }

            return noOfCardsSentWithPoints;
        }

        /// <summary>
        /// Each positive trackPoints entry is worth one point, so this equals the count from
        /// GetNumberOfCardsSendWithPoints.
        /// </summary>
        protected virtual int GetPointsForCardsSend(Player player)
        {
            int pointsPerCard = 1;
            int pointsTotal = 0;
            foreach (int points in player.gameData.trackPoints.Values)
            {
                if (points > 0)
                {
                    pointsTotal += pointsPerCard;
                }
            }

            return pointsTotal;
        }

        /// <summary>
        /// Everything the track points hold beyond one point per scoring card counts as first-send
        /// points. Example: the values 3, 0 and 2 sum to 5, and two of them are positive, so this
        /// returns 3.
        /// </summary>
        protected virtual int GetPointsForCardsSendFirst(Player player)
        {
            int totalPoints = 0;
            foreach (int points in player.gameData.trackPoints.Values)
            {
                totalPoints += points;
            }

            return totalPoints - GetPointsForCardsSend(player);
        }

        protected virtual float GetTimeToWaitToRead()
        {
            return timeToWaitToRead;
        }
        /// <summary>
        /// Shows each integer from startValue to valueToReach inclusive and waits animationTime
        /// divided by the gap after each one, so the run takes one step longer than animationTime.
        /// Example: 5 to 15 over 0.7 s waits 0.07 s after each of the 11 values, about 0.77 s in
        /// total. Equal values show once and wait 0.03 s, and a lower target leaves the text
        /// unchanged.
        /// </summary>
        protected IEnumerator DoScoreAnimation(Text textComponent, int startValue, int valueToReach, float animationTime)
        {
            float timeToWait = DEFAUlT_TIME_BETWEEN_ANIMATION_UPDATE;
            int pointsCount = valueToReach - startValue;
            if (pointsCount > 0)
            {
                timeToWait = animationTime / (valueToReach - startValue);
            }

            for (int currentValue = startValue; currentValue <= valueToReach; currentValue++)
            {
                textComponent.text = currentValue.ToString();
                yield return new WaitForSeconds(timeToWait);
            }

            yield return null;
        }

        /// <summary>
        /// Maps the point gain to a timing index: 1 to 10 uses index 0, 11 to 30 uses index 1, and
        /// over 30 uses index 2. No gain or a loss also uses index 1. Example: 25 points gives 1.1
        /// s, or 0.55 s in fast mode.
        /// </summary>
        protected float GetScoreAnimationDuration(int startValue, int valueToReach)
        {
            float resValue = GetAnimationTiming(1);

            int pointsCount = valueToReach - startValue;
            if (pointsCount > 0)
            {
                if (pointsCount <= (int)POINTS_SCORED_STEPS.TEN_POINTS)
                    resValue = GetAnimationTiming(0);

                if (pointsCount > (int)POINTS_SCORED_STEPS.TEN_POINTS && pointsCount <= (int)POINTS_SCORED_STEPS.THIRTY_POINTS)
                    resValue = GetAnimationTiming(1);

                if (pointsCount > (int)POINTS_SCORED_STEPS.THIRTY_POINTS)
                    resValue = GetAnimationTiming(2);
            }

            return resValue;
        }

        #region user input
        public virtual void SpeedUpAnimations()
        {

        }
        #endregion

        #region modal manager outside events
        /********START OUT ANIMATION***********/
        protected virtual void AtTimerFinished()
        {
            //from outro
            List<Tween> outTweens = DOTween.TweensById("OutAnim");
            // Starts every tween tagged with the id OutAnim, then publishes the out-started event
            // right after Play is called on them.
            foreach (var tW in outTweens)
            {
                tW.Play();
            }

            EventBus.Instance.Publish(new TournamentChannel.GameResultsModalAnimationOutStarted());
        }

        /********END OUT ANIMATION***********/
        public void OnAllAnimationsCompleted()
        {
            if (Application.isEditor && pauseDebugs)
            {
                Debug.Break();
            }
            // Passes the stored gameResult on with the finished event, the last step of the
            // modal's sequence.
            EventBus.Instance.Publish(new TournamentChannel.GameResultsModalFinished(gameResult));
        }
        #endregion

        protected void OnDestroy()
        {
            // Removes every listener this object registered, including the tournament-manager
            // provider handler added in Init.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
