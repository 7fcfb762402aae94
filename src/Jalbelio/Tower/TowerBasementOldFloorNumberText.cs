/*
 * Writes the stored current round into the attached Text whenever Apply is called. On first use,
 * Init requests the tower storage from its sticky provider and caches the Text component.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    [RequireComponent(typeof(Text))]
    public class TowerBasementOldFloorNumberText : LanmeLia
    {
        PlayerStorageTowerBase towerStorage;
        Text myText;

        public void Apply()
        {
            Init();

            myText.text = towerStorage.RoundCurrent.ToString();
        }

        void Init()
        {
            if (towerStorage == null)
                EventBus.Instance.AddListener<ProviderRequestAsync<PlayerStorageTowerBase>>(this, delegate (ProviderRequestAsync<PlayerStorageTowerBase> e) {
                    towerStorage = e.instance;
                });

            if (myText == null)
                myText = GetComponent<Text>();
        }
    }
}
