/// <summary>
/// Holds a shuffle type and an integer weight, exposed through IWeight; the weight stays 100 until
/// SetWeight changes it.
/// </summary>
public class ShuffleWeight : IWeight
{
	protected ShuffleModel.ShuffleType shuffleType;
	protected int weight = 100;

	public void SetWeight(int newValue)
	{
		weight = newValue;
	}
	
	public int GetWeight()
	{
		return weight;
	}

	public void SetShuffleType(ShuffleModel.ShuffleType shuffleType)
	{
		this.shuffleType = shuffleType;
	}

	public ShuffleModel.ShuffleType GetShuffleType()
	{
		return shuffleType;
	}
}
