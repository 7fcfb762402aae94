namespace Jalbelio.DashboardEvents
{
    /// <summary>
    /// What each sister-game challenge gives the shared logic: how to open the other app, the wins
    /// it asks for, its reward and the storage keys of its progress.
    /// </summary>
    public abstract partial class CrossPromoDashboardEventManagerBase
    {
        public abstract void OpenApp(Placement placement);

        public abstract int GetRequiredProgress();

        public abstract int GetRewardAmount();

        public abstract string GetCrossPromoEventWinsKey();

        public abstract string GetCrossPromoEventSlugKey();

        public abstract string GetTransitionToEventKey();

        public abstract string GetTransitionFromEventKey();

        public abstract string GetPreTransitionFromEventKey();
    }
}
