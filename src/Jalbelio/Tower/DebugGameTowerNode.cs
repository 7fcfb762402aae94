using Jalbelio.Events;
using Jalbelio.Navigation;

namespace Jalbelio.Tower
{
	/// <summary>
	/// The game node of the Detective Magic debug flow, which has no end-of-round screens: when a
	/// round ends the game screen closes as usual and the next round opens straight away.
	/// </summary>
	public class DebugGameTowerNode : GameTowerNode
	{
		public override void Attach(MHScreen screen, System.Object args)
		{
			base.Attach(screen, args);
			EventBus.Instance.AddListener<NavigationChannelTournament.TournamentRoundEnd>(this, e =>
			{
				eventBus.Publish(new NavigationChannel.Open(new TowerNavigationChannel.GameScreen(Manager.ScreenType.Screen)));
			});
		}
	}
}
