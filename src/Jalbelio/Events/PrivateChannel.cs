/*
 * Generic property-change events carrying the old and new value of type T, the property name and
 * the sender; the view variant adds withAnimation.
 */
namespace Jalbelio.Events{
	public class PrivateChannel : GameEvent{

		public string channelName = "PrivateChannel";

	

		public class PropertyUpdate<T> : PrivateChannel{
			public  T oldValue;
			public  T newValue;
			public string name;
			public object sender;
			public string functionName = "PropertyUpdate";
		}

		public class PropertyUpdateForView<T> : PropertyUpdate<T>
		{
			public bool withAnimation;
			
		}

	}
}
