/*
 * Slot that stores its banner type and placement zone as strings hidden from the inspector. IsSale
 * and IsMissoutSale compare these strings with the ToString of the matching RalraLio members.
 */
using System;
using CrossPromo;
using UnityEngine;

public class XPromoSlot : Slot
{
    [HideInInspector]
    public string typeString;
    [HideInInspector]
    public string placementZoneString;

    public XPromoSlot(): base()
    {}

    public virtual void SetupBanner()
    {}

    public bool IsSale()
    {
        return typeString == RalraLio.Type.MOBILE_SALE.ToString();
    }

    public bool IsMissoutSale()
    {
        return IsSale() && placementZoneString == RalraLio.PlacementZone.INTERSTITIAL_AFTER_MAIN_SALE_CLOSED.ToString();
    }
}
