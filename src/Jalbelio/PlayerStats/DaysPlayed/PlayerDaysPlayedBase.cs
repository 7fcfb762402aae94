namespace Jalbelio.PlayerStats.DaysPlayed
{
    /// <summary>
    /// The days-played counter, provided through StickyChannel.ProviderRequestAsync by its local
    /// or CIL implementation.
    /// </summary>
    public interface PlayerDaysPlayedBase
    {
        int GetDaysPlayed();

        void SetDaysPlayed(int newdaysPlayed);
    }
}
