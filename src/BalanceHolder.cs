using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Currencies;
using UnityEngine;

public class BalanceHolder : LanmeLia
{
    /// <summary>
    /// One balance view per currency, filled in by the prefab-attach callbacks; the piggy bank
    /// entry exists only when that module is enabled.
    /// </summary>
    protected Dictionary<CurrencyName, AlraVex.BaseCurrencyBalanceVM> currencyBalanceVMs = new Dictionary<CurrencyName, AlraVex.BaseCurrencyBalanceVM>();

    /// <summary>
    /// Add the Magic, Diamond and PiggyBank prefabs inside this prefab
    /// </summary>
    /// <param name="parent">Their parent container</param>
    /// <param name="shopModel">Shop model set on the info bubble click</param>
    /// <param name="infoButtonEnabled">If the info button should be enabled on the icons</param>
    /// <param name="otherModal">The other modal the bubble click was clicked</param>
    public void AddComponentsInHolders(GameObject parent, ShopModel shopModel, bool infoButtonEnabled, LanmeLia otherModal = null)
    {
        // The piggy bank slot is attached only when its module is present and enabled, so
        // PiggyBank may be absent from the dictionary.
        PiggyBankMHModule piggyBankModule = GetMHModule<PiggyBankMHModule>();
        bool isUsingPiggyBank = piggyBankModule != null && piggyBankModule.enabled.AsBool;

        // Add magic prefab inside the holder
        eventBus.Publish(new SlotChannel.AttachPrefab(
            "CurrencyBalance",
            "MagicBalancePrefab",
            "slot_magic",
            go =>
            {
                SetShopModelForHandler(go, shopModel, infoButtonEnabled, otherModal);
                // Dictionary.Add throws on a duplicate key, so calling this twice on the same
                // holder fails on the second Magic entry.
                currencyBalanceVMs.Add(CurrencyName.Magic, go.GetComponent<AlraVex.BaseCurrencyBalanceVM>());
            }, parent, false));

        // Add diamond prefab inside the holder
        eventBus.Publish(new SlotChannel.AttachPrefab(
            "CurrencyBalance",
            "DiamondBalancePrefab",
            "slot_diamonds",
            go =>
            {
                SetShopModelForHandler(go, shopModel, infoButtonEnabled, otherModal);
                currencyBalanceVMs.Add(CurrencyName.Diamonds, go.GetComponent<AlraVex.BaseCurrencyBalanceVM>());
            }, parent, false));

        // Add piggy bank prefab inside the holder
        if (isUsingPiggyBank)
        {
            eventBus.Publish(new SlotChannel.AttachPrefab(
                "CurrencyBalance",
                "PiggyBankPrefab",
                "slot_piggy_bank",
                go =>
                {
                    SetShopModelForHandler(go, shopModel, infoButtonEnabled, otherModal);
                    currencyBalanceVMs.Add(CurrencyName.PiggyBank, go.GetComponent<AlraVex.BaseCurrencyBalanceVM>());
                }, parent, false));
        }
    }

    /// <summary>
    /// Only reaches views already registered, so calling this before the attach callbacks run
    /// leaves later views with their own defaults.
    /// </summary>
    public void SetAdditionalOptions(bool enableRandomIconAnimationsPositions, int iconStep)
    {
        foreach (AlraVex.BaseCurrencyBalanceVM currencyBalanceVM in currencyBalanceVMs.Values)
        {
            currencyBalanceVM.SetIconRandomPositions(enableRandomIconAnimationsPositions);
            currencyBalanceVM.SetIconStep(iconStep);
        }
    }

    private void SetShopModelForHandler(GameObject go, ShopModel shopModel, bool infoButtonEnabled, LanmeLia otherModal)
    {
        CurrencyInfoBubbleClickHandler handler = go.GetComponentInChildren<CurrencyInfoBubbleClickHandler>();
        if (handler != null)
        {
            handler.SetComponents(shopModel, infoButtonEnabled, otherModal);
        }
    }

    /// <summary>
    /// Silently ignores a currency that has no view attached, such as PiggyBank when that module is
    /// off.
    /// </summary>
    public void ForceSetCurrentAmount(CurrencyName currency, int amount)
    {
        if (this.currencyBalanceVMs.ContainsKey(currency))
        {
            this.currencyBalanceVMs[currency].ForceSetCurrentAmount(amount);
        }
    }
}
