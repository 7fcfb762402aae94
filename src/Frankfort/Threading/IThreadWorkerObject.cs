namespace Frankfort.Threading
{
	/// <summary>
	/// A game component that handles work done across threads.  Any component implementing
	/// this interface can take advantage of Frankfort.Threading.ThreadPoolScheduler's
	/// ability to push and pull workloads between the main game thread and worker threads.
	/// </summary>
	public interface IThreadWorkerObject 
	{
		
		/// <summary>
		/// This method will be executed indefinitely by a ThreadWorker until
		/// Frankfort.Threading.ThreadWorker.RunForever is set to true.
		/// </summary>
		void ExecuteThreadedWork();
		
		
		/// <summary>
		/// If ExecuteThreadedWork has internal logic that could run indefinitely,
		/// then this method must be implemented so that ThreadWorker can gracefully
		/// abort the the thread - typically by using Boolean logic and setting it
		/// to end in ExecuteThreadedWork.
		/// </summary>
		void AbortThreadedWork();	
		
	}
	
}
