/// <summary>
/// An entry of a weighted draw (WeightUtils): the higher the weight, the likelier it is picked.
/// </summary>
public interface IWeight
{
	int GetWeight();
	void SetWeight(int weight);
}
