/*
 * Test event channel with two empty subclasses, each setting its own functionName string.
 */
using Jalbelio.Events;

namespace Jalbelio.Tests{
	public class TestChannel : GameEvent{
		public string channelName = "TestChannel";

		public class Dummy : TestChannel
		{
			public string functionName = "Dummy";
		}
		
		public class DummyBrother : TestChannel
		{
			public string functionName = "DummyBrother";
		}
	}
	
}
