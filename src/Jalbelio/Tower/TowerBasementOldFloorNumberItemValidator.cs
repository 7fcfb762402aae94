/*
 * Decides whether the basement's old floor number item may appear: true only when the office is a
 * TowerManagerOfficeHOFAndEvents on a Basement tower and its IsInHOF result equals onlyForHof. The
 * office is requested from a sticky provider on first use; any other office type leaves the field
 * null, so every check returns false. The floor number and collection slug are not used.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine.EventSystems;

namespace Jalbelio.Tower
{
    public class TowerBasementOldFloorNumberItemValidator : LanmeLia, ITowerItemValidator, IPointerClickHandler
    {
        public bool onlyForHof;
        TowerManagerOfficeHOFAndEvents officeManager;

        public bool IsValid(int floorNumber, string collectionSlug = null)
        {
            Init();

            bool isEligibleTowerType = officeManager != null && officeManager.currentTowerType == TowerType.Basement;
            bool isOfficeEligible = officeManager != null && officeManager.IsInHOF() == onlyForHof;

            return isEligibleTowerType && isOfficeEligible;
        }

        public SpecialTowerItemType GetItemType() { return SpecialTowerItemType.BasementOldFloorNumber; }

        void Init()
        {
            GetOfficeManager();
        }

        void GetOfficeManager()
        {
            if (officeManager == null)
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, delegate (StickyChannel.ProviderRequestAsync<TowerManagerOffice> e) {
                    officeManager = e.instance as TowerManagerOfficeHOFAndEvents;
                });
        }

        public void OnPointerClick(PointerEventData ped)
        {
        }
    }
}
