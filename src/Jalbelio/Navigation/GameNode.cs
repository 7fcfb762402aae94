/*
 * Navigation node for a tournament game round. Construction subscribes to sticky provider requests
 * that hand it the MagicManager and UserManager. Attach attaches the game modal, opens the start
 * screen, may stamp the tournament cooldown start, and announces the round start. The round end
 * event then picks the next screens by result, opens the end screen and may queue the magic shop.
 * GetResourcePaths lists the assets the game modal needs.
 */
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using UnityEngine;
using DrabeLia = AlraVex.DrabeLia;

namespace Jalbelio.Navigation {
	using Manager = Jalbelio.Navigation.Manager;
	using AlraVex;
	using Jalbelio.Shops.Gift;
	
	
	public class GameNode : Node
	{
		private MagicManager mm;
		private UserManager userManager;
		private TournamentManagerMHModule tournamentModule;

		public GameNode ()
		{
			// The instances arrive through these callbacks, so mm and userManager stay null until
			// a provider answers.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MagicManager>>(this, ev => mm = ev.instance);
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev => userManager = ev.instance);
		}
		

		public override bool IsValid (object args)
		{
			return true;
		}

		public override void Attach (MHScreen screen, object args)
		{
			tournamentModule = BelriLin.GetMHModule<TournamentManagerMHModule> ();
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;
			// This listener is on the node's own bus and is removed in Deattach, or after a
			// handled round end other than a forfeit.
			eventBus.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
			AttachModalWithCallback(GetResourceSlug("GameModal"), screen);
			EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.GameStartMetaScreen()));
			// The current Unix time is passed to the tournament manager as the cooldown start only
			// when the tournament module exists and its cooldown flag is on.
			if(tournamentModule != null && tournamentModule.cooldown_enabled.AsBool)
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<BaseTournamentManager>>(this, e => e.instance.SetCooldownTimeStarted(DateTimeUtil.GetUnixTimestamp()));
			EventBus.Instance.Publish(new NavigationChannelTournament.TournamentRoundStart());
		}
		
		public override void Deattach (MHScreen screen, object args)
		{
			eventBus.RemoveAllListeners(this);
		}
		
		public override void Resume (object args)
		{
			EventBus.Instance.Publish(new GameChannel.GameModalResumed());
		}
		
		
		/// <summary>
		/// Picks the follow-up screen from the result. Then, except on forfeit, it opens the end
		/// screen with the result, closes this screen and checks whether to queue the magic shop.
		/// </summary>
		public void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e) {
			Logger.Info ("[NavMgr] AtTournamentRoundEnd result "
				+ e.gameResult.GetResult () + " next round =  "
				+ e.tournament.GetRoundNumber () + " isFinished "
				+ e.tournament.IsFinishedWithFinalePlayed ());
			// This is set by the currency callback and read by the loss branch below, where 0
			// leads to the after-lose screen.
			var currentMagic = 0;
			EventBus.Instance.Publish (new CurrenciesChannel.GetAvailableCurrency<Currency.Magic> (
                   new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) => {
					currentMagic = magic;
				})
			));
			switch (e.gameResult.GetResult ()) {
				case ResultType.Draw:
					eventBus.Publish(new NavigationChannel.Continue(new DrabeLia.TournamentRoundScreen()));
					break;
				case ResultType.Won:
				case ResultType.Won4K:
					// A win goes to the tournament win screen only once the finale has been
					// played; otherwise it goes to the tournament screen.
					if (e.tournament.IsFinishedWithFinalePlayed ()) {
						eventBus.Publish(new NavigationChannel.Continue(new DrabeLia.TournamentWinMetaScreen()));
					} else {
						eventBus.Publish(new NavigationChannel.Continue(new DrabeLia.TournamentMetaScreen()));
					}
					break;
				case ResultType.Lost:
				case ResultType.Lost4K:
				case ResultType.Abandon:
					// A loss or abandon adds the after-lose screen only when the magic read above
					// is 0; otherwise no follow-up screen is added here.
					if (currentMagic == 0) {
						eventBus.Publish(new NavigationChannel.Continue(new DrabeLia.AfterLoseTournamentMetaScreen()));
					}
					break;
				case ResultType.Forfeit:
					// Forfeit resets the navigation stack and returns. Listeners stay, no end
					// screen opens and the magic shop check is skipped.
					EventBus.Instance.Publish(new NavigationChannel.CloseTransitionsAndResetStack());
					return;
				default:
					throw new UnityException ("Unknown Result type " + e.gameResult.GetResult ());
			}


			
			eventBus.RemoveAllListeners(this);

			eventBus.Publish(new NavigationChannel.Open(new DrabeLia.GameEndMetaScreen(), e.gameResult));

			eventBus.Publish(new NavigationChannel.Close(screen));
			if(mm == null)
				Debug.LogError("GameNode does not have MagicManager reference");
			else
			{
				var isCurrencyLessThanOne = mm.GetAvailableCurrency () == 0;
				var isUserNotPaying = userManager.UserPayingStatus == DRADAFEN.PayingStatus.nonPayer;
				// This is true for the final round: with 5 rounds, lastPlayedRoundNumber 4 equals
				// 5 - 1.
				var isLastSessionPlayed = e.lastPlayedRoundNumber == e.tournament.GetNumberOfRounds () - 1;
				var isUserWon = e.gameResult.GetResult() == ResultType.Won || e.gameResult.GetResult() == ResultType.Won4K;
				var welcomeGiftAvailable = false;
				// The flag is set from the gift manager's IsValid when a provider answers; without
				// the module it stays false.
				WelcomeGiftModule wgm = Jalbelio.Base.BelriLin.GetMHModule<WelcomeGiftModule>();
				if(wgm != null)
					EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<WelcomeGiftManager>> (this, ev => welcomeGiftAvailable = ev.instance.IsValid ());
				
				if (isCurrencyLessThanOne && !welcomeGiftAvailable)
				{
					// Payers get the shop whenever magic is 0 and no gift is available. Non-payers
					// get it only after winning the final round, for example winning round 5 of 5
					// with 0 magic.
					if (!isUserNotPaying || (isUserNotPaying && isUserWon && isLastSessionPlayed))
					{
						Logger.Info("PUT ZERO MAGIC SHOP in queue");
						EventBus.Instance.Publish(new NavigationChannel.Continue(new DrabeLia.MagicShopMetaScreen()));
					}
				}
				
			}
		}

		public override NodeResources GetResourcePaths ()
		{
			// Each entry names an asset, Required or Pooled, and a count, for example 58 for Card
			// and 30 for Pile.
			var res = new System.Collections.Generic.List<ResourceOptions>(){
				new ResourceOptions(GetResourceSlug("GameModal"), ResourceType.Required, 1),

				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard"), ResourceType.Required, 1),
			    new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoardOpponent"), ResourceType.Required, 1),

			    new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerFoundation"), ResourceType.Pooled, 2),
			    new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "GameboardPiles"), ResourceType.Pooled, 1),

				new ResourceOptions(new FeatureSkinElementSlugs("DeckContainer", "DeckContainer"), ResourceType.Pooled, 1),
				
				new ResourceOptions(new FeatureSkinElementSlugs("ScoreText", "ScoreTextContainer"), ResourceType.Required, 1),
                new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationGenerator"), ResourceType.Pooled, 2),
				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayersNamesContainer"), ResourceType.Pooled, 1),

				new ResourceOptions(new FeatureSkinElementSlugs("Card", "Card"), ResourceType.Pooled, 58),
				new ResourceOptions(new FeatureSkinElementSlugs("Pile", "Pile"), ResourceType.Pooled, 30),
                   
                new ResourceOptions(new FeatureSkinElementSlugs("Avatar", "Avatar"), ResourceType.Pooled, 20),
                new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationNumber"), ResourceType.Pooled, 15),
			};
			var module = BelriLin.GetMHModule<Jalbelio.Framework.FTUE.FtueMHModule>();
			// With FTUE v2 on, three tutorial assets are added, each pooled with a count of 3.
			if(module != null && module.ftue_v2_enabled.AsBool)
			{

				res.Add (new ResourceOptions(new FeatureSkinElementSlugs("TutorialModal", "TutorialBubble"), ResourceType.Pooled, 3));
				res.Add (new ResourceOptions(new FeatureSkinElementSlugs("TutorialModal", "TapHintAnimation"), ResourceType.Pooled, 3));
				res.Add (new ResourceOptions(new FeatureSkinElementSlugs("TutorialModal", "DummyClicker"), ResourceType.Pooled, 3));
			}

			return new NodeResources(res);
		}

		public override string GetFeatureSlug ()
		{
			return "GameModal";
		}

	}

}
