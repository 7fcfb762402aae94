/*
 * Completion callbacks that get a workload array, either whole or with its first and last indices.
 */
using Frankfort.Threading.Internal;

namespace Frankfort.Threading
{
	public delegate void MultithreadedWorkloadComplete<T>(T[] workLoad);
	
	public delegate void MultithreadedWorkloadPackageComplete<T>(T[] workLoad, int firstIndex, int lastIndex);
	
}
