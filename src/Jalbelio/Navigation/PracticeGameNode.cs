using UnityEngine;

using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework;
using Jalbelio.Framework.FTUE;
using Jalbelio.Leaderboard;
using AlraVex;
using static AlraVex.DrabeLia;
using Jalbelio.Currencies;
using Jalbelio.Solitaire.Championships;

namespace Jalbelio.Navigation
{
	/// <summary>
	/// Navigation node for the onboarding practice match; it is valid only while the "main" FTUE
	/// flow is unfinished, and it pays the reward at the end when FTUE v2 is on.
	/// </summary>
	public class PracticeGameNode : Node
	{
		private TournamentManager tm = null;
		private IFtueStorage sm = null;
        private FtueMHModule ftueModule = null;
        public PracticeGameNode() {
            ftueModule = BelriLin.GetMHModule<FtueMHModule>();

            // Tournament manager and FTUE storage arrive through sticky provider events, so both
            // stay null until a provider answers; IsValid checks for that.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => {
                tm = e.instance as TournamentManager;
            });
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, e => {
                sm = e.instance;
            });
		}

		/// <summary>
		/// Side effects happen here, not in Attach: a valid check also switches the tournament
		/// manager into practice mode and clears its cooldown.
		/// </summary>
		public override bool IsValid (object args)
		{
            bool valid = false;
            // Without the storage the node reports invalid and logs, so the practice game is
            // skipped rather than shown.
            if (sm == null)
            {
                Debug.LogError("PracticeGameNode is missing StatsManager");
            }
            else
            {
                valid = !sm.HasFinished("main");
            }

			if (valid)
			{
				if (tm != null)
				{
					// Make sure the tournament manager is properly set up for the practice game
					tm.StartPracticeMatch();
                    // Make sure the practice game is start without the tournament cooldown
                    tm.ResetCooldown();

                    // With FTUE v2 the step is recorded only at payout in PayOutUserAtPracticeEnd;
                    // marking it here would make that payout's HasFinished check skip the reward.
                    if (ftueModule == null || !ftueModule.ftue_v2_enabled.AsBool) {
                        // Update the Stats Manager FTUE step for the practuce game in case we don't have the FTUE V2 enabled
                        sm.SetStepFor(2, "main");
                    }
				}
			}

			return valid;
		}

		public override void Attach (MHScreen screen, object args)
		{
			// The game modal is torn down at once with no exit transition, so the end modal opened
			// at round end is not covered by it.
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;

            eventBus.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtPracticeRoundEnd);

			AttachModalWithCallback(new FeatureSkinElementSlugs("GameModal", "GameModal", null), screen);

            // Open the game modal that contains the game board
			EventBus.Instance.Publish(new NavigationChannel.Open(new GameStartMetaScreen()));
			// Round start is published after the game screen opens so listeners find the board
			// already requested.
			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());
		}

		public override void Deattach (MHScreen screen, object args)
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		public override void Resume(object args)
		{
			EventBus.Instance.Publish(new GameChannel.GameModalResumed());
		}

		public void AtPracticeRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
            // Listeners are removed first so a second round-end event cannot open the end modal or
            // pay out twice.
            eventBus.RemoveAllListeners(this);

            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool) {
                PayOutUserAtPracticeEnd();
               
                // Open the game end modal -> it contains a step from the game modal
                eventBus.Publish(new NavigationChannel.Open(new GameEndMetaScreen(), e.gameResult));

                // Close the game modal
                eventBus.Publish(new NavigationChannel.Close(screen));
            } else { 
                // On the legacy path a forfeit resets the stack instead of showing results; the
                // FTUE v2 path shows the end modal even on forfeit.
                if (e.gameResult.GetResult() == ResultType.Forfeit) {
                    // User forfeit, do not show endgame modal.
                    EventBus.Instance.Publish(new NavigationChannel.CloseTransitionsAndResetStack());
                } else {
                    // Open the game end modal
                    eventBus.Publish(new NavigationChannel.Open(new GameEndMetaScreen(), e.gameResult));

                    // Close the game modal
                    eventBus.Publish(new NavigationChannel.Close(screen));

                    // Updated currencies amount after game end
                    eventBus.Publish(new CurrenciesChannel.CheckAvailableCurrency<Currency.Magic>(null));
                }
            }
		}

        // Publish an event to get the FTUE_FINISHED_REWARD and set the step finished on Stats Manager
        public void PayOutUserAtPracticeEnd() {
            // The HasFinished guard makes the reward one-time: SetStepFor below marks "main"
            // finished, so a repeated call pays nothing.
            if (ftueModule != null && ftueModule.ftue_v2_enabled.AsBool && !sm.HasFinished("main")) {
                eventBus.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(ftueModule.ftue_finished_reward.AsInt, CurrencyUpdateSource.FTUEReward, null));

                // Update the Stats Manager FTUE step for the practice game
                sm.SetStepFor(2, "main");
            }
        }

        public override string GetFeatureSlug()
        {
            return "practice_game";
        }
	}
}
