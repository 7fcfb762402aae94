/*
 * Sets up the in-app purchase stack at app start according to shop_manager_type. AtStartApp picks
 * the shop manager for that type, creates the purchase manager, adds an upsale shop manager when
 * has_upsale_shop is set and creates the order ID history. GetProductProviders maps the same type
 * string to a fixed set of package providers. A type added to only one of the two switches ends
 * with either no shop manager or an exception.
 */
using AlraVex;
using Jalbelio;
using System;
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Diamonds;
using Jalbelio.Events;
using Jalbelio.Framework.Modules;
using Jalbelio.Upsale;
using UnityEngine;

[Serializable]
public class IAPMHModule : MHModule {

    AlraVex.IShopManager shopManager;
    PurchaseManager purchaseManager;
    UpsaleShopManager upsaleShopManager;
    OrderIDHistoryManager orderIdHistory;
    
	/// <summary>
	/// Defaults: the type is "magic" and both flags are off.
	/// </summary>
	public MHModuleProperty shop_manager_type = new MHModuleProperty("shop_manager_type", "magic");
    public MHModuleProperty has_convert_during_round = new MHModuleProperty("has_convert_during_round", false);
    public MHModuleProperty has_upsale_shop = new MHModuleProperty("has_upsale_shop", false);

    public override void AtStartApp()
    {
        // An unknown type string matches no case and leaves shopManager null, which is only logged
        // below, while "versus" throws.
        switch (shop_manager_type.AsString)
        {
            case "magic":
                shopManager = new AlraVex.MagicShopManager();
                break;
            case "versus":
                throw new UnityException("versus is no longer supported!");
            case "magic_and_diamonds":
            case "cha1_magic_and_diamonds":
                // has_convert_during_round is passed only to this manager.
                shopManager = new DiamondShopManager(has_convert_during_round.AsBool);
                break;
            case "magic_tower":
            case "magic_bistro":
                // magic_tower and magic_bistro share one shop manager and differ only in their
                // product providers.
                shopManager = new TowerMagicShopManager();
                break;
        }

        if (shopManager == null)
        {
            UnityEngine.Debug.LogError("There is an IAPMHModule but no shopManager");
        }

        purchaseManager = new PurchaseManager();
        if (purchaseManager==null)
        {
            throw new UnityException("Could not create PurchaseManager!");
        }

        // The null check keeps an existing upsale manager if AtStartApp runs again.
        if (has_upsale_shop.AsBool && upsaleShopManager == null)
        {
            upsaleShopManager = new UpsaleShopManager(this);
        }
        
        orderIdHistory = new OrderIDHistoryManager();
        Logger.Info(orderIdHistory.ToString());
    }

    public IProductProvider[] GetProductProviders()
    {
        switch (shop_manager_type.AsString)
        {
            case "magic":
                return new IProductProvider[]{DefaultMagicPackages.Instance};

            case "versus":
                throw new UnityException("versus is no longer supported!");

            case "magic_and_diamonds":
                return new IProductProvider[]{DefaultDiamondPackages.Instance, WelcomeDiamondPackages.Instance, NarrowLossShopPackage.Instance, DefaultPiggyBankPackages.Instance};
            
            case "magic_tower":
                return new IProductProvider[]{WelcomeMagicPackages.Instance, TowerSplittestPackages.Instance, Jalbelio.Tower.Basement.IAP.DefaultPowerPackages.Instance, DefaultReshufflePackages.Instance};

            case "cha1_magic_and_diamonds":
                return new IProductProvider[]{WelcomeMagicPackages.Instance, WelcomeDiamondPackages.Instance, DefaultDiamondPackages.Instance, NarrowLossShopPackage.Instance, DefaultPiggyBankPackages.Instance, Jalbelio.Leaderboard.IAP.DefaultKeepMultiplierPackages.Instance};
            
            case "magic_bistro":
                return new IProductProvider[]{WelcomeMagicPackages.Instance, BistroSplitTestPackages.Instance};
            
            default:
                // Unlike AtStartApp, which only logs, an unknown type throws here.
                throw new UnityException("Unknown shop manager type when getting product providers!");
        }
    }
}
