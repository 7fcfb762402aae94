using System;
using UnityEngine;
using DRADAFEN;
using Jalbelio.Base;
using Jalbelio.Currencies;
using Jalbelio.Events;
using static ShopChannel;

/// Shop manager for the magic related shops
public class MagicSimpleShopManager : BelriLin, AlraVex.IShopManager {
	protected ShopModel lastOpenedShop;

	/// <summary>
	/// Same registration order as MagicShopManager: listeners first, then it is published as the
	/// IShopManager provider.
	/// </summary>
	public MagicSimpleShopManager() : base() {
		AttachListeners();
		EventBus.Instance.Publish(new Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.IShopManager>(this));
	}

	/// Whether a convert shop can be opened during a round
	public bool CanOpenConvertShopDuringRound() {
		return false;
	}

	/// Gets the last opened shop model
	public ShopModel GetLastOpenedShop() {
		return lastOpenedShop;
	}

	/// Gets the shop type based on magic and possibly other things
	public virtual ShopType GetValidShopToOpen() {
		// Always the default shop, whatever the user's magic.
		return ShopType.defaultShop;
	}

	/// Gets the shop type for a type
	public ShopType GetShopForType(ShopType.Type type) {
		// Only defaultShop is mapped; every other type throws.
		switch (type) {
		case ShopType.Type.defaultShop: return ShopType.defaultShop;
		default: throw new UnityException(type.ToString() + " shop type not implemented in GetShopForType!");
		}
	}

	protected virtual void AttachListeners() {
		EventBus.Instance.AddListener<ShopChannel.ShopModalOpened>(this, AtShopOpened);
		EventBus.Instance.AddListener<ShopChannel.ShopModalFinished>(this, AtShopFinished);
		EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoSaleOpened>(this, AtXpromoLogEvent);
	}

	/// <summary>
	/// Shop opens and cross-promo sale opens both overwrite the last opened shop. These handlers
	/// are private, unlike MagicShopManager's.
	/// </summary>
	private void AtShopOpened(ShopChannel.ShopModalOpened e) {
		lastOpenedShop = e.shopModel;
	}

	private void AtShopFinished(ShopChannel.ShopModalFinished e) {
	}

	private void AtXpromoLogEvent(Jalbelio.Events.XPromoChannel.XPromoSaleOpened e) {
		lastOpenedShop = e.shopModel;
	}
}
