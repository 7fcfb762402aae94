namespace Jalbelio.Notifications
{
    /// <summary>
    /// The kinds of local notification the managers schedule and cancel.
    /// </summary>
    public enum NotificationType
    {
        Tournament,
        Debug,
        CooldownCleared,
        LeaderboardReset
    }
}
