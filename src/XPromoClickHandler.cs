/*
 * Handles a tap on a promo element. It first reports onClick. A closeModal zone inside an
 * interstitial modal then closes that modal and stops. Otherwise it opens the installed app, or
 * its store page with a referral string. The zone's target fields take precedence over the
 * banner's whenever a zone is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using CrossPromo;

public class XPromoClickHandler : MonoBehaviour, IPointerClickHandler
{
  public RalraLio.PlacementZone placementZone;
  public Banner banner;
  public MHBannerVersion version;
  public MHBannerVersionZone zone;
  public ZoneTextPressed zoneTextPressed;
  public RalraLioCallback callbacks;
  public bool hasAppInstalled;

  public void OnPointerClick(PointerEventData data)
  {
    XpromoClicked();
  }

  protected virtual void XpromoClicked()
  {
    // The close-and-return path is reached only when onClick is set; without onClick, the tap
    // always goes on to open the app or store.
    if (callbacks != null && callbacks.onClick != null)
    {
      callbacks.onClick(banner, version, zone, zoneTextPressed);

      XPromoInterstitialModal modal = GetComponentInParent<XPromoInterstitialModal>();
      if (zone != null && zone.closeModal && modal != null)
      {
	modal.AtModalClickClose(new Jalbelio.Events.ModalChannel.AtModalTouchClose(false));
	return;
      }
    }
    if (hasAppInstalled)
    {
      if (zone == null)
      {
	BannerNativeHelper.OpenApplicationOnDevice(banner.bundle_id);
      }
      else
      {
	BannerNativeHelper.OpenApplicationOnDevice(zone.bundle_id);
      }
    }
    else if (zone == null)
    {
      BannerNativeHelper.OpenApplicationStorePage(banner.bundle_id, banner.ios_app_id, banner.url, getReferral(banner.bundle_id));
    }
    else
    {
      BannerNativeHelper.OpenApplicationStorePage(zone.bundle_id, zone.ios_app_id, zone.url, getReferral(zone.bundle_id));
    }
  }

  /// <summary>
  /// Joins b, v, p, z, s_app and t_app pairs with "&amp;", then escapes the whole string. With slug
  /// "x" and no version, placement or zone, it starts "b=x&amp;v=&amp;p=unknown&amp;z=&amp;", and
  /// escaping turns "&amp;" into %26 and "=" into %3D.
  /// </summary>
  private string getReferral(string target_app)
  {
    List<string> codes = new List<string>();
    codes.Add("b=" + banner.slug);
    if (version != null)
    {
      codes.Add("v=" + version.slug);
    }
    else
    {
      codes.Add("v=");
    }
    if (placementZone !=null)
    {
      codes.Add("p=" + placementZone.Name);
    }
    else
    {
      codes.Add("p=unknown");
    }
    if (zone != null)
    {
      codes.Add("z=" + zone.name);
    }
    else
    {
      codes.Add("z=");
    }
    codes.Add("s_app=" + ConfigManager.ConfigMain.Bundle_identifier);
    codes.Add("t_app=" + target_app);
    return System.Uri.EscapeDataString(string.Join("&",codes.ToArray()));
  }
}
