/*
 * Holds the Facebook module's named settings with their defaults and creates its helper managers
 * on demand. A session-expired manager is created once at app start, and GetAppEventManager builds
 * and caches an app events manager whose class is chosen by the app_events_manager string.
 */
using System;
using Jalbelio.Framework.Modules;
using UnityEngine;

[Serializable]
public class FacebookMHModule : MHModule
{

    public MHModuleProperty auto_init = new MHModuleProperty("auto_init", true);
    public MHModuleProperty auto_login = new MHModuleProperty("auto_login", false);
    public MHModuleProperty auto_fetch_perms = new MHModuleProperty("auto_fetch_perms", false);
    public MHModuleProperty login_scope = new MHModuleProperty("login_scope", "public_profile");
    public MHModuleProperty send_app_events = new MHModuleProperty("send_app_events", false);
    public MHModuleProperty app_events_manager = new MHModuleProperty("app_events_manager", "default");
    public MHModuleProperty session_expired_popup = new MHModuleProperty("session_expired_popup", true);

    private FacebookSessionExpiredManager fbSessionExpiredManager;
    private FacebookAppEventsManager fbAppEventsManager;

    public override void AtStartApp()
    {
        if (fbSessionExpiredManager == null)
        {
            fbSessionExpiredManager = new FacebookSessionExpiredManager();
        }
    }

    public FacebookAppEventsManager GetAppEventManager()
    {
        // The first manager built is kept, so later changes to app_events_manager have no effect
        // on it.
        if (fbAppEventsManager != null)
        {
            return fbAppEventsManager;
        }


        // "base", "default" and "tower" each select one manager class; any other string throws,
        // nothing is cached, and the next call throws again.
        switch (app_events_manager.AsString)
        {
            case "base":
                fbAppEventsManager = new FacebookAppEventsManager();
                break;
            case "default":
                fbAppEventsManager = new DefaultFacebookAppEventsManager();
                break;
            case "tower":
                fbAppEventsManager = new TowerFacebookAppEventsManager();
                break;
            default:
                throw new UnityException("Unknown Fb App Events manager type : " + app_events_manager.AsString);
        }

        return fbAppEventsManager;

    }
}
