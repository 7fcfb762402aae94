/*
 * Four delegate shapes that each run one workload item of type T. Beyond the item, they also take
 * its index, an extra object argument, both, or neither.
 */
using Frankfort.Threading;

namespace Frankfort.Threading.Internal
{
	public delegate void ThreadWorkloadExecutor<T>(T workload);
	
	public delegate void ThreadWorkloadExecutorIndexed<T>(T workload, int workloadIndex);
	
	public delegate void ThreadWorkloadExecutorArg<T>(T workload, object extraArgument);
	
	public delegate void ThreadWorkloadExecutorArgIndexed<T>(T workload, int workloadIndex, object extraArgument);
}
