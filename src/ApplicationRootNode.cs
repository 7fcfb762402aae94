/*
 * Root navigation node that opens the start screen. On attach it sets a first-launch flag in
 * player prefs and publishes a one-time tracking event, then asks navigation to open the default
 * screen. On resume it opens the screen passed in as args, or otherwise falls back to the attach
 * path.
 */
using Jalbelio.Events;
using Jalbelio.Navigation;
using Jalbelio.Base;
using static AlraVex.DrabeLia;
using NavigationChannel = Jalbelio.Navigation.NavigationChannel;

public class ApplicationRootNode : Node
{
    protected bool hasModal;
    private readonly string firstAppKey = "FIRST_APP_OPEN_PREFS_KEY";
    public override bool IsValid(object args)
    {
        return true;
    }

    public override void Attach(MHScreen screen, object args)
    {
        // The pref reads as 0 when the key is absent, so the tracking event fires only until the
        // key has been written as 1.
        if (MHPlayerPrefs.GetPref(firstAppKey, 0) == 0)
        {
            MHPlayerPrefs.SetPref(firstAppKey, 1);
            EventBus.Instance.Publish(new NavigationChannelTournament.FirstAppOpenTracking());
        }

        AttachDefaultScreen();
    }

    public virtual void AttachDefaultScreen() {
        eventBus.Publish(new NavigationChannel.Open(new ApplicationStartMetaScreen()));
    }

    public override void Resume(object args)
    {
        if (args is MHScreen)
        {
            Logger.Info("ApplicationRootNode open custom screen");
            eventBus.Publish(new NavigationChannel.Open(args as MHScreen));
        }
        else
        {
            Logger.Info("ApplicationRootNode open default ApplicationStartMetaScreen");
            // Passing nulls here repeats the first-launch check, which does nothing once the key
            // is 1, and then opens the default screen.
            Attach(null, null);
        }
    }

    public override void Deattach(MHScreen screen, object args)
    {
    }

    public override string GetFeatureSlug()
    {
        return "application_root";
    }
}
