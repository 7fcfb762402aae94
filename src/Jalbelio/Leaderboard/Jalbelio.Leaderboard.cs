/*
 * Tracks a tournament score and a running score multiplier. A win adds the local score times the
 * current multiplier and then raises the multiplier by the round-win amount. A loss, or quitting
 * in the tree, saves the current multiplier as the latest one and drops to the round-lose value,
 * while a draw adds score and leaves the multiplier alone. Both multipliers are saved by
 * publishing custom-data updates and are reloaded from the current document when the managers
 * arrive through sticky provider events. A pref flag set on pause during a started tournament
 * marks a closed app, and the next load turns the stored multiplier into leaderboard points and
 * resets it to base.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.Leaderboard
{
	public class LeaderboardTournamentScore : BelriLin
	{
		/// <summary>
		/// Set by the provider event, by document updates and by identity changes; the two CIL
		/// getters fall back to defaults while it is null.
		/// </summary>
		private CILManager cil;

		private LeaderboardTournamentScoreMHModule module;

		private AlraVex.TournamentManager tournamentManager;

		/// <summary>
		/// Applied to each win or draw score. It stays 0 until loaded, and the provider and
		/// document-update listeners treat 0 as "not loaded yet".
		/// </summary>
		private int scoreMultiplier;

		/// <summary>
		/// The multiplier saved before the last drop (loss, quit in tree or closed-app reset), so
		/// RestoreMultiplier can bring it back; 0 means nothing saved.
		/// </summary>
		private int latestScoreMultiplier;

		private long tournamentScore;

		private string scoreMultiplierKey = "score_mutiplier";

		private string lastScoreMultiplierKey = "last_score_mutiplier";

		/// <summary>
		/// Pref key whose value above 0 means a pause happened during a started tournament with no
		/// resume or round end after it.
		/// </summary>
		private string applicationClosedDuringGame = "mult_app_closed_during_game";

		public LeaderboardTournamentScore(LeaderboardTournamentScoreMHModule module)
		{
			this.module = module;
			// Listeners are attached in the constructor, and AttachListeners ends by publishing
			// this instance as a provider.
			this.AttachListeners();
		}

		public long GetTournamentScore()
		{
			return this.tournamentScore;
		}

		public int GetScoreMultiplier()
		{
			return this.scoreMultiplier;
		}

		public int GetLatestScoreMultiplier()
		{
			return this.latestScoreMultiplier;
		}

		public void ResetLatestScoreMultiplier()
		{
			this.latestScoreMultiplier = 0;
			// Both values are published together so the stored pair stays consistent.
			this.UpdateMultiplierInCIL(this.scoreMultiplier, this.latestScoreMultiplier);
		}

		protected void ResetTournamentScore()
		{
			this.tournamentScore = 0L;
		}

		/// <summary>
		/// Returns 0 when no tournament manager has arrived, 1 when one exists but no round is
		/// running, otherwise the current model's round number.
		/// </summary>
		public int GetCurrentRound()
		{
			int result = 0;
			if (this.tournamentManager != null)
			{
				if (!this.tournamentManager.IsInTournamentRound())
				{
					result = 1;
				}
				else
				{
					result = this.tournamentManager.GetCurrentTournamentModel().GetRoundNumber();
				}
			}
			return result;
		}

		public int GetMultiplierValueForRoundWin()
		{
			return this.module.multiplier_round_win.AsInt;
		}

		private void AttachListeners()
		{
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager>>(this, delegate(StickyChannel.ProviderRequestAsync<AlraVex.BaseTournamentManager> ev)
			{
				this.tournamentManager = (AlraVex.TournamentManager)ev.instance;
			});
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, delegate(StickyChannel.ProviderRequestAsync<CILManager> ev)
			{
				this.cil = ev.instance;
				// Loads only while the multiplier is still 0, so values changed during this
				// session are not overwritten by stored ones.
				if (this.scoreMultiplier == 0)
				{
					// The latest value is read first because GetMultiplierFromCIL may overwrite
					// latestScoreMultiplier during the closed-app reset; reading in the other
					// order would lose that value.
					this.latestScoreMultiplier = this.GetLastMultiplierFromCIL();
					this.scoreMultiplier = this.GetMultiplierFromCIL();
				}
			});
			EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, delegate(CilEventChannel.DocumentUpdate ev)
			{
				this.cil = ev.cilManager;
				// Only server-originated updates reload, and only while nothing is loaded.
				if (ev.updateFromServer && this.scoreMultiplier == 0)
				{
					this.latestScoreMultiplier = this.GetLastMultiplierFromCIL();
					this.scoreMultiplier = this.GetMultiplierFromCIL();
				}
			});
			EventBus.Instance.AddListener<CilEventChannel.NewIdentity>(this, delegate(CilEventChannel.NewIdentity ev)
			{
				this.cil = ev.cilManager;
				// The flag is cleared before reading, so a new identity never gets the closed-app
				// reset and its stored values load unchanged.
				MHPlayerPrefs.DeletePref(this.applicationClosedDuringGame);
				this.scoreMultiplier = this.GetMultiplierFromCIL();
				this.latestScoreMultiplier = this.GetLastMultiplierFromCIL();
			});
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
			EventBus.Instance.AddListener<TournamentChannel.TournamentStarted>(this, AtTournamentStarted);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationPaused>(this, AtApplicationPaused);
			EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResumed);
			EventBus.Instance.AddListener<QuitScreenChannel.Quit>(this, AtQuitDuringTournamentTree);
			// Lets other code obtain this instance through the sticky provider channel.
			EventBus.Instance.Publish<StickyChannel.ProviderRequestAsync<LeaderboardTournamentScore>>(new StickyChannel.ProviderRequestAsync<LeaderboardTournamentScore>(this));
		}

		private void AtTournamentStarted(TournamentChannel.TournamentStarted e)
		{
			this.ResetTournamentScore();
		}

		private void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			// Offline multiplayer rounds change nothing and leave the closed-app flag in place.
			if (e.tournament.GetTournamentType() == TournamentType.OfflineMultiplayer)
			{
				return;
			}
			if (e.gameResult != null && e.gameResult.IsAnyWin())
			{
				// Example: score 1200 with multiplier 3 adds 3600; the multiplier then grows by
				// the round-win value, for instance from 3 to 4.
				this.tournamentScore += this.GetLocalUserScore(e.gameResult) * (long)this.scoreMultiplier;
				this.scoreMultiplier += this.module.multiplier_round_win.AsInt;
				this.UpdateMultiplierInCIL(this.scoreMultiplier, this.latestScoreMultiplier);
			}
			else if (e.gameResult == null || e.gameResult.IsAnyLose())
			{
				// A null result counts as a loss.
				this.latestScoreMultiplier = this.scoreMultiplier;
				this.scoreMultiplier = this.module.multiplier_round_lose.AsInt;
				this.UpdateMultiplierInCIL(this.scoreMultiplier, this.latestScoreMultiplier);
			}
			else if (e.gameResult != null && e.gameResult.GetResult() == ResultType.Draw)
			{
				// A draw scores at the current multiplier but does not save or change it.
				this.tournamentScore += this.GetLocalUserScore(e.gameResult) * (long)this.scoreMultiplier;
			}
			else
			{
				// Any other result throws, which also skips clearing the flag below.
				throw new UnityException("LeaderboardTournamentScore received unknown ResultType!");
			}
			// The round ended normally, so the app was not closed mid-game.
			MHPlayerPrefs.DeletePref(this.applicationClosedDuringGame);
		}

		private void AtQuitDuringTournamentTree(QuitScreenChannel.Quit e)
		{
			// Only quitting inside the tree counts as a loss.
			if (e.isInTree)
			{
				this.latestScoreMultiplier = this.scoreMultiplier;
				this.scoreMultiplier = this.module.multiplier_round_lose.AsInt;
				this.UpdateMultiplierInCIL(this.scoreMultiplier, this.latestScoreMultiplier);
				MHPlayerPrefs.DeletePref(this.applicationClosedDuringGame);
			}
		}

		private long GetLocalUserScore(IEndGameResult endGameResult)
		{
			return endGameResult.GetLocalUserScore();
		}

		private int GetMultiplierFromCIL()
		{
			// Falls back to the module's base value when there is no document or the field is
			// empty, then passes the result through the closed-app check.
			int num = this.module.multiplier_base.AsInt;
			if (this.cil != null && this.cil.currentDocument != null && !string.IsNullOrEmpty(this.cil.currentDocument.projectCustomDataFields[this.scoreMultiplierKey]))
			{
				num = this.cil.currentDocument.projectCustomDataFields[this.scoreMultiplierKey].AsInt;
			}
			return this.CheckAppClosedDuringGame(num);
		}

		private int GetLastMultiplierFromCIL()
		{
			// Returns 0 when there is no document or the field is empty.
			int result = 0;
			if (this.cil != null && this.cil.currentDocument != null && !string.IsNullOrEmpty(this.cil.currentDocument.projectCustomDataFields[this.lastScoreMultiplierKey]))
			{
				result = this.cil.currentDocument.projectCustomDataFields[this.lastScoreMultiplierKey].AsInt;
			}
			return result;
		}

		private void UpdateMultiplierInCIL(int multiplier, int lastMultiplier)
		{
			// Each value is stored as its decimal string under its key.
			EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(new CilEventChannel.CustomDataUpdated(this.scoreMultiplierKey, multiplier.ToString(), false));
			EventBus.Instance.Publish<CilEventChannel.CustomDataUpdated>(new CilEventChannel.CustomDataUpdated(this.lastScoreMultiplierKey, lastMultiplier.ToString(), false));
		}

		private void AtApplicationPaused(ApplicationChannel.ApplicationPaused e)
		{
			// The flag is set only while a tournament is started.
			if (this.tournamentManager.IsTournamentStarted())
			{
				MHPlayerPrefs.SetPref(this.applicationClosedDuringGame, 1);
			}
		}

		private void AtApplicationResumed(ApplicationChannel.ApplicationResumed e)
		{
			if (this.tournamentManager.IsTournamentStarted())
			{
				MHPlayerPrefs.DeletePref(this.applicationClosedDuringGame);
			}
		}

		private int CheckAppClosedDuringGame(int currentMultiplier)
		{
			int num = currentMultiplier;
			int pref = MHPlayerPrefs.GetPref(this.applicationClosedDuringGame, 0);
			// Example: stored multiplier 5 with the flag set makes latest 5, queues 5 points for
			// the leaderboard and returns the base value; deleting the flag keeps this to a single
			// reset.
			if (pref > 0)
			{
				this.Log("App closed during game and not returned, resetting multiplier!");
				this.latestScoreMultiplier = currentMultiplier;
				int oldMultiplier = currentMultiplier;
				this.AddOldMultiplierToLeaderboard(oldMultiplier);
				num = this.module.multiplier_base.AsInt;
				MHPlayerPrefs.DeletePref(this.applicationClosedDuringGame);
			}
			return num;
		}

		private void AddOldMultiplierToLeaderboard(int oldMultiplier)
		{
			// The points are added only after both providers have delivered, since the inner
			// listener is registered only when the LeaderboardBase event fires; each call
			// registers a new pair of listeners.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, delegate(StickyChannel.ProviderRequestAsync<LeaderboardBase> e)
			{
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<ILeaderboardTypes>>(this, delegate(StickyChannel.ProviderRequestAsync<ILeaderboardTypes> ev)
				{
					this.Log("Adding old multiplier " + oldMultiplier + " to leaderboard!");
					e.instance.AddOrDeductPointsToIncrement(ev.instance.GetCurrentLeaderboardType(), oldMultiplier);
				});
			});
		}

		public void RestoreMultiplier()
		{
			// Brings back the value saved at the last drop and clears the saved one, then saves
			// both and announces the restored multiplier.
			this.scoreMultiplier = this.latestScoreMultiplier;
			this.latestScoreMultiplier = 0;
			this.UpdateMultiplierInCIL(this.scoreMultiplier, this.latestScoreMultiplier);
			EventBus.Instance.Publish<TournamentChannel.TournamentMultiplierRestored>(new TournamentChannel.TournamentMultiplierRestored(this.scoreMultiplier));
		}

		public void AddDebugScore(long score)
		{
			// Both debug helpers change state only in debug builds and do not save anything.
			if (Debug.isDebugBuild)
			{
				this.tournamentScore += score;
			}
		}

		public void AddDebugMultiplier(int multiplier)
		{
			if (Debug.isDebugBuild)
			{
				this.scoreMultiplier += multiplier;
			}
		}
	}
}
