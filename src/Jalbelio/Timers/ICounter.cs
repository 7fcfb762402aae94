namespace Jalbelio.Timers
{
	/// <summary>
	/// A running time display (countdown or stopwatch) that its owner starts, stops, pauses,
	/// resumes and refreshes.
	/// </summary>
	public interface ICounter
	{
		void StartCount();
		void StopCount();
		void PauseCount();
		void ResumeCount();
		void Refresh();
	}
}
