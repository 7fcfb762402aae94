/*
 * Shows the shop for an active special sale dashboard event, with a countdown or a remaining-stock
 * label, and falls back to the default shop when the limited sale is over. InitShop builds a sale
 * shop model once the user manager is provided and captures the dashboard events manager and its
 * active event. After the modal opens, a limited sale first shows a fallback list and asks the
 * server for fresh event data. AtReloadedEvents then either fills the sale list or swaps in a
 * default shop model and title. SetEventTimer subscribes to the countdown, and OnDestroy removes
 * those subscriptions.
 */
using System.Collections.Generic;
using DRADAFEN;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Timers;
using UnityEngine;
using UnityEngine.UI;

public class SpecialSaleEventShop : DefaultShop
{
    public GameObject eventTimerHolder;
    public Text eventTimer;
    public Text titleRibbonText;
    protected DashboardEvent dashboardEvent;
    protected DashboardEventsManager dashboardEventsManager;

    public SpecialSaleEventShop() : base() { }

    protected override void InitShop()
    {
        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (ev) =>
        {
            model = new ShopModel(ShopType.specialSaleEventShop, OfferType.none, ev.instance.UserPayingStatus, null, orderDescForDolphin);
        });

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) =>
        {
            dashboardEventsManager = ev.instance;
            dashboardEvent = dashboardEventsManager.GetActiveEvent();
        });
        if (eventTimerHolder != null)
        {
            // The timer stays hidden until SetEventTimer finds an active sale event.
            eventTimerHolder.SetActive(false);
        }
    }

    protected void SetEventTimer()
    {
        if (dashboardEventsManager == null || dashboardEvent == null || !dashboardEvent.IsSaleEvent())
        {
            if (this.eventTimerHolder != null)
            {
                eventTimerHolder.SetActive(false);
            }
            return;
        }

        if (this.eventTimerHolder != null)
        {
            eventTimerHolder.SetActive(true);
        }

        // Invoking StepChanged right after subscribing writes the current time at once instead of
        // waiting for the next step.
        if (dashboardEvent.functionalityBundle == "special_sale" && dashboardEvent.countdown != null)
        {
            dashboardEvent.countdown.StepChanged.AddListener(AtCounterStepChanged);
            dashboardEvent.countdown.StatusChanged.AddListener(AtCounterStateChanged);
            dashboardEvent.countdown.StepChanged.Invoke(dashboardEvent.countdown);
        }

        // A limited sale reuses the timer text to show how many packages remain.
        if (dashboardEvent.functionalityBundle == "special_sale_limited")
        {
            SetLimitedNumberRemaining(dashboardEvent.GetCurrentLimitedSupply());
        }
    }

    protected void AtCounterStepChanged(SmarterCountdown instance)
    {
        eventTimer.text = Language.Get("ENDS_IN_COUNTDOWN", new Dictionary<string,string>{
            {"countdown", instance.GetCurrentStepAsText(true)}
        });
    }

    protected void AtCounterStateChanged(SmarterCountdown.Status newStatus)
    {
        if (newStatus == SmarterCountdown.Status.Finished && eventTimerHolder != null)
        {
            eventTimerHolder.SetActive(false);
        }
    }

    protected void SetLimitedNumberRemaining(int remaining)
    {
        eventTimer.text = Language.Get("SPECIAL_SALE_PACKAGES_LEFT", new Dictionary<string, string>
        {
            {"number", remaining.ToString()}
        });
    }

    protected override void AfterModalShowIsDone()
    {
        myModalView.ShowCloseButton();
        canClose = true;
        dashboardEvent = dashboardEventsManager.GetActiveEvent();

        if (dashboardEvent != null && dashboardEvent.functionalityBundle == "special_sale_limited")
        {//special_sale_limited
            // The fallback list is attached only once; PopulateShopListVM replaces it and resets
            // the flag.
            if (!hasNoInternetFallbackAttached)
            {
                EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "FallbackListViewPrefab", "slot_shop_products_list"));
                hasNoInternetFallbackAttached = true;
            }
            //check for reload
            EventBus.Instance.AddListener<DashboardEventsChannel.UpdatedEventsFromServer>(this, AtReloadedEvents);
            ReloadEvents();
        }
        else
        {
            //show normally
            SetEventTimer();
            FillProductList();
        }
    }

    protected override void PopulateShopListVM()
    {
        //if shop list already set destroy
        StopFillProductList();
        // Any running fill and the previous list are cleared before a new list prefab is attached.
        ReleaseShopList();

        if (model == null)
        {
            throw new UnityException("Shop shown without shop model! Did you forget to override InitShopModel ?" + this.gameObject.name);
        }
        EventBus.Instance.Publish(new SlotChannel.AttachPrefab("ShopModals", "SaleShopProductsListViewPrefab", "slot_shop_products_list", (goInstance) =>
        {
            hasNoInternetFallbackAttached = false;
            IShopListVM shopListView = goInstance.GetComponent<IShopListVM>();
            if (shopListView == null)
            {
                throw new UnityException("IShopListVM not found in prefab " + this.gameObject.name);
            }
            shopListView.AttachModel(model);
        }, this.gameObject));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the countdown listeners added in SetEventTimer for the event still stored.
        if (dashboardEvent != null && dashboardEvent.countdown != null)
        {
            dashboardEvent.countdown.StepChanged.RemoveListener(AtCounterStepChanged);
            dashboardEvent.countdown.StatusChanged.RemoveListener(AtCounterStateChanged);
        }
    }

    protected override void AtPurchaseEnd(IAPChannel.PurchaseEnd e)
    {
        base.AtPurchaseEnd(e);

        //if purchase not valid or success
        if (e.result == PurchaseResult.notValid || e.result == PurchaseResult.success)
        {
            // Only SpecialSale-tagged packages of an event with limited supply ask for the
            // remaining count to be updated.
            if (e.package.HasTag(CurrencyPackage.TagType.SpecialSale) && dashboardEvent != null && dashboardEvent.HasLimitedSupply())
            {
                EventBus.Instance.Publish(new DashboardEventsChannel.UpdateEventLimitedItems(dashboardEvent));
            }
        }
    }

    private void ReloadEvents()
    {
        EventBus.Instance.Publish(new DashboardEventsChannel.UpdateEventsDataFromServer(false));
    }

    private void AtReloadedEvents(DashboardEventsChannel.UpdatedEventsFromServer e)
    {
        dashboardEvent = e.manager.GetActiveEvent();
        // The sale list stays only while the limited sale is active and not yet completed by the
        // user; otherwise the shop reverts to the default shop.
        if (dashboardEvent != null && dashboardEvent.functionalityBundle == "special_sale_limited" && !dashboardEvent.IsEventCompletedByUser())
        {
            //show normally
            SetEventTimer();
            FillProductList();
        }
        else
        {
            //init shopModel
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AlraVex.UserManager>>(this, (ev) =>
            {
                model = new ShopModel(ShopType.defaultShop, OfferType.none, ev.instance.UserPayingStatus, null, orderDescForDolphin);
            });
            titleRibbonText.text = Language.Get("SHOP_TITLE");
            SendShopModalOpenedEvent();
            FillProductList();
            if (eventTimerHolder != null)
            {
                eventTimerHolder.SetActive(false);
            }
        }
    }
}
