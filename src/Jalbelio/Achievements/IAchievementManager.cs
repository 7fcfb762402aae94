/*
 * Enums for achievement condition ordering (None, Ascending, Descending) and for four achievement
 * statuses, from LockedNotSeen to New.
 */
namespace Jalbelio.Achievements
{
    public enum AchievementConditionOrdering
    {
        None,
        Ascending,
        Descending
    }

    public enum AchievementStatus
    {
        LockedNotSeen,
        Locked,
        Unlocked,
        New
    }
}
