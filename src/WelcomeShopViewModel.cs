using UnityEngine;
using UnityEngine.Assertions;
using Jalbelio.Events;
using Jalbelio.Currencies;
using DRADAFEN;
using AlraVex;
using UnityEngine.UI;

public class WelcomeShopViewModel : MonoBehaviour
{
	public ShopModel shopModel;
	CurrencyPackage currencyPackageModel;
	bool alreadyPurchased = false;

	//model will be fetched from server, so we need to wait.
	bool stillLoading = true;

	/// <summary>
	/// The view is built before the purchase and modal-finished listeners are registered.
	/// </summary>
	public void AttachModel(ShopModel model) {
        shopModel = model;
		CreateProductView ();

        EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
        EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtModalFinished);
	}

	void CreateProductView()
	{
		// Every package overwrites currencyPackageModel and adds another button listener, so only
		// the last package is shown and bought.
		foreach(CurrencyPackage package in shopModel.GetPackages())
		{
			AddProductViewForPackage(package);
		}

	}

	void AddProductViewForPackage(CurrencyPackage package)
	{
		currencyPackageModel = package;

		Update_UI_ProductInfo ();
		// The buy button stays disabled until the package status callback clears loading, then the
		// price and quantity are refreshed.
		ShouldBeLoading (true);
		EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, (() => {
			ShouldBeLoading (false);
		})));

		// Buttons are looked up by child path, so renaming BuyBtn or MissOutBtn breaks this at
		// runtime.
		Button btnBuy = transform.Find("BuyBtn").GetComponent<Button>();
		btnBuy.onClick.AddListener(BuyProduct);

        Button btnMissOut = transform.Find("MissOutBtn").GetComponent<Button>();
		btnMissOut.onClick.AddListener(MissOut);
    }

    
	public void ShouldBeLoading(bool isLoading) {
		stillLoading = isLoading;
		transform.Find ("BuyBtn/Loading").gameObject.SetActive (isLoading);
		transform.Find ("BuyBtn").GetComponent<Button> ().enabled = !isLoading;
		transform.Find ("BuyBtn/Text").gameObject.SetActive (!isLoading);
		if(!isLoading)
			Update_UI_ProductInfo();
	}

	void Update_UI_ProductInfo() {
		Text price = transform.Find ("BuyBtn/Price").GetComponent<Text> ();
		price.text = currencyPackageModel.displayPrice;
		Text quantity = transform.Find ("WelcomePackageImage/CurrencyPackage/CurrencyQty").GetComponent<Text> ();
		quantity.text = currencyPackageModel.GetFirstProduct ().GetQuantity ().ToString ();
	}

    /// <summary>
    /// Taps are ignored while loading or while a purchase is in flight. The flag is cleared only by
    /// a failed purchase end.
    /// </summary>
    public void BuyProduct()
    {
    	if (stillLoading)
    		return;
		if (alreadyPurchased) {
			//no need to trigger 2 purchase at the same time
			return;
		}
		alreadyPurchased = true;
		EventBus.Instance.Publish(new IAPChannel.PurchaseStart(currencyPackageModel));
    }

    //send an event to liquidFeedback to make a currency animation and return magic to the bubble and diamonds to bottom BUT don't get the currency in the user bank
    void MissOut()
    {
    	switch(currencyPackageModel.currencyType)
    	{
    		case CurrencyName.Magic:
    			EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Magic>() );
    		break;

    		case CurrencyName.Diamonds:
				EventBus.Instance.Publish(new ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>() );
			break;

			default:
				throw new UnityException("Welcome package Missout : currency "+currencyPackageModel.currencyType+" not implemented");
    	}
    }

    void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
    {
    	//this listener is on the shop, so it receives all purchase, maybe from the usual shop. Ignore them !
    	GameObject iapIcon = transform.Find ("WelcomePackageImage/CurrencyPackage").gameObject;
    	// A notValid result is treated like success. The animation plays only when the ended
    	// package is this shop's own package.
    	if (e.package.IsStorePackage() && ( e.result == PurchaseResult.success || e.result == PurchaseResult.notValid) ) {
			if ( iapIcon != null && currencyPackageModel == e.package) {
				SetCurrencyAnimationPositionForItem(iapIcon);
			}
			//else nothing because user didn't start the purchase from this product
		} else {
			// Any non-store package or failed result re-enables buying, even when it came from
			// another shop.
			alreadyPurchased = false;//We can purchased again because this one failed
		}
    }

	void SetCurrencyAnimationPositionForItem(GameObject item)
	{
		Vector3 worldPosition = item.transform.position;

		// The animation starts at the icon's world position. The same two currencies are supported
		// as in MissOut.
		switch(currencyPackageModel.currencyType)
		{
			case CurrencyName.Magic:

    			EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Magic>(worldPosition));
			break;

			case CurrencyName.Diamonds:
				EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<Currency.Diamonds>(worldPosition));
			break;

			default:
				throw new UnityException("Welcome package purchase end : currency "+currencyPackageModel.currencyType+" not implemented");
		}
	}

    /// <summary>
    /// Listeners are dropped when the modal finishes, so later purchase events do not reach this
    /// view.
    /// </summary>
    void AtModalFinished(ShopChannel.ShopModalFinished e)
    {
    	RemoveListeners();
    }

    void RemoveListeners()
    {
    	EventBus.Instance.RemoveAllListeners(this);
    }

    void OnDestroy()
    {
    	RemoveListeners();
    }

}
