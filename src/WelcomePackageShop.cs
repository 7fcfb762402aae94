/*
 * Shows the welcome package shop once, and only to users whose lifetime from MHSessionID is less
 * than 2. Player prefs record that it was shown after the modal finishes opening. InitShopModel
 * adds a user manager listener and then builds the shop model, but only if the manager is already
 * set by then. AfterModalShowIsDone hands the model to the child WelcomeShopViewModel and throws
 * if there is no model.
 */
using UnityEngine;
using DRADAFEN;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Base;
using Jalbelio.Sound;
using Jalbelio.TelvoZo;
using AlraVex;

public class WelcomePackageShop : ShopModal
{
	/// <summary>
	/// This is the player prefs key. It reads as false when it was never set, so a fresh install
	/// counts as not shown.
	/// </summary>
	static string alreadyShownWelcomeShop = "alreadyShownWelcomeShopKey";

	WelcomeShopViewModel welcomeViewModel;

	UserManager userManager;

	public static bool CanShowWelcomeShop()
	{
		bool canShow = false;

		if(WasWelcomeShopModalShown() == false) {
			if (MHSessionID.GetUserLifetime() < 2)
				canShow = true;
		}

		return canShow;
	}

	public static bool WasWelcomeShopModalShown()
	{
		bool wasShown = MHPlayerPrefs.GetPref(alreadyShownWelcomeShop, false);
		return wasShown;
	}

	public static void SetWelcomeShopModalShown(bool wasShown)
	{
		MHPlayerPrefs.SetPref(alreadyShownWelcomeShop, wasShown);
	}

    void InitShop()
    {
        EventBus.Instance.AddListener(this, (ProviderRequestAsync<UserManager> ev) => {
	        userManager = ev.instance ;
        });

        if( userManager != null ) {
		    ShopType shopType = GetShopTypeObjectForShopType (ShopType.Type.welcomeShop);
		    model = new ShopModel(shopType, OfferType.none, userManager.UserPayingStatus, null, true);
		}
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
		welcomeViewModel = gameObject.GetComponentInChildren<WelcomeShopViewModel>();
		if (model == null) {
			throw new UnityException("Welcome package shop shown without shop model! Did you forget to override InitShopModel ?");
		}
		welcomeViewModel.AttachModel(model);
		// The flag is written only after the model is attached. A show that throws above leaves
		// the shop eligible to show again.
		SetWelcomeShopModalShown(true);
	}

	protected override void OnDestroy()
	{
		// Removes every listener this modal registered, including the user manager listener added
		// in InitShop.
		EventBus.Instance.RemoveAllListeners (this);
	}

}
