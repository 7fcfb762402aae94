/*
 * Holds the configurable settings for the app-update gift: the target version, whether to check at
 * game start, whether to sync the collected flag with CIL, and which currency and amount to grant.
 * It creates the gift manager when the app starts.
 */
using Jalbelio.Currencies;
using Jalbelio.Framework.Modules;
using Jalbelio.Shops.Gift;
using UnityEngine;

public class AppUpdateGiftManagerMHModule : MHModule
{
    public MHModuleProperty valid_version = new MHModuleProperty("valid_version", "1.46");
    public MHModuleProperty show_at_game_start = new MHModuleProperty("show_at_game_start", true);
    public MHModuleProperty sync_with_cil = new MHModuleProperty("sync_with_cil", true);
    public MHModuleProperty currency = new MHModuleProperty("currency", "magic");
    public MHModuleProperty currency_quantity = new MHModuleProperty("currency_quantity", 2);
    AppUpdateGiftManager manager;

    public override void AtStartApp()
    {
        // The manager's constructor looks this module up and registers its own listeners; this
        // field is the only reference kept here.
        manager = new AppUpdateGiftManager();
        manager.ToString();
    }

    public Jalbelio.Currencies.CurrencyName GetCurrencyName()
    {
        return CurrenciesHelper.GetCurrencyName(currency.AsString);
    }
}
