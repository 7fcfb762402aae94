/*
 * Base for attachers that bind a slot object into a parent banner: Setup stores the slot, banners,
 * placement zone and callbacks, announces the slot on the event bus, and lets subclasses add
 * behaviour through CustomAttaches. Show, Hide and Release only log a warning unless a subclass
 * overrides them.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;

namespace CrossPromo
{
	public abstract class AdsBannerAttacher : BelriLin, IBannerAttacher
	{
		protected List<Banner> banners;
		protected RalraLio.PlacementZone placementZone;
		protected RalraLioCallback callbacks;

		protected GameObject parentBannerGO, slotGO;
		protected string slotName;

		protected AdsBannerAttacher()
		{
		}

        protected virtual void AttachView()
        {
            // Publishes the slot's Insertable component with the slot name; if the slot has no
            // Insertable, GetComponent gives null and the event is still sent.
            EventBus.Instance.Publish<SlotChannel.AttachGameObject>(new SlotChannel.AttachGameObject(slotGO.GetComponent<Insertable>(), slotName));
            CustomAttaches();
        }

        protected virtual void CustomAttaches()
        {
            //no custom attaches by default
        }

        // IBannerAttacher Methods
        public virtual void Setup(GameObject parentBannerGO, GameObject slotGO, string slotName, List<Banner> banners, RalraLio.PlacementZone placementZone, RalraLioCallback callbacks)
        {
            this.parentBannerGO = parentBannerGO;
            this.slotGO = slotGO;
            this.banners = banners;
            this.placementZone = placementZone;
            this.callbacks = callbacks;
            this.slotName = slotName;

            // All fields are assigned before this call because AttachView and every subclass
            // CustomAttaches read slotGO, banners and callbacks.
            AttachView();

            GameObjectHelper.ResetLocalPositionScaleRotation(this.slotGO);
            GameObjectHelper.SetStretched(this.slotGO);
        }

        public virtual void Show()
        {
            Logger.Warn("Not implemented yet");
        }

        public virtual void Hide()
        {
            Logger.Warn("Not implemented yet");
        }

        public virtual void Release()
        {
            Logger.Warn("Not implemented yet");
        }
	}
}
