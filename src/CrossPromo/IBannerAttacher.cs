/*
 * Contract for attaching banners to a slot. Setup takes the parent and slot objects, the slot
 * name, the banner list, a placement zone and callbacks, while Show, Hide and Release take no
 * arguments.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CrossPromo
{
    public interface IBannerAttacher
    {
        void Setup (GameObject parentBannerGO, GameObject slotGO, string slotName, List<Banner> banners, RalraLio.PlacementZone placementZone, RalraLioCallback callbacks);

        void Show ();

        void Hide ();

        void Release ();
    }
}
