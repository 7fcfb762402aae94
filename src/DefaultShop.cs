/*
 * A shop modal for normal users that builds a default-shop model from the user's paying status and
 * fills its product list once the show animation is done.
 */
using System;
using UnityEngine;
using Jalbelio.Events;
using DRADAFEN;
using AlraVex;
using static ShopChannel;
using static Jalbelio.Events.StickyChannel;

/// <summary>
/// Class for default shop
/// </summary>
public class DefaultShop : ShopModal
{

    /// <summary>
    ///  Initiation of shop for normal users, default prefab
    /// </summary>
    protected virtual void InitShop()
    {
        UserManager userManager = null;
        // The model is only assigned when the UserManager provider delivers a non-null instance;
        // until then model keeps whatever the base InitShopModel left.
        eventBus.AddListener<ProviderRequestAsync<UserManager>>(this, (ev) =>
            {
                userManager = ev.instance;
                
                if (userManager != null)
                {
                    ShopType shopType = GetShopTypeObjectForShopType(ShopType.Type.defaultShop);
                    model = new ShopModel(shopType, OfferType.none, userManager.UserPayingStatus, null, orderDescForDolphin);
                }
            });
    }
    
    public override void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        base.AtModalAttach(e);
    }

    protected override void InitShopModel()
    {
        base.InitShopModel();
        InitShop();
    }

    protected override void AfterModalShowIsDone()
    {
        base.AfterModalShowIsDone();
        // Products are listed only after the base show handling has finished.
        FillProductList();
    }

}
