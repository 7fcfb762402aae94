/// <summary>
/// Creates the shuffle ID usage manager at app start, but only when the module is enabled, and
/// keeps it in a field.
/// </summary>
[System.Serializable]
public class ShuffleIdUsageMHModule : MHModule
{
    private Jalbelio.ShuffleIDUsage.ShuffleIDUsageManager shuffleIDUsageManager;

    public override void AtStartApp()
    {
        if (enabled.AsBool)
        {
            shuffleIDUsageManager = new Jalbelio.ShuffleIDUsage.ShuffleIDUsageManager();
            shuffleIDUsageManager.ToString();
        }
    }
}
