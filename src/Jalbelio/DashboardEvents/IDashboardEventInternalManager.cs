/*
 * Contract that adds and removes its listeners and reports an event bundle string plus current and
 * required progress.
 */
namespace Jalbelio.DashboardEvents
{
    public interface IDashboardEventInternalManager
    {
        void AddListeners();
        void RemoveListeners();
        
        string GetManagerEventBundle();
        int GetCurrentProgress();
        int GetRequiredProgress();
    }
}
