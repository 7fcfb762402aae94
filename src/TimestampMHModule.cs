/*
 * Builds the app's timestamp manager at startup from the manager_type property.
 * GetTimestampManager returns it, or null before AtStartApp has run.
 */
using Jalbelio.Framework.Modules;
using Jalbelio.TimestampManager;
using UnityEngine;

/// <summary>
/// ------------------------------
/// Create and use timestamp managers
/// ------------------------------
/// </summary>
public class TimestampMHModule : MHModule
{    
    private ITimestampManager timestampManager;
    public MHModuleProperty manager_type = new MHModuleProperty("manager_type", "local");//local/server/mixed
    
    #region Private_Methods

    public override void AtStartApp()
    {
        // local uses only the device clock. server waits for a server timestamp before publishing
        // itself. mixed uses the server offset but reports valid time and publishes itself at
        // once. Any other value throws.
        switch (manager_type.AsString)
        {
            case "local": timestampManager = new LocalTimestampManager();
                break;
            case "server": timestampManager = new ServerTimestampManager();
                break;
            case "mixed": timestampManager = new ServerTimestampManager(true);
                break;
            default:
                throw new UnityException("Unknown timestamp manager type!");
        }

        timestampManager.ToString();
    }

    public ITimestampManager GetTimestampManager()
    {
        return timestampManager;
    }

    #endregion
}
