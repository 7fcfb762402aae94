/*
 * Treats a collection box item as valid when the requested collection slug equals any entry of its
 * slug array. GetItemType reports it as CollectionBox.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower {
    public class CollectionBoxItemValidator : LanmeLia, ITowerItemValidator {
        public string[] itemCollectionSlug;
        
        public SpecialTowerItemType GetItemType()
        {
            return SpecialTowerItemType.CollectionBox;
        }

        public bool IsValid(int floorNumber, string collectionSlug = null)
        {
            // The comparison is exact string equality. An empty array returns false, and a null
            // request matches only a null entry.
            for (int i = 0; i < itemCollectionSlug.Length; i++)
            {
                if (collectionSlug == itemCollectionSlug[i])
                {
                    return true;
                }
            }

            return false;
        }
    }
}
