using Jalbelio.Events;

namespace AlraVex
{
	// A channel that sends bus events to pause or resume the auto hint
	public class AutoHintChannel : Jalbelio.Events.GameEvent
	{
		/// <summary>
		/// Published on the board bus; stops the timer and makes board events ignored until
		/// ResumeAutoHint.
		/// </summary>
		public class PauseAutoHint: AutoHintChannel
		{

		}

		public class ResumeAutoHint : AutoHintChannel
		{
			
		}
	}
}
