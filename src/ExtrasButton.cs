/*
 * Shows a daily-free badge on the extras button when the shop picked by the shop manager has free
 * packages, and opens the magic shop screen on click. The shop and user managers arrive through
 * provider listeners registered in Start. The badge is checked right away, then every five seconds
 * after a one-second wait, and clicks go through a one-second throttle created on first use.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExtrasButton : LanmeLia,  IPointerClickHandler{
	
	GameObject freeIcon;
	
	ThrottleCallback callback;
	
	private bool pointerDownCalled;
	
	IShopManager shopManager;
	UserManager userManager;
	
	public void Start() {
		base.Start();
		AddListeners();
		// UpdateIcon reads shopManager and userManager immediately, so both providers must have
		// answered during AddListeners.
		freeIcon = transform.Find("DailyFreeIcon").gameObject;
		
		UpdateIcon();
        InvokeRepeating("UpdateIcon",1,5);
    }
    
    private static Action awh;
    
   

  
    void AddListeners()
    {
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IShopManager>>(this, ev=>{
			shopManager = ev.instance;
		});
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, ev=>{
			userManager = ev.instance;
		});
    }
    
    void UpdateIcon(){
	    ShopType shopToOpen = shopManager.GetValidShopToOpen();
		ShopModel validShopModel = new ShopModel(shopToOpen, OfferType.none, userManager.UserPayingStatus);
		var freeCount = validShopModel.GetFreePackages(true).Count;
		// Any free package shows the badge and restarts its animation on each five-second check.
		if( freeCount > 0)
	    {
		    freeIcon.SetActive(true);
		    AnimationHelper.StartAllAnimationsInChildren(gameObject, "DAILY_FREE_ANIMATION");
	    }
	    else
	    {
		    freeIcon.SetActive(false);
	    }

	    validShopModel = null;
    }
    
    public void OnPointerClick(PointerEventData e){
	    pointerDownCalled = true;
	    // Clicks on a Button that is not interactable are ignored.
	    if (!gameObject.GetComponent<Button>().interactable)
	    {
		    return;
	    }

	    if (pointerDownCalled)
	    {
		    if (callback == null)
		    {
			    // Created once and reused, so the one-second throttle applies across clicks.
			    callback = new ThrottleCallback(() =>
			    {
				    EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
			    }, "ExtrasButtonClick");
			    callback.throttleTime = 1f;
		    }

		    callback.Trigger();
		    pointerDownCalled = false;
	    }
    }
    
    void OnDestroy(){
	    EventBus.Instance.RemoveAllListeners(this);
    }
}
