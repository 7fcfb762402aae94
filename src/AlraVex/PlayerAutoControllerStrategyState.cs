/*
 * Three auto-controller strategy states: Stopped at 0, then Playing and Paused.
 */
namespace AlraVex
{
    public enum PlayerAutoControllerStrategyState
    {
        Stopped,
        Playing,
        Paused
    }
}
