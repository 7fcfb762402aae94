/*
 * Listens for attach events and, when newly attached content exposes a child slot whose labels
 * share one with a configured prefab's labels, publishes a request to attach that prefab into that
 * slot. The prefab is loaded from featureSlug and prefabSlug on the first event and kept for later
 * events. Subclasses can veto the attach through shouldAttach or replace the request step.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;

namespace AlraVex
{
    public class SlotWatcher : LanmeLia
    {
        public string featureSlug;
        public string prefabSlug;

        protected Insertable prefabToAutoInstantiate;
        // Use this for initialization
        void Start()
        {
            base.Start();
            eventBus.AddListener<SlotChannel.AfterAttach>(this, AtAfterAttach);//SlotChannel.AfterAttach can be risky, depends on loading order.
        }
        protected virtual void AtAfterAttach(SlotChannel.AfterAttach e)
        {
            if (prefabToAutoInstantiate == null)
            {
                prefabToAutoInstantiate = ResourceLoader.LoadPrefab(featureSlug, prefabSlug).GetComponent<Insertable>();
            }

            Insertable insert = prefabToAutoInstantiate.GetComponent<Insertable>();
            // HasSlotFor returns the first child slot whose labels share a string with the
            // prefab's labels, or null when none does.
            Slot slot = e.HasSlotFor(insert);

            if (slot != null && shouldAttach(slot))
            {
                AtAfterAttachMyWatchedSLot(slot);
            }
        }

        protected virtual bool shouldAttach(Slot watchedSlotLabel)
        {
            return true;
        }

        protected virtual void AtAfterAttachMyWatchedSLot(Slot watchedSlotLabel)
        {
            if (prefabToAutoInstantiate != null)
            {
                // The request names the slot by its first label, so the receiving slot lookup
                // matches on that label alone.
                eventBus.Publish(new SlotChannel.AttachPrefab(prefabToAutoInstantiate, watchedSlotLabel.labels[0]));
            }
        }

        void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
