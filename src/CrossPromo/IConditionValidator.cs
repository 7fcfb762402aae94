/*
 * Contract with a single parameterless check that returns whether a condition holds.
 */
namespace CrossPromo
{
    public interface IConditionValidator
    {
        bool IsValid ();
    }
}
