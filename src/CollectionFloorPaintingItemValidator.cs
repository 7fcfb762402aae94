/*
 * Decides whether a collection floor painting item is valid. It needs the requested collection
 * slug to match its own slug, and the office manager's hall-of-fame state to equal onlyForHof.
 * Each IsValid call first runs Init, which registers a sticky provider listener for the office
 * manager if none is stored yet. Until a matching manager arrives, IsValid returns false.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower;
using UnityEngine;

public class CollectionFloorPaintingItemValidator : LanmeLia, ITowerItemValidator
{
    public string itemCollectionSlug = null;
    public bool onlyForHof = false;

    private TowerManagerOfficeHOFAndEvents officeManager;

    public bool IsValid(int floorNumber, string collectionSlug = null)
    {
        Init();
        bool valid = true;
        // This is false when no manager is stored. For example, with onlyForHof false and
        // IsInHOF() false, it is true.
        bool isMatchingHofMode = officeManager != null && officeManager.IsInHOF() == onlyForHof;

        // When the requested slug is null or empty, the slug check is skipped and valid stays
        // true.
        if (!string.IsNullOrEmpty(collectionSlug))
        {
            if (!string.IsNullOrEmpty(itemCollectionSlug))
            {
                valid = itemCollectionSlug == collectionSlug;
            }
            else
            {
                // When the item has no slug set, the error is logged and valid stays true, so any
                // requested collection matches.
                Logger.Error("Item collection slug not set for item: " + this.gameObject.name + " - Item will be valid for all collections! ");
            }
        }
        
        return valid && isMatchingHofMode;
    }

    public SpecialTowerItemType GetItemType()
    {
        return SpecialTowerItemType.CollectionFloorPainting;
    }


    private void Init()
    {
        GetOfficeManager();
    }

    private void GetOfficeManager()
    {
        if (officeManager == null)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, e => {
                // The `as` cast gives null when the provided office is not the hall-of-fame/events
                // subclass, so the mode check stays false.
                officeManager = e.instance as TowerManagerOfficeHOFAndEvents;
            });
        }
    }
}
