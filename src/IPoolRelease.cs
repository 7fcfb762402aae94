/// <summary>
/// A pooled view that resets itself and hands its object back to the PoolManager.
/// </summary>
public interface IPoolRelease
{
	void ReleaseObject();
}
