/*
 * Decides whether basement items can be upgraded when generator parts are the currency. Every
 * item's upgrade is gated by the current floor, read from storage.round. The floor must reach a
 * cap computed from that item's current tier. Storage is taken from BasementPlayerStorage.Instance
 * when the object is built, so that storage must exist first. Instance throws until a constructor
 * has run. Only Lamp, Charger and Battery are handled; any other item throws.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Tower.Basement {
    public class BasementUpgradeWithGeneratorParts : BelriLin, IBasementUpgrade {
        BasementPlayerStorage storage;
        static BasementUpgradeWithGeneratorParts instance;

        public BasementUpgradeWithGeneratorParts() {
            instance = this;
            storage = BasementPlayerStorage.Instance;
            Log("BasementUpgradeWithGeneratorParts initialized");
        }

        public static BasementUpgradeWithGeneratorParts Instance {
            get {
                if (instance == null) {
                    throw new UnityException("Wait for instance init!");
                }
                return instance;
            }
        }

        /// <summary>
        /// Wraps one item in a list so both overloads share the same check.
        /// </summary>
        public bool CanUpgradeAndHasEnoughCurrency(BasementPlayerStorage.InventoryItem item) {
            return CanUpgradeAndHasEnoughCurrency(new List<BasementPlayerStorage.InventoryItem> {item});
        }
        
        /// <summary>
        /// Returns true as soon as any item is both allowed by the floor and affordable in
        /// generator parts. An empty list returns false.
        /// </summary>
        public bool CanUpgradeAndHasEnoughCurrency(List<BasementPlayerStorage.InventoryItem> items) {

            foreach (var item in items)
            {
                int floorLevel = storage.round;
        
                if (CanUpgrade(item, floorLevel) && storage.generatorParts >= GetRequiredCurrency(item)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each item gives 2 once the parts reach its threshold, otherwise 1. The thresholds are 3
        /// parts for Lamp, 4 for Charger and 5 for Battery.
        /// </summary>
        public int GetUpgradeValueForGeneratorParts(BasementPlayerStorage.InventoryItem item) {
            switch (item) {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    if (storage.generatorParts >= 3) {
                        return 2;
                    }
                    return 1;
                case BasementPlayerStorage.InventoryItem.Charger:
                    if (storage.generatorParts >= 4) {
                        return 2;
                    }
                    return 1;
                case BasementPlayerStorage.InventoryItem.Battery:
                    if (storage.generatorParts >= 5) {
                        return 2;
                    }
                    return 1;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each cap grows with the item's tier, and integer division makes later tiers share caps
        /// in pairs. Lamp tiers 0–6 give 2, 3, 5, 7, 10, 13, 16. Tier 7 gives 12*3/2+1 = 19, and
        /// tiers 8 and 9 both give 22. Charger tiers 0 and 1 give 4 and 6, tiers 2–7 give 9 to 24,
        /// and tiers 8 and 9 also give 24. Battery tiers 0–4 give 8, 11, 14, 17, 20, tier 5 gives
        /// 13*3/2+2 = 21, and tiers 6 and 7 give 24.
        /// </summary>
        public int GetFloorCap(BasementPlayerStorage.InventoryItem item) {
            switch (item) {
                case BasementPlayerStorage.InventoryItem.Lamp: {
                    if (storage.maxHealthPointsTier == 0) {
                        return 2;
                    }
                    if (storage.maxHealthPointsTier == 1) {
                        return 3;
                    }
                    if (storage.maxHealthPointsTier == 2) {
                        return 5;
                    }
                    if (storage.maxHealthPointsTier == 3) {
                        return 7;
                    }
                    if (storage.maxHealthPointsTier <= 6) {
                        return (storage.maxHealthPointsTier - 1) * 3 + 1;
                    }
                    if (storage.maxHealthPointsTier % 2 == 1) {
                        return (storage.maxHealthPointsTier + 5) * 3 / 2 + 1;
                    }
                    return (storage.maxHealthPointsTier + 6) * 3 / 2 + 1;
                }
                case BasementPlayerStorage.InventoryItem.Charger: {
                    if (storage.healthPointRegenerationTier == 0) {
                        return 4;
                    }
                    if (storage.healthPointRegenerationTier == 1) {
                        return 6;
                    }
                    if (storage.healthPointRegenerationTier <= 7) {
                        return (storage.healthPointRegenerationTier + 1) * 3;
                    }
                    if (storage.healthPointRegenerationTier % 2 == 1) {
                        return (storage.healthPointRegenerationTier + 7) * 3 / 2;
                    }
                    return (storage.healthPointRegenerationTier + 8) * 3 / 2;
                }
                case BasementPlayerStorage.InventoryItem.Battery: {
                    if (storage.healthPointsFromItemTier == 0) {
                        return 8;
                    }
                    if (storage.healthPointsFromItemTier <= 4) {
                        return (storage.healthPointsFromItemTier + 2) * 3 + 2;
                    }
                    if (storage.healthPointsFromItemTier % 2 == 1) {
                        return (storage.healthPointsFromItemTier + 8) * 3 / 2 + 2;
                    }
                    return (storage.healthPointsFromItemTier + 9) * 3 / 2 + 2;
                }
            }
            throw new UnityException("Item " + item + " cannot be upgraded!");
        }
        
        //returns if the floor is enough to reach a level for the specific item
        public bool CanUpgrade(BasementPlayerStorage.InventoryItem item, int floor) {
            // True when the floor is at or above the item's cap. For example, a Lamp at tier 2
            // needs floor 5 or more.
            int floorCap = GetFloorCap(item);
            if (floor >= floorCap) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flat costs in generator parts, regardless of tier: Lamp is free, Charger costs 1 and
        /// Battery costs 2.
        /// </summary>
        public int GetRequiredCurrency(BasementPlayerStorage.InventoryItem item) {
            switch (item) {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    return 0;
                case BasementPlayerStorage.InventoryItem.Charger:
                    return 1;
                case BasementPlayerStorage.InventoryItem.Battery:
                    return 2;
            }
            
            throw new NotImplementedException();
        }

    }

}
