namespace Jalbelio.Utils {
	/// <summary>
	/// Two values kept together; a class, so a pair found in a list can be changed in place.
	/// </summary>
	public class Pair<T1, T2> {
		public T1 First { get; set; }
		public T2 Second { get; set; }

		public Pair (T1 first, T2 second) {
			First = first;
			Second = second;
		}
	}
}
