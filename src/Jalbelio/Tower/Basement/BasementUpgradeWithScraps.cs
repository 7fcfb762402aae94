/*
 * Decides basement upgrades when scraps are the currency. It applies no floor gating and charges a
 * cost that rises with the item and its tier. It reads the same BasementPlayerStorage as the
 * generator-parts variant, captured at construction. Instance throws until a constructor has run.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public class BasementUpgradeWithScraps : BelriLin, IBasementUpgrade {
        BasementPlayerStorage storage;
        static BasementUpgradeWithScraps instance;

        public BasementUpgradeWithScraps() {
            instance = this;
            storage = BasementPlayerStorage.Instance;
            Log("BasementUpgradeWithScraps initialized");
        }

        public static BasementUpgradeWithScraps Instance {
            get {
                if (instance == null) {
                    throw new UnityException("Wait for instance init!");
                }
                return instance;
            }
        }
        
        public bool CanUpgradeAndHasEnoughCurrency(BasementPlayerStorage.InventoryItem item) {
            return CanUpgradeAndHasEnoughCurrency(new List<BasementPlayerStorage.InventoryItem> {item});
        }

        public bool CanUpgradeAndHasEnoughCurrency(List<BasementPlayerStorage.InventoryItem> items) {

            foreach (var item in items)
            {
                int floorLevel = storage.round;
        
                if (CanUpgrade(item, floorLevel) && storage.scraps >= GetRequiredCurrency(item)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Always 1, whatever the item or the amount of currency held.
        /// </summary>
        public int GetUpgradeValueForGeneratorParts(BasementPlayerStorage.InventoryItem item) {
            return 1;
        }

        public int GetFloorCap(BasementPlayerStorage.InventoryItem item) {
            return -1; // TO tell that it doesn't matter
        }
        
        //returns if the floor is enough to reach a level for the specific item
        public bool CanUpgrade(BasementPlayerStorage.InventoryItem item, int floor) {
            // Because GetFloorCap returns -1, every floor of -1 or more passes. Upgrades here are
            // limited only by scraps.
            int floorCap = GetFloorCap(item);
            if (floor >= floorCap) {
                return true;
            }
            return false;
        }

        public int GetRequiredCurrency(BasementPlayerStorage.InventoryItem item) {
            int itemInt = -1;
            int itemTier = 0;
            switch (item) {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    itemInt = 0;
                    itemTier = storage.maxHealthPointsTier;
                    break;
                case BasementPlayerStorage.InventoryItem.Charger:
                    itemInt = 1;
                    itemTier = storage.healthPointRegenerationTier;
                    break;
                case BasementPlayerStorage.InventoryItem.Battery:
                    itemInt = 2;
                    itemTier = storage.healthPointsFromItemTier;
                    break;
                default:
                    throw new NotImplementedException();
            }
            
            // With n = item index + tier, the cost is 3.5·n·(n+1) − 5, clamped below at 0. A Lamp
            // at tier 0 gives n = 0, so −5 clamps to 0. A Charger at tier 0 or a Lamp at tier 1
            // gives n = 1, so 2. A Battery at tier 0 gives n = 2, so 16. A Charger at tier 2 gives
            // n = 3, so 37. Items with the same n cost the same.
            int res = (int) (3.5f * (itemInt + itemTier) * (itemInt + itemTier + 1) - 5f);
            
            return Math.Max(0, res);
        }

    }

}
