using AlraVex;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower.Basement;

namespace Jalbelio.Tower
{
	/// <summary>
	/// Runs the tower rounds: deals each round from the tower model (the basement model while the
	/// basement event is on), and when a round finishes updates the model and publishes
	/// TournamentRoundEnd. Created by TowerTournamentManagerMHModule.
	/// </summary>
	public class TowerTournamentManager : BaseTournamentManager
	{
		public TowerTournamentModel modelAsTower { get; private set; }
		protected IEndGameResult gameResult;

		public TowerTournamentManager()
		{
			// The tower screen reads the round and seed before the first round is dealt.
			InitTournamentModels();
			EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtGameFinished);
			// Moving into or out of the basement picks the model anew.
			EventBus.Instance.AddListener<BasementChannel.StartBasementTransition>(this, e => InitTournamentModels());
			// A result belongs to the round it ended: the next round's start clears it.
			EventBus.Instance.AddListener<GameChannel.StartGame>(this, e => gameResult = null);
			EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<BaseTournamentManager>(this));
		}

		/// <summary>
		/// Picks the model for the tower being played: the basement tower while the basement
		/// event is active, else the default tower.
		/// </summary>
		public void InitTournamentModels()
		{
			if (modelAsTower != null)
			{
				EventBus.Instance.RemoveAllListeners(modelAsTower);
			}

			BasementMHModule basementModule = GetMHModule<BasementMHModule>();
			if (basementModule != null && basementModule.enabled.AsBool && BasementPlayerStorage.Instance != null && BasementPlayerStorage.Instance.IsActive())
			{
				modelAsTower = new BasementTournamentModel();
			}
			else
			{
				modelAsTower = new TowerTournamentModel();
			}
			tournamentModel = modelAsTower;
		}

		/// <summary>
		/// Deals the current round. After a reshuffle the same round gets an easier deal.
		/// </summary>
		public void StartTournamentOrNextRound(ShuffleManager shuffleManager)
		{
			bool isReshuffle = gameResult != null && gameResult.GetResult() == ResultType.PreReshuffle;
			modelAsTower.Init(shuffleManager, isReshuffle);
			modelAsTower.RoundStarting(isReshuffle);
			// The Tower's game node publishes no round start: the round starts here, once the
			// model holds it as the started round.
			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());

			if (!tournamentStarted)
			{
				tournamentStarted = true;
				EventBus.Instance.Publish(new TournamentChannel.TournamentStarted(modelAsTower.GetTournamentType()));
			}
		}

		public ShuffleModel GetCurrentShuffle()
		{
			return modelAsTower.GetCurrentShuffle();
		}

		/// <summary>
		/// The hall-of-fame reset forgets the last round's result; the model then drops the tower.
		/// </summary>
		public void ResetForHOF()
		{
			gameResult = null;
		}

		public override IEndGameResult GetGameResult()
		{
			return gameResult;
		}

		private void AtGameFinished(GameChannel.TheGameHasFinished e)
		{
			gameResult = e.gameResult;
			EndGameResultTower result = e.gameResult as EndGameResultTower;
			if (result == null || modelAsTower == null)
			{
				return;
			}

			int roundNumber = modelAsTower.GetRoundNumber();
			modelAsTower.RoundFinished(result);

			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundEnd(e.gameResult, roundNumber, modelAsTower));
		}
	}
}
