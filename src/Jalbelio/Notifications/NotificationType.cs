namespace Jalbelio.Notifications
{
    /// <summary>
    /// The kinds of local notification the managers schedule and cancel.
    /// </summary>
    public enum NotificationType
    {
        Tournament,
        // The tournament cooldown's notification: the managers publish it under this name.
        CooldownCleared = Tournament,
        Debug,
        LeaderboardReset
    }
}
