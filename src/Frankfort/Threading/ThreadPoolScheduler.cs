/*
 * Scheduler event signatures: one gets an array of finished worker objects, the other a single
 * one.
 */
using UnityEngine;

using Frankfort.Threading.Internal;

namespace Frankfort.Threading
{
	public delegate void ThreadPoolSchedulerEvent(IThreadWorkerObject[]  finishedObjects);
	
	public delegate void ThreadedWorkCompleteEvent(IThreadWorkerObject finishedObject);
	


	
}
