using AlraVex;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;

namespace Jalbelio.Tower
{
	/// <summary>
	/// The endless tower run: one round is one floor. Round, multiplier, seed and the pending
	/// shuffle live in PlayerStorageTowerBase, so a run survives restarts and syncs through CIL.
	/// A win climbs a floor, a loss ends the run and drops the floor, score and multiplier.
	/// </summary>
	public class TowerTournamentModel : BelriLin, ITournament
	{
		protected ShuffleModel shuffleModel;
		protected EndGameResultTower lastResult;
		protected PlayerStorageTowerBase storage;
		protected TowerScoreMHModule scoreModule;
		protected TowerShufflesMHModule shufflesModule;
		protected DashboardEventsManager dashboardEventsManager;
		protected int reshufflesUsed;
		protected bool roundIsContinue;

		public TowerTournamentModel()
		{
			scoreModule = GetMHModule<TowerScoreMHModule>();
			shufflesModule = GetMHModule<TowerShufflesMHModule>();
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e => storage = e.instance);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, e => dashboardEventsManager = e.instance);
		}

		/// <summary>
		/// A stored shuffle id (0 or more) is a deal picked earlier and not finished: it is dealt
		/// again. Otherwise the deal is seeded by tower seed plus round, so the same floor of the
		/// same tower always gets the same deal; a reshuffle steps one difficulty down.
		/// </summary>
		public virtual void Init(ShuffleManager shuffleManager, bool isReshuffle)
		{
			if (!isReshuffle && storage.ShuffleID >= 0)
			{
				shuffleModel = new ShuffleModel(storage.ShuffleID, storage.ShuffleType);
				return;
			}

			int seed = GetTowerSeed() + GetRoundNumber();
			if (isReshuffle)
			{
				ShuffleModel.ShuffleType easierType = shufflesModule != null ? shufflesModule.GetTypeForReshuffle(storage.ShuffleType) : ShuffleModel.ShuffleType.Solvable_Easy;
				shuffleModel = shuffleManager.GetRandomShuffleIdOfType(easierType, seed + GetReshufflesUsed());
			}
			else
			{
				shuffleModel = shuffleManager.GetRandomShuffleModelForGame(GetRoundNumber(), TournamentType.Tower, seed);
			}

			storage.ShuffleID = shuffleModel.GetValue();
			storage.ShuffleType = shuffleModel.GetShuffleType();
		}

		/// <summary>
		/// Called by TowerTournamentManager when a round is finished.
		/// </summary>
		public void RoundFinished(EndGameResultTower result)
		{
			UpdateValuesForUser(result);
			// Each reshuffle of the same round is seeded differently. A round played out is no
			// longer the started one.
			if (result.GetResult() == ResultType.PreReshuffle)
			{
				reshufflesUsed++;
			}
			else
			{
				reshufflesUsed = 0;
				SetRoundStarted(0);
			}
		}

		/// <summary>
		/// Called by TowerTournamentManager when a round is dealt: a round that was started and not
		/// finished (the app was closed during it) is a continued game; a reshuffle deals a new one.
		/// </summary>
		public void RoundStarting(bool isReshuffle)
		{
			roundIsContinue = !isReshuffle && GetRoundStarted() == GetRoundNumber();
			SetRoundStarted(GetRoundNumber());
		}

		protected virtual void UpdateValuesForUser(EndGameResultTower lastResult)
		{
			this.lastResult = lastResult;

			if (lastResult.GetResult() == ResultType.PreReshuffle)
			{
				// The round goes on with another deal.
				return;
			}

			if (IsFinishedWithFinalePlayed())
			{
				Restart();
			}
			else if (lastResult.IsAnyWin())
			{
				// A win climbs one floor, two while "the_elevator" event is on; the multiplier
				// steps once for every floor climbed.
				int oldMultiplier = storage.ScoreMultiplier;
				int floors = (dashboardEventsManager != null && dashboardEventsManager.IsEventActive(DashboardEventsBundles.THE_ELEVATOR)) ? 2 : 1;
				bool multiplierEventActive = dashboardEventsManager != null && dashboardEventsManager.IsEventActive(DashboardEventsBundles.MIGHTY_MULTIPLIER);
				int multiplier = oldMultiplier;
				for (int i = 1; i <= floors; i++)
				{
					multiplier = scoreModule.GetMultiplierAfterWin(storage.RoundCurrent + i, multiplier, multiplierEventActive);
				}
				storage.RoundCurrent += floors;
				storage.ScoreMultiplier = multiplier;
				this.Log("Updating tower, new round = " + storage.RoundCurrent + " multiplier = " + storage.ScoreMultiplier);

				EventBus.Instance.Publish(new TowerChannel.MultiplierUpdated(oldMultiplier, storage.ScoreMultiplier, false));
			}

			storage.ShuffleID = -1;
		}

		public virtual bool IsFinishedWithFinalePlayed()
		{
			return lastResult != null && lastResult.IsAnyLose();
		}

		/// <summary>
		/// The run is lost: the floor, score and multiplier drop as TowerScoreMHModule says.
		/// </summary>
		public virtual void Restart()
		{
			int oldMultiplier = storage.ScoreMultiplier;
			long score = scoreModule.GetScoreAfterReset(storage.ScoreCurrentMemory);
			storage.ScoreCurrentMemory = score;
			storage.ScoreCurrentCache = score;
			storage.RoundCurrent = scoreModule.GetFloorAfterReset(storage.RoundCurrent);
			storage.ScoreMultiplier = scoreModule.GetMultiplierAfterReset(oldMultiplier);

			EventBus.Instance.Publish(new TowerChannel.MultiplierUpdated(oldMultiplier, storage.ScoreMultiplier, false));
		}

		/// <summary>
		/// The hall-of-fame reset: the tower drops floors and the score is divided.
		/// </summary>
		public virtual void RestartForHOF()
		{
			int oldFloor = storage.RoundCurrent;
			long score = scoreModule.GetScoreAfterHOFReset(storage.ScoreCurrentMemory);
			storage.ScoreCurrentMemory = score;
			storage.ScoreCurrentCache = score;
			storage.RoundCurrent = scoreModule.GetFloorAfterReset(oldFloor);

			EventBus.Instance.Publish(new TowerChannel.FloorNumberChangedAfterHOFReset(oldFloor, storage.RoundCurrent));
		}

		public virtual TournamentType GetTournamentType()
		{
			return TournamentType.Tower;
		}

		public virtual int GetRoundNumber()
		{
			return storage.RoundCurrent;
		}

		public virtual int GetRoundStarted()
		{
			return storage.RoundStarted;
		}

		public virtual void SetRoundStarted(int round)
		{
			storage.RoundStarted = round;
		}

		public virtual int GetTowerSeed()
		{
			return storage.TowerSeed;
		}

		public int GetReshufflesUsed()
		{
			return reshufflesUsed;
		}

		public ShuffleModel GetCurrentShuffle()
		{
			return shuffleModel;
		}

		public int GetNumberOfPlayers()
		{
			return 1;
		}

		/// <summary>
		/// The tower has no last round.
		/// </summary>
		public int GetNumberOfRounds()
		{
			return int.MaxValue;
		}

		public bool CurrentRoundIsContinue()
		{
			return roundIsContinue;
		}
	}
}
