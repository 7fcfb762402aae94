/*
 * Holds user-manager settings with their defaults, including save_ad_id, which
 * AdvertisingIdManager reads. At app start it creates a TowerUserManager when manager_type is
 * "tower", and otherwise a plain UserManager.
 */
using SimpleJSON;
using Jalbelio.Framework.Modules;
using AlraVex;

[System.Serializable]
public class UserManagerMHModule : MHModule
{
    private UserManager userManager;
    public MHModuleProperty manager_type = new MHModuleProperty("manager_type", "default");
    public MHModuleProperty last_login_times_count = new MHModuleProperty("last_login_times_count", 5);
    public MHModuleProperty new_session_minimum_duration = new MHModuleProperty("new_session_minimum_duration", 900);
    public MHModuleProperty save_ad_id = new MHModuleProperty("save_ad_id", true);

    public UserManagerMHModule()
    {
    }

    public override void AtStartApp()
    {
        // Only the exact string "tower" selects the tower manager; any other value uses the
        // default.
        if (manager_type.AsString == "tower")
        {
            userManager = new TowerUserManager();
        }
        else
        {
            userManager = new UserManager();
        }

        if (userManager == null)
        {
            throw new UnityEngine.UnityException("Could not create UserManager!");
        }

    }
}
