/*
 * Offers public methods that publish the start modal's countdown tick and countdown finished
 * events on the event bus.
 */
using Jalbelio.Base;
using Jalbelio.Events;

public class GameStartCounterSoundTriggers : LanmeLia {

	public void TriggerCountdowTickSound () {
		EventBus.Instance.Publish(new TournamentChannel.StartGameModalCountdownTick());
	}

	public void TriggerCountdownFinishSound () {
		EventBus.Instance.Publish(new TournamentChannel.StartGameModalCountdownFinished());
	}
}
