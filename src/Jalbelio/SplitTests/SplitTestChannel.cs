/*
 * Event type that carries a SplitTestsManager and its SplitTestServerData. Both are set once in
 * the constructor and cannot be changed from outside.
 */
using Jalbelio.Events;
using UnityEngine;

namespace Jalbelio.SplitTests
{
	public class SplitTestChannel : GameEvent
	{
		public class SplitTestDataUpdate : SplitTestChannel
		{
			public SplitTestDataUpdate(SplitTestsManager manager, SplitTestServerData data)
			{
				this.manager = manager;
				this.data = data;
			}

			public SplitTestsManager manager { get; private set; }
			public SplitTestServerData data { get; private set; }
		}
	}

}
