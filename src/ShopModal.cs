/*
 * Drives a shop modal through its modal lifecycle events and wires it to the event bus. Attach
 * sets the title and requests package status, which sets packagesLoaded when the callback runs.
 * Show lets a subclass build the model, and the in-animation end starts a coroutine that attaches
 * slot prefabs, publishes ShopModalOpened and enables closing. canClose gates closing: purchase or
 * ad starts clear it, failed purchases and non-closing animations restore it. FinishModal removes
 * every listener, publishes ShopModalFinished and finishes the view. FillProductList polls every
 * 0.3 seconds until the product list or a fallback can be attached.
 */
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Modals;
using static Jalbelio.Events.ModalChannel;
using Jalbelio.Currencies;
using System.Collections;
using Jalbelio;
using DG.Tweening;
using DRADAFEN;

public class ShopModal : LanmeLia, IModalEventListener
{
	/// <summary>
	/// Set from the attach event. Every show or hide of the close button goes through it, so
	/// AtModalAttach must run before the other lifecycle handlers.
	/// </summary>
	[HideInInspector]
	public ModalViewModel myModalView;

	/// <summary>
	/// Localisation key for the ribbon title. It is applied only when the child
	/// TitleRibbon/RibbonText exists.
	/// </summary>
	public string titlei18nKey = "GET_MAGIC";

	public ShopType shopType;

	public bool hasInfoBubble = true;

	public bool hasBalance = true;

	public GameObject shopBlocker;

	public bool hasConversionSlider = false;

	/// <summary>
	/// Assigned in the slider attach callback and null until then, which is why the close handler
	/// checks both the flag and this field.
	/// </summary>
	protected GameObject conversionSlider = null;

	/// <summary>
	/// A subclass override of InitShopModel must assign this. Several methods dereference it
	/// without a null check.
	/// </summary>
	protected ShopModel model;

	public bool orderDescForDolphin = true;

	/// <summary>
	/// Set by a successful or notValid purchase end, and passed on to ShopModalFinished.
	/// </summary>
	protected bool purchased = false;

	protected bool infoBubbleIsOpened = false;

	public bool hasNoInternetFallback = false;

	/// <summary>
	/// Prevents the fallback list from being attached again on every poll. It is reset when the
	/// real product list prefab is attached.
	/// </summary>
	protected bool hasNoInternetFallbackAttached = false;

	public bool closeAtPurchase = false;

	protected bool packagesLoaded = false;

	/// <summary>
	/// False until AfterModalShowIsDone runs. Close clicks are ignored while it is false.
	/// </summary>
	protected bool canClose = false;

	/// <summary>
	/// Repeating DOTween sequence that calls FillProductListDelayed. It is killed before being
	/// replaced or stopped.
	/// </summary>
	protected Sequence fillProductListSequence;

	protected IShopListVM viewModel;

	#region attach

	/// <summary>
	/// Virtual so subclasses can extend it. An override that skips the base call loses the title,
	/// the game-finished listener and the package-status request.
	/// </summary>
	public virtual void AtModalAttach(AtModalAttach e)
	{
		myModalView = e.modalViewModel;

		EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, AtTheGameHasFinished);

		myModalView.ShowCloseButton();

		Transform title = transform.Find("TitleRibbon/RibbonText");
		if (title != null)
		{
			title.GetComponent<UnityEngine.UI.Text>().text = Language.Get(titlei18nKey);
		}

		// packagesLoaded stays false unless this callback is invoked, and then loadFailed is true
		// in both the opened and the finished events.
		EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () => { packagesLoaded = true; }));
	}

	#endregion attach

	#region show

	public void AtModalShow(AtModalShow e)
	{
		InitShopModel();
	}

	/// <summary>
	/// Each yield waits one frame. The info bubble is requested one frame after the start and the
	/// balance holder one frame later. The opened event, close enabling and the purchase listeners
	/// follow in that same frame.
	/// </summary>
	IEnumerator ShowModal()
	{
		yield return null;
		if (hasInfoBubble)
		{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "InfoBubble", "slot_info_bubble", (go) =>
			{
				InfoBubbleClickHandler infoBubbleVM = go.GetComponentInChildren<InfoBubbleClickHandler>();
				if (infoBubbleVM != null)
				{
					infoBubbleVM.SetParentShop(model);
				}
			}, gameObject));
		}
		if (hasBalance)
		{
			yield return null;
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance", (go) => 
			{
				Transform title = go.transform.Find("ConversionText");
				if (title != null)
				{
					title.gameObject.SetActive(hasConversionSlider);
				}
				var balanceVH = go.GetComponent<BalanceHolder>();
				if (balanceVH != null)
				{
					balanceVH.AddComponentsInHolders(gameObject, model, false);
				}
				else
				{
					// A balance prefab without a BalanceHolder is treated as a setup error and
					// throws inside the callback.
					throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
				}
			}, gameObject));
		}
		if (hasConversionSlider)
		{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "ConversionSlider", "slot_convert_slider", (go) => 
			{ 
				conversionSlider = go;
			}, gameObject));
		}
		SendShopModalOpenedEvent();
		AfterModalShowIsDone();

		// These listeners are registered only at the end of the show coroutine.
		EventBus.Instance.AddListener<IAPChannel.PurchaseStart>(this, AtPurchaseStart);
		EventBus.Instance.AddListener<Jalbelio.AdsFree.RewardedAdChannel.WatchStart>(this, AtWatchStart);
		EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
		EventBus.Instance.AddListener<ShopChannel.BalanceInfoBubbleOpened>(this, EnableBlocker);
	}

	void EnableBlocker(ShopChannel.BalanceInfoBubbleOpened e)
	{
		infoBubbleIsOpened = e.bubbleOpened;
		if (shopBlocker != null)
		{
			shopBlocker.SetActive(e.bubbleOpened);
		}
	}

	public void OnShopBlockerClick()
	{
		EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
	}

	/// <summary>
	/// Empty in the base class. Subclasses assign model here before the show coroutine and
	/// PopulateShopListVM use it.
	/// </summary>
	protected virtual void InitShopModel()
	{
	}

	protected void SendShopModalOpenedEvent()
	{
		// HasPackages may fetch packages again from CurrencyAssets when the list is empty, so this
		// call can have that side effect.
		EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(model, transform.parent, (!packagesLoaded || !model.HasPackages())));
	}

	protected virtual void AfterModalShowIsDone()
	{
		myModalView.ShowCloseButton();
		canClose = true;
	}

	#endregion show

	#region close

	public void AtModalClickOverlay(AtModalClickOverlay e)
	{

	}

	/// <summary>
	/// Checks run in this order. A click is ignored while closing is disabled, and an open info
	/// bubble consumes it. With no purchase and a shop type other than narrowLoss, an after-shop
	/// interstitial is tried first, and the modal finishes when that interstitial closes or fails
	/// to show. Every other path finishes the modal at once.
	/// </summary>
	public void AtModalClickClose(AtModalTouchClose e)
	{
		if (!canClose)
		{
			return;
		}
		if (infoBubbleIsOpened)
		{
			EventBus.Instance.Publish(new ShopChannel.ShopBlockerPressed());
			return;
		}

		if (!purchased)
		{
			if (shopType != ShopType.narrowLoss && CrossPromo.MHCrossPromo.GetInstance().HasAnyValidInterstitials(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_SHOP_CLOSED))
			{
				if (hasConversionSlider && conversionSlider != null)
				{
					// Stops the slider's animations before the interstitial is shown.
					conversionSlider.GetComponentInChildren<Jalbelio.Currencies.Converters.ConversionSliderVM>().StopAnimations();
				}

				// Added before the show call, so the modal finishes when the interstitial closes.
				EventBus.Instance.AddListener<Jalbelio.Events.XPromoChannel.XPromoClosed>(this, delegate (Jalbelio.Events.XPromoChannel.XPromoClosed xpromoEvent)
				{
					FinishModal(purchased);
				});

				bool show = CrossPromo.MHCrossPromo.GetInstance().ShowAnyInterstitialType(CrossPromo.RalraLio.PlacementZone.INTERSTITIAL_AFTER_SHOP_CLOSED);
				if (!show)
				{
					FinishModal(purchased);
				}
			}
			else
			{
				FinishModal(purchased);
			}
		}
		else
		{
			FinishModal(purchased);
		}
	}

	public void AtModalHide(AtModalHide e)
	{
		canClose = false;
		myModalView.HideCloseButton();
	}

	public void AtModalDetach(AtModalDetach e)
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	#endregion close

	public void AtTheGameHasFinished(GameChannel.TheGameHasFinished e)
	{
	}

	/// <summary>
	/// A success or notValid result counts as a purchase. With no balance display and
	/// closeAtPurchase set, the modal finishes at once; otherwise it waits for a currency animation
	/// event. Any other result restores closing.
	/// </summary>
	protected virtual void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
	{
		if ((e != null && e.result == PurchaseResult.success) || e.result == PurchaseResult.notValid)
		{
			purchased = true;
			if (!hasBalance && closeAtPurchase)
			{
				FinishModal(true);
			}
		}
		else
		{
			purchased = false;
			canClose = true;
			myModalView.ShowCloseButton();
		}
	}

	protected virtual void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic> e)
	{
		if (e.closeModal)
		{
			FinishModal(true);
		}
		else
		{
			canClose = true;
			myModalView.ShowCloseButton();

		}
		
	}

	/// <summary>
	/// Unlike the Magic handler, this one also finishes the modal when there is no conversion
	/// slider, even if closeModal is false.
	/// </summary>
	void AtDiamondsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Diamonds> e)
	{
		if (e.closeModal || !hasConversionSlider)
		{
			FinishModal(true);
		}
		else
		{
			canClose = true;
			myModalView.ShowCloseButton();
		}
	}

	/// <summary>
	/// Listeners are removed before publishing, so handlers on this modal do not run during
	/// finishing. Each step has its own try block, so a failing publish still lets the view finish.
	/// </summary>
	protected void FinishModal(bool purchased)
	{
		canClose = false;
		EventBus.Instance.RemoveAllListeners(this);
		try
		{
			EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(model, purchased, (!packagesLoaded || !model.HasPackages())));
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}

		try
		{
			myModalView.Finish();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
		
	}

	#region modal enter/exit

	/// <summary>
	/// Removes every listener this modal owns, including the game-finished listener added at
	/// attach.
	/// </summary>
	public void AtModalEnter(AtModalEnter e)
	{
		EventBus.Instance.RemoveAllListeners(this);
	}

	public void AtModalExit(AtModalExit e)
	{
		canClose = false;
		myModalView.HideCloseButton();
    }

	/// <summary>
	/// Registers the currency animation handlers before the show coroutine starts.
	/// </summary>
	public virtual void AtModalInAnimationFinished(AtModalInAnimationFinished e)
	{
		EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Magic>>(this, AtMagicAnimationFinished);
		EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Jalbelio.Currencies.Currency.Diamonds>>(this, AtDiamondsAnimationFinished);
		StartCoroutine(ShowModal());
	}

	public void AtModalOutAnimationFinished(AtModalOutAnimationFinished e)
	{

	}

	#endregion modal enter/exit

	public ShopModel GetShopModel()
	{
		return model;
	}

	protected void AtWatchStart(Jalbelio.AdsFree.RewardedAdChannel.WatchStart ev)
	{
		canClose = false;
		myModalView.HideCloseButton();
	}

	protected void AtPurchaseStart(IAPChannel.PurchaseStart e)
	{
		canClose = false;
		myModalView.HideCloseButton();
	}

	/// <summary>
	/// Restarts polling: the callback runs, then 0.3 seconds pass, and this loops without end (-1)
	/// until PopulateShopListVM or StopFillProductList kills the sequence.
	/// </summary>
	protected void FillProductList()
	{
		if (fillProductListSequence != null)
		{
			fillProductListSequence.Kill();
		}
		fillProductListSequence = DOTween.Sequence();
		fillProductListSequence.AppendCallback(delegate ()
		{
			FillProductListDelayed();
		}).AppendInterval(0.3f).SetLoops(-1, LoopType.Restart).Play<Sequence>();
	}

	protected void StopFillProductList()
	{
		if (fillProductListSequence != null)
		{
			fillProductListSequence.Kill();
		}
		fillProductListSequence = null;
	}

	/// <summary>
	/// With the fallback enabled and packages not loaded or empty, this attaches the fallback list
	/// once and keeps polling. Otherwise it populates the real list, which also stops polling.
	/// Without the fallback, the real list is built on the first tick.
	/// </summary>
	void FillProductListDelayed()
	{
		bool noShopItems = model.GetPackages() == null || model.GetPackages().Count == 0;
		if (hasNoInternetFallback)
		{
			if (!packagesLoaded || noShopItems)
			{
				if (!hasNoInternetFallbackAttached)
				{
					EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "FallbackListViewPrefab", "slot_shop_products_list"));
					hasNoInternetFallbackAttached = true;
				}
				return;
			}	
		}
		PopulateShopListVM();
	}

	/// <summary>
	/// Stops polling and releases any earlier list view model, then attaches a new products list
	/// prefab and binds it to the model.
	/// </summary>
	protected virtual void PopulateShopListVM()
	{
		StopFillProductList();
		ReleaseShopList();	
		if (model == null)
		{
			throw new UnityException("Shop shown without shop model! Did you forget to override InitShopModel ?" + gameObject.name);
		}
		else
		{
			EventBus.Instance.Publish( new SlotChannel.AttachPrefab("ShopModals", "ShopProductsListViewPrefab", "slot_shop_products_list", (goInstance) =>
			{
				hasNoInternetFallbackAttached = false;
				viewModel = goInstance.GetComponent<IShopListVM>();
				if (viewModel == null)
				{
					throw new UnityException("IShopListVM not found in prefab " + gameObject.name);
				}

				viewModel.AttachModel(model);
			}, gameObject));
		}
	}

	/// <summary>
	/// When the object is destroyed, this stops polling, releases the list view model and removes
	/// all listeners.
	/// </summary>
	protected virtual void OnDestroy()
	{
		StopFillProductList();
		ReleaseShopList();
		EventBus.Instance.RemoveAllListeners(this);
	}

	protected void ReleaseShopList()
	{
		if (viewModel != null)
		{
			viewModel.Release();
		}
	}

	/// <summary>
	/// Registers a provider listener and reads shopManager straight after. It throws unless that
	/// listener has already run during AddListener.
	/// </summary>
	protected ShopType GetShopTypeObjectForShopType(ShopType.Type type)
	{
		AlraVex.IShopManager shopManager = null;
		EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.IShopManager>>(this, delegate (Jalbelio.Events.StickyChannel.ProviderRequestAsync<AlraVex.IShopManager> ev)
		{
			shopManager = ev.instance;
		});
		if (shopManager == null)
		{
			throw new UnityException("Missing shop manager!");
		}

		
		return shopManager.GetShopForType(type);
	}
}
