/*
 * Declares the DBChannel event family with one payload-free event, InitDone.
 */
namespace Jalbelio.Events{
	public class DBChannel : GameEvent{

		public string channelName = "DBChannel";

		public class InitDone : DBChannel

		{

			public InitDone()

			{

			}

		}
	}
}
