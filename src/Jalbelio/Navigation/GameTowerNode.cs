/*
 * A navigation node that shows the tower game modal and closes its screen when a tournament round
 * ends. Attach opens the modal by its resource slug and subscribes to round-end events on the
 * global bus. The round-end handler opens an end-of-game meta screen unless the result is a
 * pre-reshuffle, and in every case it then closes this node's screen. GetResourcePaths lists the
 * skin elements the screen loads, each marked Required or Pooled.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using ResourceOptions = Jalbelio.TelvoZo.ResourceOptions;

namespace Jalbelio.Navigation
{
	public class GameTowerNode : Node
	{
		public GameTowerNode()
		{
		}

		/// <summary>
		/// Every argument is accepted, so this node never refuses navigation.
		/// </summary>
		public override bool IsValid(object args)
		{
			return true;
		}

		public override void Attach(MHScreen screen, System.Object args)
		{
			// Both flags are set before the modal is attached. They make the modal go away at once
			// on detach, with no exit transition.
			destroyModalImmediatelyAtDetach = true;
			ignoreExitTransition = true;

			AttachModalWithCallback(GetResourceSlug(GetGameModal(), null), screen);
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, AtTournamentRoundEnd);
		}

		public override void Deattach(MHScreen screen, System.Object args)
		{
			eventBus.RemoveAllListeners(this);
		}

		void AtTournamentRoundEnd(NavigationChannelTournament.TournamentRoundEnd e)
		{
			// A pre-reshuffle result skips the end screen, but the close below still runs, so
			// every round end closes this screen.
			if (e.gameResult.GetResult() != ResultType.PreReshuffle)
			{
				eventBus.Publish<NavigationChannel.Open>(
					new NavigationChannel.Open(new AlraVex.DrabeLia.GameEndMetaScreen())
				);
			}

			EventBus.Instance.Publish<NavigationChannel.Close>(new NavigationChannel.Close(screen));
		}

		/// <summary>
		/// This is virtual so a subclass can use another modal. Attach and the required resource
		/// list both call it, so the two stay in step.
		/// </summary>
		protected virtual string GetGameModal()
		{
			return "GameModal";
		}

		public override NodeResources GetResourcePaths()
		{
			// A third argument is passed only for the larger pooled entries: 60 for cards, 15 for
			// piles, 10 for light cards and 15 for floating score numbers.
			var dict = new NodeResources(new List<ResourceOptions>
			{
				new ResourceOptions(GetResourceSlug(GetGameModal(), null), ResourceType.Required),

				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "SolitaireBoard", null), ResourceType.Required),
				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerFoundation", null), ResourceType.Pooled),
				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "GameboardPiles", null), ResourceType.Pooled),
				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerDiscard", null), ResourceType.Pooled),
				new ResourceOptions(new FeatureSkinElementSlugs("PlayerBoard", "PlayerDraw", null), ResourceType.Pooled),
				new ResourceOptions(new FeatureSkinElementSlugs("Card", "Card", null), ResourceType.Pooled, 60),
				new ResourceOptions(new FeatureSkinElementSlugs("Pile", "Pile", null), ResourceType.Pooled, 15),
				new ResourceOptions(new FeatureSkinElementSlugs("Card", "LightCard", null), ResourceType.Pooled, 10),

				new ResourceOptions(new FeatureSkinElementSlugs("ScoreText", "ScoreTextContainer", null), ResourceType.Required),
				new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationGenerator", null), ResourceType.Required),
				new ResourceOptions(new FeatureSkinElementSlugs("FloatingScores", "ScoreAnimationNumber", null), ResourceType.Pooled, 15),
				new ResourceOptions(new FeatureSkinElementSlugs("DashboardEventPopup", "DefaultEventTitleLabel", null), ResourceType.Pooled),
				new ResourceOptions(new FeatureSkinElementSlugs("DashboardEventPopup", "ChallengeEventTitleLabel", null), ResourceType.Pooled),
			});

			return dict;
		}


		/// <summary>
		/// This returns the same literal as the default GetGameModal, but it does not follow an
		/// override of that method.
		/// </summary>
		public override string GetFeatureSlug()
		{
			return "GameModal";
		}
	}
}
