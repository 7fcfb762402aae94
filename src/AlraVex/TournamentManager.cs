/*
 * Runs the single-player tournament bracket and the practice match through the event bus. It
 * builds the player list and the per-round shuffles, advances or ends the tournament after each
 * finished game, and tracks the cooldown after a loss. The constructor needs
 * TournamentManagerMHModule, receives ShuffleManager and UserManager through provider events, and
 * publishes itself as the BaseTournamentManager provider. Both start methods throw until those two
 * managers have arrived. Game start, pause and finish events keep gameResult current, and the
 * cooldown query reads it. A tree progression object moves the bracket forward, while the
 * tournament model holds the players, matches and shuffles.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Framework.FTUE;
using Jalbelio.Notifications;
using Jalbelio.Utils;
using UnityEngine;
using Jalbelio.Analytics;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using MHLogger = global::Logger;

namespace AlraVex
{
    public class TournamentManager : BaseTournamentManager
    {
        /// <summary>
        /// Source of the cooldown length, the opponent count and the cooldown switch. It is
        /// non-null after construction, because the constructor throws otherwise.
        /// </summary>
        private TournamentManagerMHModule module;
        private QuestMHModule questsV2Module;
        private ITreeProgression progression;
        /// <summary>
        /// Latest result. It is cleared on game start, replaced by non-null temporary results on
        /// pause, and set from each finished game.
        /// </summary>
        private IEndGameResult gameResult;
        private PlayerMatch lastPlayedMatch;
        private ShuffleManager shuffleManager;
        private UserManager userManager;
        /// <summary>
        /// Set only by StartPracticeMatch. AtGameFinished and EndTournament fall back to it when
        /// there is no TournamentModel.
        /// </summary>
        private PracticeGameModel practiceModel;
        private DBHelper dbHelper;

        public TournamentManager()
        {
            module = BelriLin.GetMHModule<TournamentManagerMHModule>();

            if (module == null)
            {
                throw new UnityException("No TournamentManagerMHModule found!");
            }
            questsV2Module = BelriLin.GetMHModule<QuestMHModule>();

            dbHelper = MHDBManager.GetHelper();
            // The opponents schema is registered here, before the start methods build their own
            // OpponentsTable objects on the same helper.
            dbHelper.Register<OpponentsTable.OpponentsSchema>(new OpponentsTable(dbHelper));

            // These fields stay null until the matching provider event arrives. StartNewTournament
            // and StartPracticeMatch throw while either one is null.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ShuffleManager>>(this, (StickyChannel.ProviderRequestAsync<ShuffleManager> e) => shuffleManager = e.instance);
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, (StickyChannel.ProviderRequestAsync<UserManager> ev) => userManager = ev.instance);
            AddListeners();

            // Publishing this instance is how listeners such as PracticeTournamentStartScreenNode
            // obtain the manager.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BaseTournamentManager>(this));
        }

        public void AtGameFinished(GameChannel.TheGameHasFinished e)
        {
            gameResult = e.gameResult;

            // A null result returns early, so no round-end event is published and no info is
            // logged.
            if(gameResult == null)
            {
                UnityEngine.Debug.LogError("Tournament manager received a bad EndGameResult, maybe is for another game?");
                return;
            }

            if (tournamentModel != null && tournamentModel is TournamentModel)
            {
                lastPlayedMatch = (tournamentModel as TournamentModel).GetCurrentUserMatch();

                // The round is read before the switch, so the round-end event carries the round
                // just played even after GoToNextRound advances it.
                int roundNumber = tournamentModel.GetRoundNumber();

                // Won and Won4K advance the bracket. Lost, Lost4K and any other result end the
                // tournament as a loss. Draw keeps the round and swaps in a new random shuffle for
                // the replay; for example, a draw in round 2 replaces round 2's shuffle with a
                // fresh one for round 2 of the same tournament type.
                switch (gameResult.GetResult())
                {
                    case ResultType.Won:
                        GoToNextRound();
                        break;
                    case ResultType.Won4K:
                        GoToNextRound();
                        break;
                    case ResultType.Lost:
                        EndTournament(false, false);
                        break;
                    case ResultType.Lost4K:
                        EndTournament(false, false);
                        break;
                    case ResultType.Draw:
                        (tournamentModel as TournamentModel).OverwriteShuffleId(roundNumber, shuffleManager.GetRandomShuffleModelForGame(roundNumber, tournamentModel.GetTournamentType()));
                        break;
                    default:
                        EndTournament(false, false);
                        break;
                }

                // This is published after the switch, so on a final win or a loss, TournamentEnded
                // has already gone out before this event.
                EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(e.gameResult, roundNumber, tournamentModel));
            }
            else if(practiceModel != null)
            {
                lastPlayedMatch = practiceModel.GetPracticeMatch();
                EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(e.gameResult, practiceModel.GetRoundNumber(), practiceModel));
            }

            if (enabledLogging)
            {
                MHLogger.Info("TournamentManager round finished with " + (gameResult == null ? "null" : gameResult.GetResult().ToString()));
            }
        }

        private void AtGamePaused(GameChannel.PauseGame e)
        {
            if (e.temporaryResult != null)
            {
                gameResult = e.temporaryResult;
            }
        }

        private void AtGameStarted(GameChannel.StartGame e)
        {
            gameResult = null;
        }

        public void SetGameResult(EndGameResult result)
        {
            gameResult = result;
        }

        private void AtSetCooldownStartTime(TournamentChannel.SetCooldownStartTime e)
        {
            SetCooldownTimeStarted(e.currentTimestamp);
        }

        public PracticeGameModel GetPracticeGameModel()
        {
            return practiceModel;
        }

        /// <summary>
        /// With cooldown disabled, no time is measured: the result is 0 after a win or when no
        /// result is held, and the full configured length otherwise. With cooldown enabled, it is
        /// the length minus the seconds since the stored start, clamped at 0. For example, length
        /// 900, start 1000 and now 1300 give 900 - 300 = 600, while now 2000 gives -100, which is
        /// clamped to 0.
        /// </summary>
        public int GetCooldownSecondsRemained()
        {
            if (module != null && !module.cooldown_enabled.AsBool)
            {
                if(gameResult == null || gameResult.GetResult() == ResultType.Won || gameResult.GetResult() == ResultType.Won4K)
                {
                    return 0;
                }

                return GetCooldown();

            }

            int timeDiff = DateTimeUtil.GetUnixTimestamp() - GetTimeCooldownStarted();
            int timeRemained = GetCooldown() - timeDiff;
            timeRemained = timeRemained < 0 ? 0 : timeRemained;

            return timeRemained;
        }

        public void ResetCooldown()
        {
            // Backdates the start by exactly one cooldown length, so the next query computes 0:
            // now - (now - 900) = 900 elapsed, and 900 - 900 = 0. The scheduled clear notification
            // is then cancelled.
            SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp() - GetCooldown());
            EventBus.Instance.Publish(new NotificationsChannel.CancelNotification(NotificationType.CooldownCleared));
        }

        public bool IsInTournamentRound()
        {
            return tournamentModel != null && tournamentModel.GetRoundNumber() > 0;
        }

        public override void StartNewTournament()
        {
            if (userManager == null)
            {
                throw new UnityException("Cannot StartNewTournament userModel is null");
            }

            if (shuffleManager == null)
            {
                throw new UnityException("Cannot StartNewTournament shuffleManager is null");
            }

            // The flag is set before players and shuffles are built, so it is already true if a
            // later step throws.
            tournamentStarted = true;

            List<Player> players = new List<Player>();
            Player player1 = userManager.userPlayer;
            players.Add(player1);
            OpponentsTable opponentsTable = new OpponentsTable(dbHelper);
            // The user plus number_of_opponents; the default of 7 gives 8 players.
            players.AddRange(opponentsTable.getOpponents(module.number_of_opponents.AsInt));

            // Unity's int Range excludes its upper bound, so the seed is 1 to 999 and the seating
            // order varies between tournaments.
            Shuffler<Player> playerShuffler = new Shuffler<Player>(UnityEngine.Random.Range(1, 1000));
            playerShuffler.ShuffleList(players);

            // The first-half tree is used only when the quests v2 module exists and is enabled.
            if (questsV2Module != null && questsV2Module.enabled.AsBool)
            {
                progression = new TreeProgressionFirstHalf(players);
            }
            else
            {
                progression = new TreeProgression(players);
            }

            List<ShuffleModel> shuffleModels = new List<ShuffleModel>();
            int totalRounds = progression.GetMaxNumberOfRounds();
            // One shuffle per round, with round numbers starting at 1. With 3 rounds, rounds 1, 2
            // and 3 each get a random Normal shuffle.
            for (int i = 0; i < totalRounds; i++)
            {
                shuffleModels.Add(shuffleManager.GetRandomShuffleModelForGame(i + 1, TournamentType.Normal));
            }

            tournamentModel = new TournamentModel(players, shuffleModels, totalRounds);
            (tournamentModel as TournamentModel).SetTournamentPlayerMatches(progression.GetGeneratedPlayerMatches());

            //DEBUG tournament
            if (Debug.isDebugBuild && DebugGame.goToLastRound)
            {
                // Advances totalRounds - 1 times, so only the last round is left to play.
                for (int i = 0; i < totalRounds - 1; i++)
                {
                    GoToNextRound();
                }
            }

            // Published only after the model and its matches are in place.
            EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Normal));
        }

        public override void EndTournament(bool userWon, bool quitFromTree)
        {
            // The cooldown starts only on a loss with the module switch on. A win leaves the
            // stored start alone here; GoToNextRound resets it after the final.
            if (!userWon)
            {
                if(module != null && module.cooldown_enabled.AsBool)
                {
                    StartCooldown();   
                }
            }

            tournamentStarted = false;

            // The event carries the tournament model, or the practice model when no tournament
            // model exists.
            EventBus.Instance.Publish(new TournamentChannel.TournamentEnded(userWon, quitFromTree, tournamentModel == null ? practiceModel : tournamentModel));
        }

        /// <summary>
        /// Storing the current time makes the remaining time equal the full length. A notification
        /// is scheduled for when the cooldown clears.
        /// </summary>
        public void StartCooldown()
        {
            SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp());
            EventBus.Instance.Publish(new NotificationsChannel.ScheduleNotification(NotificationType.CooldownCleared));
        }

        public int GetTotalNumberOfRounds()
        {
            return progression.GetMaxNumberOfRounds();
        }

        /// <summary>
        /// When the current round equals the last round, the final was just won: the progression
        /// selects the winner, the tournament ends as a win, and then the cooldown is reset.
        /// Otherwise the progression moves to the next round.
        /// </summary>
        public void GoToNextRound()
        {
            if (tournamentModel.GetRoundNumber() == progression.GetMaxNumberOfRounds())
            {
                progression.SelectWinnerAtEndTournament();
                EndTournament(userWon: true, quitFromTree: false);
                ResetCooldown();
            }
            else
            {
                progression.DoProgress();
            }
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<GameChannel.StartGame>(this, AtGameStarted);
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
            EventBus.Instance.AddListener<GameChannel.PauseGame>(this, AtGamePaused);
            EventBus.Instance.AddListener<TournamentChannel.SetCooldownStartTime>(this, AtSetCooldownStartTime);
        }

        /// <summary>
        /// Removes every listener registered with this instance as owner, including the two
        /// provider lambdas.
        /// </summary>
        private void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override IEndGameResult GetGameResult()
        {
            return gameResult;
        }

        public PlayerMatch GetLastPlayedMatch()
        {
            return lastPlayedMatch;
        }

        public Player GetLocalPlayer()
        {
            return userManager.userPlayer;
        }

        /// <summary>
        /// Builds a two-player setup, the user and one opponent, with the same seating and
        /// progression rules as a tournament. It keeps only the first match of the first round and
        /// a single shuffle. It sets neither tournamentStarted nor tournamentModel.
        /// </summary>
        public void StartPracticeMatch()
        {
            if (userManager == null)
            {
                throw new UnityException("Cannot StartNewTournament userModel is null");
            }

            if (shuffleManager == null)
            {
                throw new UnityException("Cannot StartNewTournament shuffleManager is null");
            }

            List<Player> players = new List<Player>();
            Player player1 = userManager.userPlayer;
            players.Add(player1);
            OpponentsTable opponentsTable = new OpponentsTable(dbHelper);
            int howMany = 1;
            players.AddRange(opponentsTable.getOpponents(howMany));

            Shuffler<Player> playerShuffler = new Shuffler<Player>(UnityEngine.Random.Range(1, 1000));
            playerShuffler.ShuffleList(players);

            if (questsV2Module != null && questsV2Module.enabled.AsBool)
            {
                progression = new TreeProgressionFirstHalf(players);
            }
            else
            {
                progression = new TreeProgression(players);
            }

            FtueMHModule ftueModule = BelriLin.GetMHModule<FtueMHModule>();
            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool)
            {
                // With FTUE v2 on, the first game uses a fixed shuffle id from the FTUE module
                // instead of a random one.
                practiceModel = new PracticeGameModel(players, new ShuffleModel(ftueModule.first_game_fixed_shuffle_id.AsInt, true));
            }
            else
            {
                practiceModel = new PracticeGameModel(players, shuffleManager.GetRandomShuffleModelForGame(1, TournamentType.Practice));
            }

            List<List<PlayerMatch>> generateTournament = progression.GetGeneratedPlayerMatches();
            practiceModel.SetTournamentPlayerMatches(generateTournament[0][0]);

            EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(TournamentType.Practice));
        }

		/// <summary>
		/// Configured seconds; the module default is 900.
		/// </summary>
		protected override int GetCooldown()
		{
			return module.cooldown_time_seconds_to_wait.AsInt;
		}

	}
}
