/*
 * Tower item validator for an item type that is chosen in the inspector. IsValid returns false for
 * every floor and slug. Two private helpers register listeners for sticky provider requests and
 * keep the provided storage tower and unlock-history instances in fields.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower;
using UnityEngine;

public class AnimationModalTowerItemValidator : LanmeLia, ITowerItemValidator
{
    public SpecialTowerItemType itemType;
    
    private bool isValid = false;
    private PlayerStorageTowerBase storageTower;
    private TowerItemUnlockHistoryManager itemHistory;
    
    private TowerAnimationModalMHModule module = null;
    
    public SpecialTowerItemType GetItemType()
    {
        return itemType;
    }
    
    public bool IsValid(int floorNumber, string collectionSlug = null)
    {
        return false;
    }
    
    private void GetStorageTower()
    {
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, e =>
        {
            storageTower = e.instance;
        });
    }

    private void GetItemHistory()
    {
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerItemUnlockHistoryManager>>(this, e =>
        {
            itemHistory = e.instance;
        });
    }
}
