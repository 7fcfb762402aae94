/*
 * Builds one product view for each currency package in the tower shop. Each view is spawned from a
 * pooled prefab under this transform and paired with one of the animation prefabs in
 * shopProductAnimationPrefabs. The view is returned inactive. The empty override at the end turns
 * off the currency tapping animation.
 */
using UnityEngine;

using Jalbelio;
using Jalbelio.Base;
using Jalbelio.Sound;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Currencies;
 
using DRADAFEN;
using AlraVex;
 
public class TowerShopViewModel : ShopViewModel
{
	public GameObject[] shopProductAnimationPrefabs;
	
	public override void AttachModel(ShopModel model){
		base.AttachModel(model);
	}

	protected override GameObject AddProductViewForPackage(CurrencyPackage package, int packageIndex,int packageSpriteIndex)
	{
		GameObject newProductModelView = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("ShopModals","ShopProductPrefab"));
		newProductModelView.gameObject.transform.SetParent(transform);
        newProductModelView.name = "ShopProductPrefab " + package.GetSku();
		GameObjectHelper.ResetLocalPositionScaleRotation(newProductModelView);
		
		TowerCurrencyPackageVM currentView = newProductModelView.GetComponent<TowerCurrencyPackageVM>();
		currentView.AttachPackage(package);

		// setting package sprite index later - to take into account the potential reverse order
		int productSpriteIndex = packageSpriteIndex;
		// For dolphin payers with descending order, the index is mirrored. With 5 prefabs, sprite
		// index 0 becomes 4 and index 4 becomes 0.
		if(model.orderDescForDolphin && model.GetUserPayingStatus() == PayingStatus.dolphin){
			productSpriteIndex = shopProductAnimationPrefabs.Length -1 - packageSpriteIndex;
		}
		// An index outside the array is logged as an error and clamped to the last prefab. For
		// example, sprite index 7 with 5 prefabs uses index 4.
		if(productSpriteIndex < 0 || productSpriteIndex >= shopProductAnimationPrefabs.Length){
			Debug.LogError("Not enough product animation prefabs!");
			productSpriteIndex = shopProductAnimationPrefabs.Length -1;
		}

		currentView.SetUI(productSpriteIndex);
		currentView.SetProductAnimationPrefab(shopProductAnimationPrefabs[productSpriteIndex].name);

		// Only the last package in the model hides its separator line.
		currentView.HideSeparatorLine((packageIndex == model.GetNumberOfPackages() - 1));
		currentView.EnableTagOnProduct(package.GetTags());
		newProductModelView.SetActive(false);

		return newProductModelView;

	}

	protected override void SetCurrencyAnimationPositionForItem<T>(GameObject item, bool isDailyFree = false)
	{
		// no currency tapping animation
		return;
	}
}
