/*
 * Describes one tower floor layout: its weight and split-test name used for selection, which tower
 * types it allows and whether it may be a ground floor, its stair positions, and which container
 * slots its children hold. It is pooled: ReleaseObject runs the Recycle hook before handing the
 * object back to PoolManager. Init and Recycle are empty virtual hooks for subclasses.
 */
using DG.Tweening;
using Jalbelio.Achievements;
using Jalbelio.Base;
using Jalbelio.UI;
using Jalbelio.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower {
	public class TowerLayout : LanmeLia, IWeight, IPoolRelease {
        public string Slug = "unnamed_layout";
        public int weight = 100;
		public bool mayBeGroundFloor = false;
        public TowerType[] validTowerTypes = new TowerType[] { TowerType.Default, TowerType.Basement };
        public FloorStairPosition previousStairPosition;
		public FloorStairPosition myStairPosition;

		private List<Container> containersInThisLayout;

		// Use this for initialization
		void Start () {
			base.Start();
		}
		
        public int GetWeight()
        {
            return weight;
        }

        public void SetWeight(int newValue)
        {
            weight = newValue;
        }

        public string GetSplitTestResourceNameWeight()
        {
            // Example: a Slug of " Big_Hall " gives "tower_big_hall".
            return "tower_" + Slug.ToLower().Trim();
        }

        public List<Container> GetContainersInThisLayout()
        {
            // Built once from the child TowerContainerSlot components, keeping each distinct _slot
            // value once; afterwards the cached list is returned, so slots added or removed later
            // are not reflected.
            if (containersInThisLayout == null)
            {
                containersInThisLayout = new List<Container>();
                TowerContainerSlot[] allSlots = gameObject.GetComponentsInChildren<TowerContainerSlot>();
                foreach (TowerContainerSlot containerSlot in allSlots)
                {
                    if (!containersInThisLayout.Contains(containerSlot._slot))
                    {
                        containersInThisLayout.Add(containerSlot._slot);
                    }
                }
            }

            return containersInThisLayout;
        }
        
        public bool CanFitItem(TowerContainerInsertable towerItem)
        {
            // Unlike the container list, slots are searched fresh on every call; the method
            // returns true at the first slot the item fits and false when none fits or there are
            // no slots.
            TowerContainerSlot[] allSlots = gameObject.GetComponentsInChildren<TowerContainerSlot>();
            foreach (TowerContainerSlot containerSlot in allSlots)
            {
                if (towerItem.Fits(containerSlot))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsValidForTowerType(TowerType towerType)
        {
            // An empty validTowerTypes array makes every tower type invalid.
            for (int i = 0; i < validTowerTypes.Length; i++)
            {
                if (validTowerTypes[i] == towerType)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual void Init()
        {
			
        }

		public void ReleaseObject() {
			Recycle();
			PoolManager.ReleaseObject(gameObject);
		}

		protected virtual void Recycle() {
		}
    }
}
