/*
 * Opens the zero-magic shop. InitShopModel registers a listener that builds the zero-shop model
 * when the user manager arrives. Once the modal finishes showing, the product list is filled.
 */
using UnityEngine;
using DRADAFEN;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using Jalbelio.Sound;
using Jalbelio.TelvoZo;
using AlraVex;
 
public class ZeroMagicShopModal : ShopModal
{
	void InitShop() {
		UserManager userManager = null;
        EventBus.Instance.AddListener(this, (ProviderRequestAsync<UserManager> ev) => {
	        userManager = ev.instance ;
			if( userManager != null ) {
				ShopType shopType = GetShopTypeObjectForShopType (ShopType.Type.zeroShop);
				// The model is assigned inside the callback, so it stays unset until the user
				// manager is provided. The modal's orderDescForDolphin value is passed into the
				// model.
				model = new ShopModel(shopType, OfferType.none, userManager.UserPayingStatus, null, orderDescForDolphin);
			}
        });
	}

    public override void AtModalAttach(Jalbelio.Events.ModalChannel.AtModalAttach e)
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
        FillProductList();
    }
}
