/*
 * Provides the process-wide event bus. It is created lazily on first access as an EventBusWeak
 * from BusFactory and labelled "Master(Jedi)" for debugging.
 */
using Jalbelio.DebugMenu;
using System.Linq.Expressions;

namespace Jalbelio.Events{
	public class EventBus {
		public delegate void EventDelegate<T>(T e) where T : GameEvent;

		public static IEventBus Instance
		{
			get {
				if(_instance == null)
				{
					_instance = BusFactory();
					_instance.SetNameForDebug("Master(Jedi)");
				}
				return _instance;
			}
		}
		public static IEventBus BusFactory()
		{
			return new EventBusWeak();
		}
		private static IEventBus _instance;
		private EventBus(){}
	}
}//namespace
