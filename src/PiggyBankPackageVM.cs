/*
 * Package view for the piggy bank that picks its product from the stored quantity and labels the
 * currency in singular or plural form.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Currencies;
using Jalbelio.Navigation;
using static ShopChannel;
using static Jalbelio.Events.StickyChannel;
using DG.Tweening;
using AlraVex;

public class PiggyBankPackageVM : CurrencyPackageVM
{
    public Text currencyName;

    private PiggyBankStorageBase storage;

    protected override void MySpecialInit()
    {
        base.MySpecialInit();
        if (storage == null)
        {
            eventBus.AddListener<ProviderRequestAsync<PiggyBankStorageBase>>(this, e =>
            {
                storage = e.instance;
            });
        }
        // storage must already be set at this point; a provider callback that runs later does not
        // reach this line.
        SetProductBasedOnQuantity(storage.PiggyBankQuantity);

        if (currencyName != null) {
            // Singular only for a quantity of exactly 1; 0 and every other amount use the plural
            // label.
            currencyName.text = Currency.GetCurrencyLabel(CurrencyName.PiggyBank, storage.PiggyBankQuantity == 1 ? false : true);
        }
    }
}
