/*
 * Chooses the tracking manager at app start from the module property tracking_manager_type, which
 * defaults to "default".
 */
using Jalbelio.Framework.Modules;
using Jalbelio.Tower;
using UnityEngine;

[System.Serializable]
public class TrackingManagerMHModule : MHModule
{
    public MHModuleProperty tracking_manager_type = new MHModuleProperty("tracking_manager_type", "default");

    /// <summary>
    /// Holds the manager created in AtStartApp and stays null until then.
    /// </summary>
    TrackingManager trackingManager = null;

    public override void AtStartApp()
    {
        // Only "default" and "tower" create a manager; the retired names and any unknown value
        // throw a UnityException.
        switch (tracking_manager_type.AsString)
        {
            case "default":
                trackingManager = new TrackingManager();
                break;
            case "versus":
                throw new UnityException("versus manager no longer supported!");
            case "single_player":
                throw new UnityException("single_player manager no longer supported!");
            case "tower":
                trackingManager = new TrackingManagerTower();
                break;
            case "instant":
                throw new UnityException("instant manager no longer supported!");
            default:
                throw new UnityException("Tracking Manager MHModule at start, unknown tracking manager type!");
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log("Loaded TrackingManager of type " + trackingManager.GetType());
        }
    }
}
