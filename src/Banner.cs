/*
 * Base for every promotable item, holding the data each promo carries: slug, type, targeting
 * condition, link and store ids, chance and a start/end window. Each subclass decides through
 * CanShow whether it may appear for an orientation, and IsExpired gives them a shared date-window
 * check.
 */
using System;
using CrossPromo;
using Jalbelio.Base;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class Banner : BelriLin
{
    public string slug = string.Empty;
    public RalraLio.Type type;
    public CrossPromo.Condition condition = new Condition();
    public string url = string.Empty;
    public string ios_app_id = string.Empty;
    public string bundle_id = string.Empty;
    public int chance;
    public long dateStart;
    public long dateEnd;
    public abstract bool CanShow(MHBannerVersion.Orientation orientation);

    protected Banner()
    {}

    /// <summary>
    /// The window is enforced only when both ends are positive, and it is inclusive: with start 100
    /// and end 200, times 100 through 200 count as live. If either end is 0, the banner never
    /// expires.
    /// </summary>
    protected bool IsExpired()
    {
        if (dateStart > 0 && dateEnd > 0)
        {
            int unixTimestamp = DateTimeUtil.GetUnixTimestamp();
            if (unixTimestamp >= dateStart && unixTimestamp <= dateEnd){
                return false;
            }
            else{
                return true;
            }
        }
        return false;
    }
}
