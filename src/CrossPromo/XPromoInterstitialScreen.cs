/*
 * Opens a cross-promo interstitial as a navigation node and manages the pooled pieces it is built
 * from. IsValid uses XPromoArgs to decide whether the interstitial may open, and for flow-driven
 * openings it fixes the banner type. Attach loads the interstitial prefab. CustomModalSetup then
 * labels the prefab, points its XPromoSlot at the chosen type and placement, and adds the sale
 * modal or the generic modal. XPromoInterstitialViewModel forwards Close to that modal.
 * XpromoModalPooledResource records a pooled object's look and restores it once its banner closes.
 */
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using Jalbelio.Modals;
using Jalbelio.Events;
using Jalbelio.Base;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CrossPromo
{
    public class XPromoInterstitialNode : Node
    {
        XPromoArgs xpromoArgs;

        private RalraLio.Type type;

		private bool isStartApp = true;
		private bool isFirstRound = true;
		
        public XPromoInterstitialNode() : base()
        {
            ignoreEnterTransition = true;
            ignoreExitTransition = true;
        }

        //Validation depends on the CrossPromo api Initialization, allowing to show a banner
        public override bool IsValid(object args)
        {
            // Args must be an XPromoArgs, because any other type throws on the cast. The args and
            // the type are kept in fields for CustomModalSetup.
            xpromoArgs = (XPromoArgs) args;
            type = xpromoArgs.type;
            bool enabled = MHCrossPromo.isEnabled;
            bool apiInit = MHCrossPromo.GetInstance().bannerManager.initialized;
            // With no type requested, any valid interstitial for the placement counts. Otherwise,
            // that specific type must have valid banners there.
            bool bannersValid = type == null ? MHCrossPromo.GetInstance().HasAnyValidInterstitials(xpromoArgs.placementZone) : MHCrossPromo.GetInstance().HasValidBanners(type, xpromoArgs.placementZone);

            bool valid = enabled && apiInit && bannersValid;

			if(xpromoArgs.fromFlow)
			{
				// Start-app and before-nagging share isStartApp, so only the first of them checked
				// on this node can pass. The flag is cleared even when the check fails.
				if(xpromoArgs.placementZone == RalraLio.PlacementZone.INTERSTITIAL_BEFORE_NAGGING)
				{
					valid = valid && isStartApp;
					isStartApp = false;
				}

				if(xpromoArgs.placementZone == RalraLio.PlacementZone.INTERSTITIAL_START_APP)
				{
					valid = valid && isStartApp;
					isStartApp = false;
				}

				if(xpromoArgs.placementZone == RalraLio.PlacementZone.INTERSTITIAL_BEFORE_ROUND_SP)
				{
					// On this node, the first before-round check fails and later ones can pass:
					// call one sees isFirstRound true, and call two sees it false.
					valid = valid && !isFirstRound;
					isFirstRound = false;
				}

				if(valid)
				{
					// A random type is drawn only when none was requested. Drawing EMPTY_SLOT
					// cancels the opening.
					if(xpromoArgs.type == null) type = MHCrossPromo.GetInstance().GetRandomInterstitialTypeForPlacement(xpromoArgs.placementZone);
					if(type == RalraLio.Type.EMPTY_SLOT)
					{
						this.Log("xpromo closing Interstitial because type is " + type.ToString());
						return false;
					}
				}
				return valid;
			}
			else if(type == RalraLio.Type.EMPTY_SLOT)
			{
				// Outside a flow, an explicitly requested EMPTY_SLOT is refused.
				Debug.LogError("Trying to open an empty Interstitial slot when not coming from flow! Closing node!");
				return false;
			}
            // Other non-flow requests need only the enabled flag, not initialization or valid
            // banners.
            return enabled; // check remote config if this should always be shown
        }
		
        public override void Attach(MHScreen screen, object args)
        {
            AttachModalWithCallback(GetResourceSlug("XPromoInterstitialPrefab"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        protected override void CustomModalSetup(GameObject go)
		{
            ModalInsertable insertable = go.GetComponent<ModalInsertable>();
            // The modal's labels and the slot's labels are both derived from the chosen type and
            // placement.
            insertable.labels = new string[] {XPromoUtils.GetDefaultLabel(type, xpromoArgs.placementZone)};

			// An XPromoSlot anywhere under the prefab is reused. One is added to the root only
			// when none exists.
			XPromoSlot xPromoSlot = go.transform.GetComponentInChildren<XPromoSlot>();
			if(xPromoSlot == null)
			{
				xPromoSlot = go.AddComponent<XPromoSlot>();
			}

            xPromoSlot.typeString = type.ToString();
            xPromoSlot.placementZoneString = xpromoArgs.placementZone.ToString();
			xPromoSlot.labels = new string[] {XPromoUtils.GetDefaultLabel(xPromoSlot)};
			
			if(xpromoArgs != null)
			{
				// Mobile sale interstitials get SaleInterstitialModal, which handles purchases.
				// Every other type gets the plain modal with logging enabled.
				if(type == RalraLio.Type.MOBILE_SALE)
				{
					go.AddComponent<SaleInterstitialModal>();	
				}
				else
				{
					XPromoInterstitialModal xPromoModal = go.AddComponent<XPromoInterstitialModal>();
					go.GetComponent<XPromoInterstitialModal>().enabledLogging = true;
				}
			}
			else
			{
				this.Log("xpromoArgs is null at xpromo node ");
			}
        }

		public override NodeResources GetResourcePaths()
		{
			// These are the pooled resources the node declares. The count and flag of each entry
			// are passed to NodeResources as given.
			return new NodeResources(new List<ResourceOptions>
			{
				new ResourceOptions(GetResourceSlug("XPromoBannerBackground"), ResourceType.Pooled, 3, true),
				new ResourceOptions(GetResourceSlug("XPromoBannerButton"), ResourceType.Pooled, 3, true),
				new ResourceOptions(GetResourceSlug("XPromoBannerColor", "Common"), ResourceType.Pooled, 3, true),
				new ResourceOptions(GetResourceSlug("XPromoBannerGroup", "Common"), ResourceType.Pooled, 3, true),
				new ResourceOptions(GetResourceSlug("XPromoBannerText"), ResourceType.Pooled, 10, true),
				new ResourceOptions(GetResourceSlug("XPromoBannerZone", "Common"), ResourceType.Pooled, 20, true),                    
				new ResourceOptions(GetResourceSlug("XPromoFloatingBannerBackground", "Common"), ResourceType.Pooled, 2, true),
				new ResourceOptions(GetResourceSlug("XPromoInterstitialBackground", "Common"), ResourceType.Pooled, 2, true),
				new ResourceOptions(GetResourceSlug("XPromoBannerCloseButton"), ResourceType.Pooled, 3, true),
				new ResourceOptions(new FeatureSkinElementSlugs("TopRibbon", "Ribbon"), ResourceType.Pooled, 1, true)
			});
		}

		public override string GetFeatureSlug()
        {
            return "XpromoModalsAndBanners";
        }
    }

    public class XPromoInterstitialScreen : MHScreen
    {
        public XPromoInterstitialScreen() : base(false)
        {

        }
		
        public XPromoInterstitialScreen(Manager.ScreenType screenType) : base(false, screenType)
        {

        }
		
        /// <summary>
        /// Only this overload stores args.
        /// </summary>
        public XPromoInterstitialScreen(Manager.ScreenType screenType, object args) : base(false, screenType)
        {
            this.args = args;
        }
    }

    public class XPromoInterstitialViewModel : LanmeLia
    {
        private XPromoInterstitialModal xPromoModal;

        private void Start()
		{
            xPromoModal = GetComponent<XPromoInterstitialModal>();
        }

        public void Close()
        {
            // Does nothing when no XPromoInterstitialModal was found on this object or Start has
            // not run yet.
            if(xPromoModal != null) xPromoModal.Close();
        }
    }
   
}


public class XpromoModalPooledResource : LanmeLia, IPoolRelease
{
	private Image imageComponent;
	private Banner banner;
	private Sprite originalSprite;
	private Image.Type originalSpriteType;
	private Color imageOriginalColor;

	private Button buttonComponent;
	private Sprite originalButtonPressedSprite;

	/// <summary>
	/// Call this when the pooled object is put to use for a banner. It records the look to restore
	/// later and listens for that banner's close.
	/// </summary>
	public void SetUsed(Banner banner)
	{
		this.banner = banner;

		EventBus.Instance.AddListener<XPromoChannel.XPromoClosed>(this, XPromoClosed);
		
		imageComponent = GetComponent<Image>();

		if(imageComponent != null)
		{
			originalSprite = imageComponent.sprite;
			originalSpriteType = imageComponent.type;
			imageOriginalColor = imageComponent.color;
		}

		buttonComponent = GetComponent<Button>();

		if(buttonComponent != null)
		{
			// Only the pressed sprite of the button's sprite state is saved and restored.
			originalButtonPressedSprite = buttonComponent.spriteState.pressedSprite;
		}
	}
	
	private void XPromoClosed(XPromoChannel.XPromoClosed e)
	{
		// The close event goes to every listener, so only the matching banner releases this
		// object.
		if (e.banner == banner)
		{
			ReleaseObject();
		}
	}
	
	public void ReleaseObject()
	{
		EventBus.Instance.RemoveAllListeners(this);

		if(imageComponent != null)
		{
			imageComponent.sprite = originalSprite;
			imageComponent.type = originalSpriteType;
			imageComponent.color = imageOriginalColor;
		}

		if(buttonComponent != null)
		{
			// SpriteState is a struct, so it is copied, changed and assigned back. Setting the
			// field directly through the property would not compile.
			SpriteState state = buttonComponent.spriteState;
			state.pressedSprite = originalButtonPressedSprite;
			buttonComponent.spriteState = state;
		}

		if(this == null)
		{
			Debug.LogError("XpromoModalPooledResource comp was destroyed before XpromoClosed");
			return;
		}

		if(gameObject == null)
		{
			Debug.LogError("XpromoModalPooledResource GO was destroyed before XpromoClosed");
			return;
		}

		// Click handlers and any child ribbon are destroyed rather than pooled, so the object
		// returns to the pool without them.
		XPromoClickHandler[] eHandlers = GetComponents<XPromoClickHandler>();
		if(eHandlers != null && eHandlers.Length > 0)
		{
			for(int i = 0; i < eHandlers.Length; i++)
			{
				Destroy(eHandlers[i]);
			}
		}

		RibbonViewModel ribbon = GetComponentInChildren<RibbonViewModel>();
		if(ribbon)
		{
			Destroy(ribbon.gameObject);
		}

		PoolManager.ReleaseObject(gameObject);

		BackgroundScaler backgroundScaler = GetComponent<BackgroundScaler>();

		if(backgroundScaler == null)
		{
			//Resets the scale from the parent transform
			transform.localScale = Vector3.one;
		}

		banner = null;

		Text textComponent = GetComponent<Text>();
		if(textComponent != null)
		{
			textComponent.text = string.Empty;
		}
	}

	void OnDestroy()
	{
		Debug.LogWarning("TODO banners should put the objects back to pool");
		// Drops the XPromoClosed listener so that a later close event cannot reach a destroyed
		// component.
		EventBus.Instance.RemoveAllListeners(this);
		banner = null;
	}
}
