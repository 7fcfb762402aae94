/*
 * Runs a shop modal that picks a button layout from three inputs: the player's magic balance,
 * whether magic can be used on the current board, and whether a welcome gift is pending.
 * AtModalAttach registers event-bus listeners and calls InitModal, which fetches the buttons,
 * builds the shop model and evaluates the layout; Start then adds click handlers to those buttons.
 * While magic is unusable, a repeating DOTween sequence polls every 3 seconds until a store
 * package can be shown, or falls back to a Continue button. The claim, continue, use, quit and
 * close paths end in FinishModal, guarded by a half-second open delay and the shared canClose
 * flag. The stored ModalAction is acted on when the out animation finishes.
 */
using UnityEngine;
using AlraVex;
using Jalbelio.Modals;
using DRADAFEN;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.BoardV2.Magic;
using Jalbelio.Currencies;
using Jalbelio.Navigation;
using Jalbelio.Tower;
using Jalbelio.Framework;
using Jalbelio.Framework.FTUE;
using DG.Tweening;
using UnityEngine.UI;
using Jalbelio.Shops.Gift;

#pragma warning disable 0618

public class NewGameShopModal : LanmeLia, IModalEventListener
{
	[HideInInspector]
	private ModalViewModel myModalView;

	public Text mainTextGiveUp;
	public Text mainTextMagic;
	public Text magicButtonText;
	public Text magicTextAmount;
	public Vector3 mainTextMagicPositionBuy;
	public Vector3 mainTextMagicPositionUse;

	public GameObject magicButtonLoader;
	/// <summary>
	/// Language key appended after the package quantity; a package of 50 shows "50 " followed by
	/// the localized text for this key.
	/// </summary>
	public string currencyNameKey = "MAGIC_TEXT";

	/// <summary>
	/// When true, FillProductList shows the Continue layout while packages are missing or
	/// unreported; when false it always populates and throws if no package exists.
	/// </summary>
	public bool hasNoInternetFallback;
	/// <summary>
	/// When true, Start attaches the balance prefab and listens for currency animation ends, which
	/// re-enable closing and refresh the layout.
	/// </summary>
	public bool hasBalance;
	public string animatedObjectPrefabName;

	public RectTransform background;

	/// <summary>
	/// The large height is used only by the welcome gift layout; every other layout uses the small
	/// one.
	/// </summary>
	public int backgroundSizeSmall = 730;
	public int backgroundSizeLarge = 820;

	public GameObject welcomeGiftButtonContainer;
	public GameObject continueButtonContainer;
	public GameObject useMagicButtonContainer;
	public GameObject buyMagicButtonContainer;

	public Button quitButton;

	private ShopModel shopModel;

	private enum ModalAction
	{
		ClaimWelcomeGift,
		Continue,
		UseMagic,
		BuyMagic,
		GiveUp
	}

	/// <summary>
	/// Last balance delivered by the currency channel; zero or less counts as having no magic in
	/// layout and closing decisions.
	/// </summary>
	private int amountOfMagic;

	private CurrencyPackage currencyPackageModel;
	/// <summary>
	/// Set before a purchase starts and cleared only when a purchase ends unsuccessfully, so
	/// repeated buy taps publish a single PurchaseStart.
	/// </summary>
	private bool alreadyPurchased;
	private bool hasPackagesInfo;

	private UserManager userManager;

	private float modalOpenedTime;
	/// <summary>
	/// Seconds after Start during which Quit and FinishModal ignore calls.
	/// </summary>
	private float closeDelayInterval = 0.5f;

	/// <summary>
	/// Outcome read by AtModalOutAnimationFinished; the last value written before the out animation
	/// decides the follow-up.
	/// </summary>
	private ModalAction modalAction = ModalAction.UseMagic;

	private const string animationName = "START";

	private TowerMagicShopManager towerMagicShopManager;

	private Button welcomeGiftButton;
	private Button continueButton;
	private Button useMagicButton;
	private Button buyMagicButton;

	private Sequence fillProductListInvokeLoop;
	/// <summary>
	/// Stops the fallback layout from being reapplied on every poll tick; it is reset once a real
	/// package is shown.
	/// </summary>
	private bool fallbackListShown;
	private bool packagesLoaded;

	private Vector2 mainTextGiveUpWelcomeGiftPosition = new Vector2(-10f, 170f);
	private Vector2 mainTextGiveUpRegularPosition = new Vector2(-10f, 97f);

	/// <summary>
	/// Shared close gate, cleared by FinishModal and BuyMagic and set again after a purchase ends
	/// or a currency animation finishes.
	/// </summary>
	private bool canClose = true;

	/// <summary>
	/// The button fields are filled by InitModal, so AtModalAttach must already have run before
	/// these listeners are added.
	/// </summary>
	private void Start()
	{
		base.Start();

		welcomeGiftButton.onClick.AddListener(ClaimWelcomeGift);
		continueButton.onClick.AddListener(Continue);
		useMagicButton.onClick.AddListener(UseMagic);
		buyMagicButton.onClick.AddListener(BuyMagic);
		quitButton.onClick.AddListener(Quit);

		// This open time is the reference for the closeDelayInterval checks.
		modalOpenedTime = Time.time;

		if (hasBalance)
		{
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
			"MagicBalance", "MagicBalancePrefab", "slot_magic_balance", null, gameObject, false));

			EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Magic>>(this, AtMagicAnimationFinished);
			EventBus.Instance.AddListener<ShopChannel.CurrencyAnimationFinished<Currency.Diamonds>>(this, AtDiamondsAnimationFinished);
		}

		EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
			"ShopModals", "TowerGiveUpInfo", "give_up_info", null, gameObject, false));
	}

	/// <summary>
	/// Each action disables all five buttons first, so a second tap cannot start another action;
	/// only AtPurchaseEnd's delayed callback re-enables them.
	/// </summary>
	private void ToggleButtons(bool enabled)
	{
		welcomeGiftButton.interactable = enabled;
		continueButton.interactable = enabled;
		useMagicButton.interactable = enabled;
		buyMagicButton.interactable = enabled;
		quitButton.interactable = enabled;
	}

	/// <summary>
	/// shopModel stays null if no UserManager is delivered; FillProductList treats that as a
	/// fallback case.
	/// </summary>
	private void InitShopModel()
	{
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, delegate (StickyChannel.ProviderRequestAsync<UserManager> ev)
		{
			userManager = ev.instance;

			if (userManager != null)
			{
				shopModel = new ShopModel(ShopType.newGameShop, OfferType.none, userManager.UserPayingStatus, null, true);
			}
		});
	}

	public void AtModalAttach(ModalChannel.AtModalAttach e)
	{
		myModalView = e.modalViewModel;
		myModalView.ShowCloseButton();

		EventBus.Instance.AddListener<IAPChannel.PurchaseEnd>(this, AtPurchaseEnd);
		// The two PackagesStatus requests set separate flags: hasPackagesInfo gates the fallback
		// in FillProductList, and packagesLoaded feeds the no-packages flag sent with shop events.
		EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () => { hasPackagesInfo = true; }));
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IShopManager>>(this, delegate (StickyChannel.ProviderRequestAsync<IShopManager> ev)
		{
			towerMagicShopManager = ev.instance as TowerMagicShopManager;
		});

		EventBus.Instance.Publish(new IAPChannel.PackagesStatus(this, () => { packagesLoaded = true; }));

		InitModal();
	}

	/// <summary>
	/// Runs only if the shop manager was delivered during AtModalAttach; otherwise the second shop
	/// is not disabled.
	/// </summary>
	public void AtModalShow(ModalChannel.AtModalShow e)
	{
		if (towerMagicShopManager != null)
		{
			towerMagicShopManager.DisableSecondNewGameShop();
		}
	}

	private void InitModal()
	{
		InitShopModel();

		// Buttons are fetched before AtMagicQuantityUpdate because the layout code it triggers
		// toggles them.
		welcomeGiftButton = welcomeGiftButtonContainer.GetComponentInChildren<Button>();
		continueButton = continueButtonContainer.GetComponentInChildren<Button>();
		useMagicButton = useMagicButtonContainer.GetComponentInChildren<Button>();
		buyMagicButton = buyMagicButtonContainer.GetComponentInChildren<Button>();

		AtMagicQuantityUpdate(null);

		myModalView.ShowCloseButton();
	}

	/// <summary>
	/// Called with null from InitModal and with real events after the in-animation.
	/// </summary>
	protected void AtMagicQuantityUpdate(CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic> ev)
	{
		EventBus.Instance.Publish(new CurrenciesChannel.GetAvailableCurrency<Currency.Magic>(
			new CurrenciesChannel.UserAvailableCurrency((magic, timestamp) =>
		{
			amountOfMagic = magic;
		})));

		// This reads amountOfMagic right after publishing, so it sees the new balance only if the
		// callback ran during Publish; otherwise it uses the previous value.
		UpdateUIBasedOnMagicAmount();
	}

	private void ClaimWelcomeGift()
	{
		ToggleButtons(false);
		modalAction = ModalAction.ClaimWelcomeGift;
		FinishModal();
	}

	/// <summary>
	/// Unlike the other actions, this does not finish the modal; canClose stays false until the
	/// purchase result arrives, so overlay and close taps are ignored meanwhile.
	/// </summary>
	private void BuyMagic()
	{
		ToggleButtons(false);
		BuyProduct();
		canClose = false;
	}

	private void Continue()
	{
		ToggleButtons(false);
		modalAction = ModalAction.Continue;
		FinishModal();
	}

	private void UseMagic()
	{
		ToggleButtons(false);
		modalAction = ModalAction.UseMagic;
		FinishModal();
	}

	private void Quit()
	{
		// Checked here as well as in FinishModal, because the new-game publish below would
		// otherwise still run during the open delay.
		if (Time.time - modalOpenedTime < closeDelayInterval)
		{
			return;
		}

		modalAction = ModalAction.GiveUp;
		ToggleButtons(false);

		// FinishModal runs first because, for GiveUp, it enables the second shop that is queried
		// next; the new-game event is published only when that shop cannot open.
		FinishModal();

		bool startSecondNewGameShop = false;

		if (towerMagicShopManager != null)
		{
			startSecondNewGameShop = towerMagicShopManager.CanOpenSecondNewGameShop();
		}
		if (!startSecondNewGameShop)
		{
			EventBus.Instance.Publish(new GameChannel.NewGameSinglePlayerPressed(false));
		}
	}

	/// <summary>
	/// Returns false when there is no user board or it has no magic manager.
	/// </summary>
	private bool CanUseMagic()
	{
		bool result = false;
		Jalbelio.BoardV2.SolitaireBoardModel userBoard = GameKlondikeBase.Instance.GetUserBoard();

		if (userBoard != null)
		{
			MagicManagerBoardV2 magicManagerBoardV2 = userBoard.managers.magicManager;

			if (magicManagerBoardV2 != null)
			{
				result = magicManagerBoardV2.CanUseMagic();
			}
		}

		return result;
	}

	/// <summary>
	/// With no gift, a balance of 2 and usable magic gives the use layout; a balance of 0 gives the
	/// buy layout and starts polling. A pending gift always gives the gift layout and polling.
	/// </summary>
	private void UpdateUIBasedOnMagicAmount()
	{
		if (HasWelcomeGiftActive())
		{
			EventBus.Instance.Publish(new ShopChannel.WelcomeGiftAvailableInNewGameShop());

			if (amountOfMagic <= 0 || CanUseMagic() == false)
			{
				// The last argument is true while packages are unloaded or the model has none.
				EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(shopModel, transform.parent, !packagesLoaded || !shopModel.HasPackages()));
			}
			else
			{
				EventBus.Instance.Publish(new MenuBarChannel.OpenNewGameContextMenu(true));
			}

			ToggleEnabledButtons(ModalAction.ClaimWelcomeGift);
			StartFillProductList();
		}
		else
		{
			if (amountOfMagic <= 0 || CanUseMagic() == false)
			{
				EventBus.Instance.Publish(new ShopChannel.ShopModalOpened(shopModel, transform.parent, !packagesLoaded || !shopModel.HasPackages()));
				ToggleEnabledButtons(ModalAction.BuyMagic);
				StartFillProductList();
			}
			else
			{
				// A purchase made earlier, with magic now usable, is reported as a successful shop
				// finish before switching to the use layout.
				if (alreadyPurchased)
				{
					EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(shopModel, true, !packagesLoaded || !shopModel.HasPackages()));
				}

				EventBus.Instance.Publish(new MenuBarChannel.OpenNewGameContextMenu(true));

				mainTextMagic.GetComponent<RectTransform>().anchoredPosition = mainTextMagicPositionUse;
				mainTextGiveUp.gameObject.SetActive(false);

				ToggleEnabledButtons(ModalAction.UseMagic);
				SetMagicTextAndAnimation(true);
			}
		}
	}

	/// <summary>
	/// Kills any previous loop so repeated refreshes keep a single poller. The new sequence calls
	/// FillProductList at once, waits 3 seconds and repeats endlessly (SetLoops(-1)).
	/// </summary>
	protected void StartFillProductList()
	{
		if (fillProductListInvokeLoop != null)
		{
			fillProductListInvokeLoop.Kill();
		}
		fillProductListInvokeLoop = DOTween.Sequence();
		fillProductListInvokeLoop.AppendCallback(FillProductList);
		fillProductListInvokeLoop.AppendInterval(3f);
		fillProductListInvokeLoop.SetLoops(-1);

		fillProductListInvokeLoop.Play();
	}

	protected void FillProductList()
	{
		// The fallback applies when magic is unusable, the model or its packages are missing or
		// empty, or no package status has arrived.
		if (hasNoInternetFallback && (CanUseMagic() == false || shopModel == null || shopModel.GetPackages() == null || shopModel.GetPackages().Count == 0 || !hasPackagesInfo))
		{
			if (!fallbackListShown)
			{
				fallbackListShown = true;
				mainTextGiveUp.gameObject.SetActive(true);
				buyMagicButtonContainer.SetActive(false);
				continueButtonContainer.SetActive(true);
				continueButton.interactable = true;

				SetMagicTextAndAnimation(false);
			}
			return;
		}

		if (fillProductListInvokeLoop != null)
		{
			// DOTween's Rewind also pauses the sequence, so polling stops once a package is shown.
			// If packages arrive at 7 s, ticks at 0, 3 and 6 s show the fallback and the 9 s tick
			// populates.
			fillProductListInvokeLoop.Rewind(true);
		}

		fallbackListShown = false;

		PopulateShopListVM();
	}

	protected void PopulateShopListVM()
	{
		// Null when no UserManager was delivered to InitShopModel.
		if (shopModel == null)
		{
			throw new UnityException("Shop shown without shop model! Did you forget to override InitShopModel ? " + gameObject.name);
		}

		// Only the cheapest package is offered; a null result throws.
		currencyPackageModel = shopModel.GetLowestPricePackage();

		if (currencyPackageModel == null)
		{
			throw new UnityException("No packages found in shop model " + gameObject.name);
		}

		UpdateProductInfo();
	}

	public CurrencyPackage GetCurrencyPackage()
	{
	    return currencyPackageModel;
	}

	private void UpdateProductInfo()
    {
		magicButtonText.text = currencyPackageModel.displayPrice;
		// Takes the quantity from the package's first product only.
		magicTextAmount.text = currencyPackageModel.GetFirstProduct().GetQuantity().ToString() + " " + Language.Get(currencyNameKey);

		mainTextMagic.GetComponent<RectTransform>().anchoredPosition = mainTextMagicPositionBuy;
		mainTextGiveUp.gameObject.SetActive(false);

		SetMagicTextAndAnimation(true);
    }

	/// <summary>
	/// False hides the magic text only; true shows it and attaches the animated package prefab into
	/// its slot.
	/// </summary>
	public void SetMagicTextAndAnimation(bool shouldShow)
	{
		if(!shouldShow)
		{
			mainTextMagic.gameObject.SetActive(false);
			return;
		}

		mainTextMagic.gameObject.SetActive(true);
		EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
			"ShopModals", animatedObjectPrefabName, "package_animation_slot", go => {
				if (currencyPackageModel != null)
				{
					go.name = "ShopProductPrefab " + currencyPackageModel.GetSku() + "_animated";
				}
				else
				{
					go.name = "ShopProductPrefab";
				}

				// After 0.6 s, starts the START animation on every animator under this modal, not
				// just the new prefab.
				var sequence = DOTween.Sequence();
				sequence.AppendInterval(0.6f);
				sequence.AppendCallback(() =>
				{
					AnimationHelper.StartAllAnimatorAnimationsInChildren(gameObject, animationName);
				});
				sequence.Play();
			}, gameObject, false));
	}

	private void BuyProduct()
	{
		if (alreadyPurchased)
		{
			return;
		}

		alreadyPurchased = true;

		EventBus.Instance.Publish(new IAPChannel.PurchaseStart(currencyPackageModel));
	}

	/// <summary>
	/// Success and notValid results from store packages both count as delivered and trigger the
	/// currency fly-in; any other result allows buying again.
	/// </summary>
	private void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
	{
		if (e.package.IsStorePackage() && (e.result == PurchaseResult.success || e.result == PurchaseResult.notValid))
		{
			switch (e.package.currencyType)
			{
				case CurrencyName.Magic:
					// Magic and Diamonds are the only currencies handled; any other type only logs
					// an error.
					SetCurrencyAnimationPositionForItem<Currency.Magic>();
					break;
				case CurrencyName.Diamonds:
					SetCurrencyAnimationPositionForItem<Currency.Diamonds>();
					break;
				default:
					Debug.LogError("Currency not implemented in NewGameShopModal!");
					break;
			}
		}
		else
		{
			alreadyPurchased = false;
		}

		// Whatever the result, buttons and closing are re-enabled 0.5 s later.
		var sequence = DOTween.Sequence();
		sequence.AppendInterval(0.5f);
		sequence.AppendCallback(() =>
		{
			ToggleButtons(true);
			canClose = true;
		});
		sequence.Play();
	}

	
	/// <summary>
	/// Still subject to the open delay and canClose checks in FinishModal.
	/// </summary>
	public void AtTheGameHasStopped(GameChannel.StopGame e)
	{
		modalAction = ModalAction.Continue;
		FinishModal();
	}

	/// <summary>
	/// Sets Continue but closes only when magic is usable, so without usable magic an overlay tap
	/// just changes the pending action.
	/// </summary>
	public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
	{
		if (!canClose)
		{
			return;
		}

		modalAction = ModalAction.Continue;

		if (amountOfMagic > 0 && CanUseMagic())
		{
			FinishModal();
		}
	}

	public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
	{
		if (!canClose)
		{
			return;
		}

		modalAction = ModalAction.Continue;
		FinishModal();
	}

	public void AtModalHide(ModalChannel.AtModalHide e)
	{
		myModalView.HideCloseButton();
	}

	/// <summary>
	/// Kills the poller here because it loops forever otherwise.
	/// </summary>
	public void AtModalDetach(ModalChannel.AtModalDetach e)
	{
		if (fillProductListInvokeLoop != null)
		{
			fillProductListInvokeLoop.Kill();
		}
		EventBus.Instance.RemoveAllListeners(this);
	}

	public void AtModalEnter(ModalChannel.AtModalEnter e)
	{
	}

	public void AtModalExit(ModalChannel.AtModalExit e)
	{
		myModalView.HideCloseButton();
	}

	/// <summary>
	/// Quantity and stop-game listeners start only after the in-animation, so updates during
	/// opening are not received.
	/// </summary>
	public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
	{
		EventBus.Instance.AddListener<CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>>(this, AtMagicQuantityUpdate);
		EventBus.Instance.AddListener<GameChannel.StopGame>(this, AtTheGameHasStopped);
	}

	/// <summary>
	/// Only the welcome gift and use magic actions have a follow-up; continue and give up do
	/// nothing here.
	/// </summary>
	public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
	{
		switch (modalAction)
		{
			case ModalAction.ClaimWelcomeGift:
				EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.WelcomeGiftScreen(Jalbelio.Navigation.Manager.ScreenType.Modal, ShopChannel.WelcomeGiftModalOpened.Source.GiveUp)));
				break;
			case ModalAction.UseMagic:
				EventBus.Instance.Publish(new ShopChannel.UseCurrencyInShop<Currency.Magic>(shopModel));
				break;
		}
	}

	/// <summary>
	/// Setting canClose false makes any later call a no-op, so only the first action to get past
	/// the checks closes the modal.
	/// </summary>
	protected void FinishModal()
	{
		if (Time.time - modalOpenedTime < closeDelayInterval)
		{
			return;
		}

		if (!canClose)
		{
			return;
		}

		canClose = false;

		if (modalAction == ModalAction.GiveUp)
		{
			if (towerMagicShopManager != null)
			{
				towerMagicShopManager.EnableSecondNewGameShop();
			}
		}

		useMagicButton.enabled = false;
		quitButton.enabled = false;

		// Removing listeners here stops pending currency or purchase events from changing the
		// layout while the modal closes.
		EventBus.Instance.RemoveAllListeners(this);

		// Each step has its own try block, so a failure in Finish still lets the closing event
		// below be published.
		try
		{
			myModalView.Finish();
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}

		try
		{
			// A purchase or usable magic closes the context menu; otherwise the shop is reported
			// finished without a purchase.
			if (alreadyPurchased)
			{
				EventBus.Instance.Publish(new MenuBarChannel.CloseNewGameContextMenu());
			}
			else if (amountOfMagic <= 0 || CanUseMagic() == false)
			{
				EventBus.Instance.Publish(new ShopChannel.ShopModalFinished(shopModel, false, !shopModel.HasPackages()));
			}
			else
			{
				EventBus.Instance.Publish(new MenuBarChannel.CloseNewGameContextMenu());
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Uses the use-magic button's position as the animation origin for every currency type.
	/// </summary>
	private void SetCurrencyAnimationPositionForItem<T>() where T : Currency
	{
		Vector3 position = useMagicButton.transform.position;

		EventBus.Instance.Publish(new ShopChannel.CurrencyPackReceived<T>(position, true));
	}

	private void AtMagicAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Magic> e)
	{
		CurrencyInAnimationFinished();
	}

	private void AtDiamondsAnimationFinished(ShopChannel.CurrencyAnimationFinished<Currency.Diamonds> e)
	{
		CurrencyInAnimationFinished();
	}

	private void CurrencyInAnimationFinished()
	{
		canClose = true;
		UpdateUIBasedOnMagicAmount();
	}

	/// <summary>
	/// Also stores the action as modalAction. The welcome gift layout shows the buy and quit
	/// buttons but leaves them non-interactable. The default branch (GiveUp) matches the use magic
	/// layout.
	/// </summary>
	private void ToggleEnabledButtons(ModalAction action)
	{
		modalAction = action;
		switch (modalAction)
		{
			case ModalAction.ClaimWelcomeGift:
				SetBackgroundHeight(backgroundSizeLarge);
				welcomeGiftButtonContainer.SetActive(true);
				useMagicButtonContainer.SetActive(false);
				useMagicButton.interactable = true;
				buyMagicButtonContainer.SetActive(true);
				buyMagicButton.interactable = false;
				quitButton.gameObject.SetActive(true);
				quitButton.interactable = false;
				continueButtonContainer.SetActive(false);
				continueButton.interactable = true;
				mainTextGiveUp.GetComponent<RectTransform>().anchoredPosition = mainTextGiveUpWelcomeGiftPosition;
			break;
			case ModalAction.UseMagic:
				SetBackgroundHeight(backgroundSizeSmall);
				welcomeGiftButtonContainer.SetActive(false);
				buyMagicButtonContainer.SetActive(false);
				buyMagicButton.interactable = true;
				useMagicButtonContainer.SetActive(true);
				useMagicButton.interactable = true;
				quitButton.gameObject.SetActive(true);
				quitButton.interactable = true;
				continueButtonContainer.SetActive(false);
				continueButton.interactable = true;
				mainTextGiveUp.GetComponent<RectTransform>().anchoredPosition = mainTextGiveUpRegularPosition;
				break;
			case ModalAction.BuyMagic:
				SetBackgroundHeight(backgroundSizeSmall);
				welcomeGiftButtonContainer.SetActive(false);
				buyMagicButtonContainer.SetActive(true);
				buyMagicButton.interactable = true;
				useMagicButtonContainer.SetActive(false);
				useMagicButton.interactable = true;
				quitButton.gameObject.SetActive(true);
				quitButton.interactable = true;
				continueButtonContainer.SetActive(false);
				continueButton.interactable = true;
				mainTextGiveUp.GetComponent<RectTransform>().anchoredPosition = mainTextGiveUpRegularPosition;
				break;
			case ModalAction.Continue:
				SetBackgroundHeight(backgroundSizeSmall);
				welcomeGiftButtonContainer.SetActive(false);
				buyMagicButtonContainer.SetActive(false);
				buyMagicButton.interactable = true;
				useMagicButtonContainer.SetActive(false);
				useMagicButton.interactable = true;
				quitButton.gameObject.SetActive(true);
				quitButton.interactable = true;
				continueButtonContainer.SetActive(true);
				continueButton.interactable = true;
				mainTextGiveUp.GetComponent<RectTransform>().anchoredPosition = mainTextGiveUpRegularPosition;
				break;
			default:
				SetBackgroundHeight(backgroundSizeSmall);
				welcomeGiftButtonContainer.SetActive(false);
				buyMagicButtonContainer.SetActive(false);
				buyMagicButton.interactable = true;
				useMagicButtonContainer.SetActive(true);
				useMagicButton.interactable = true;
				quitButton.gameObject.SetActive(true);
				quitButton.interactable = true;
				continueButtonContainer.SetActive(false);
				continueButton.interactable = true;
				mainTextGiveUp.GetComponent<RectTransform>().anchoredPosition = mainTextGiveUpRegularPosition;
				break;
		}
	}

	/// <summary>
	/// Returns false unless both providers were delivered by the time AddListener returns.
	/// Otherwise, the gift counts as active only when its manager is valid and the welcome_gift
	/// FTUE step equals 1.
	/// </summary>
	private bool HasWelcomeGiftActive()
	{
		IFtueStorage ftueStorage = null;
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate (StickyChannel.ProviderRequestAsync<IFtueStorage> e)
		{
			ftueStorage = e.instance;
		});

		WelcomeGiftManager giftManager = null;
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<WelcomeGiftManager>>(this, delegate (StickyChannel.ProviderRequestAsync<WelcomeGiftManager> e)
		{
			giftManager = e.instance;
		});

		if (ftueStorage == null || giftManager == null)
		{
			return false;
		}

		return giftManager.IsValid() && ftueStorage.GetStepFor("welcome_gift") == 1;
	}

	/// <summary>
	/// Keeps the current width and changes only the height.
	/// </summary>
	private void SetBackgroundHeight(int newHeight)
	{
		background.SetSize(new Vector2(background.sizeDelta.x, newHeight));
	}
}
