/*
 * At app start, picks the tower manager office variant from the tower_manager_office_type setting
 * and creates the item storage, unlocking animations and unlock history managers. Every exposed
 * manager stays null until AtStartApp runs. In debug builds it also looks up a
 * TowerDebugCollectionSelector in the scene, and IsInFloorGeneratorScene reports whether one was
 * found.
 */
using Jalbelio.Framework.Modules;
using Jalbelio.Tower;

[System.Serializable]
public class TowerLevelMHModuleMaster : MHModule
{
    public TowerManagerOffice towerManager { get; private set; }
    public TowerItemStorage towerItemStorage { get; private set; }
    public TowerUnlockingAnimationsManager towerUnlockingAnimations { get; private set; }
    public TowerItemUnlockHistoryManager towerUnlockingHistoryManager { get; private set; }
    public TowerDebugCollectionSelector collectionSelector { get; private set; }

    /// <summary>
    /// AtStartApp reads only tower_manager_office_type; these other settings are just exposed here.
    /// </summary>
    public MHModuleProperty locked_item_collections = new MHModuleProperty("locked_item_collections", string.Empty);
    public MHModuleProperty unlocked_item_collections = new MHModuleProperty("unlocked_item_collections", string.Empty);
    public MHModuleProperty tower_manager_office_type = new MHModuleProperty("tower_manager_office_type" , "default");
    public MHModuleProperty item_info_popup_enabled = new MHModuleProperty("item_info_popup_enabled", true);
    public MHModuleProperty unlock_items_during_round = new MHModuleProperty("unlock_items_during_round", true);

    public override void AtStartApp()
    {
        // Accepted values are default, hof, basement and bistro. Any other value throws
        // UnityException before the remaining managers are created.
        switch (tower_manager_office_type.AsString)
        {
            case "default":
                towerManager = new TowerManagerOffice();
                break;
            case "hof":
                towerManager = new TowerManagerOfficeHOF();
                break;
            case "basement":
                towerManager = new TowerManagerOfficeHOFAndEvents();
                break;
            case "bistro":
                towerManager = new TowerManagerOfficeBistro();
                break;
            default:
                throw new UnityEngine.UnityException("Unknwon TowerManagerOffice type!");
        }

        towerItemStorage = new TowerItemStorage();
        towerUnlockingAnimations = new TowerUnlockingAnimationsManager();
        towerUnlockingHistoryManager = new TowerItemUnlockHistoryManager();

        // Outside debug builds collectionSelector stays null, so IsInFloorGeneratorScene returns
        // false.
        if (UnityEngine.Debug.isDebugBuild)
        {
            collectionSelector = UnityEngine.Object.FindObjectOfType<TowerDebugCollectionSelector>();
        }
    }

    public bool IsInFloorGeneratorScene()
    {
        return UnityEngine.Debug.isDebugBuild && collectionSelector != null;
    }
}
