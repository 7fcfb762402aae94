/*
 * Pooled label that shows the active dashboard event's name and reacts when tapped. Init stores
 * the event, asks the bus for the DashboardEventsManager if none is held yet, sets the text and
 * attaches listeners once. A language change re-sets the text. The end of a light card animation
 * plays a short glow-and-scale pulse. OnClick sends the user to the event's action screen, the
 * event popup or the extended menu. ReleaseObject detaches listeners, returns the object to the
 * pool and disables clicking until the next Init.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Timers;
using Jalbelio.Navigation;
using Jalbelio.BoardV2;
using AlraVex;
using Jalbelio.Tower.Basement;
using static Jalbelio.Tower.Basement.BasementNavigationChannel;
using static AlraVex.DrabeLia;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Tower;
using static Jalbelio.Tower.TowerNavigationChannel;

namespace Jalbelio.DashboardEvents
{
    /// <summary>
    /// Implements IPoolRelease so that DashboardEventLabelAttacher can release it through
    /// GetComponent&lt;IPoolRelease&gt;.
    /// </summary>
    public class DashboardEventLabel : LanmeLia, IPoolRelease
    {
        public Text text;
        public Image glow;

        /// <summary>
        /// Set true by Init and false by ReleaseObject. OnClick ignores taps while it is false.
        /// </summary>
        public bool canClick;

        /// <summary>
        /// Total pulse length. Each half of DoLabelAnimation takes 0.3 / 2 = 0.15.
        /// </summary>
        protected float animationDuration = 0.3f;
        /// <summary>
        /// Stops repeated Init calls on the same instance from stacking duplicate bus listeners.
        /// </summary>
        protected bool listenersAttached;

        protected DashboardEventsManager eventsManager;
        protected DashboardEvent currentEvent;
        protected Sequence animationSequence;

        public virtual void Init(DashboardEvent e)
        {
            this.currentEvent = e;
            this.canClick = true;

            if (eventsManager == null)
            {
                // Registered only while no manager is held. The instance carried by the request is
                // stored when it is delivered, and OnClick then uses it to call HasActionButton.
                eventBus.AddListener<ProviderRequestAsync<DashboardEventsManager>>(this, Request =>
                {
                    eventsManager = Request.instance;
                });
            }

            SetText();
            AddListeners();
        }

        protected void AddListeners()
        {
            if (listenersAttached)
                return;

            eventBus.AddListener<GameChannel.LanguageUpdated>(this, (GameChannel.LanguageUpdated Event) =>
            {
                SetText();
            });

            eventBus.AddListener<BasementChannel.LightCardObjectAnimationEnd>(this, delegate (BasementChannel.LightCardObjectAnimationEnd Event)
            {
                // Every light card has a real light type, so only a null card is ignored.
                if(Event.card != null)
                {
                    DoLabelAnimation();
                }
            });

            listenersAttached = true;
        }

        protected virtual void SetText()
        {
            if(text != null && currentEvent != null)
            {
                string textString = string.Empty;
                // Basement events show the INVENTORY text instead of their bundle's name key.
                if (DashboardEventsBundles.IsBasementEvent(currentEvent.functionalityBundle))
                {
                    textString = Language.Get("INVENTORY");
                } else
                {
                    textString = Language.Get(DashboardEventsBundles.GetNameLocalizationKey(currentEvent.functionalityBundle));
                }
                text.text = textString;
            }
        }

        public void OnClick()
        {
            if (!canClick)
                return;

            if (currentEvent == null)
                return;

            // EventLabelPressed is published before routing, whichever branch follows.
            eventBus.Publish(new DashboardEventsChannel.EventLabelPressed(currentEvent));
            // In both branches an event with an action button goes to DoEventAction. Otherwise
            // `activeEventPopup` chooses between the event popup and the extended menu.
            if (currentEvent.activeEventPopup)
            {
                if(eventsManager.HasActionButton(currentEvent))
                {
                    DoEventAction();
                } else
                {
                    // The callback only logs an error when the popup fails to open.
                    eventBus.Publish(new NavigationChannel.Open(new DashboardEventPopupScreen(ScreenType.Modal), true, delegate (bool opened) {
                        if (opened == false)
                        {
                            Logger.Error("Could not open active event popup from event label!");
                        }
                    }));
                }

            } else
            {
                if(eventsManager.HasActionButton(currentEvent))
                {
                    DoEventAction();
                } else
                {
                    eventBus.Publish(new NavigationChannel.Open(new ExtendedMenuScreen(ScreenType.Modal)));
                }
            }
        }

        private void DoEventAction()
        {
            // Sale is checked first, so an event that is both a sale and a basement event opens
            // the shop.
            if (currentEvent.IsSaleEvent())
            {
                eventBus.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.MagicShopMetaScreen()));
            } else if(DashboardEventsBundles.IsBasementEvent(currentEvent.functionalityBundle))
            {
                eventBus.Publish(new NavigationChannel.Open(new InventoryScreen(ScreenType.Modal)));
            }
        }

        private void DoLabelAnimation()
        {
            if (this.animationSequence != null)
            {
                // Kill(true) completes the running pulse, leaving glow at 0 and scale at one,
                // before a new pulse starts.
                this.animationSequence.Kill(true);
            }

            this.animationSequence = DOTween.Sequence();
            // From 0 to 0.15 the glow fades to 1 and the label scales to 1.2. From 0.15 to 0.3 the
            // glow fades back to 0 and the scale returns to one.
            this.animationSequence.Insert(0f, this.glow.DOFade(1f, this.animationDuration / 2));
            this.animationSequence.Insert(0f, this.gameObject.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), this.animationDuration / 2f));
            this.animationSequence.Insert(this.animationDuration / 2, this.glow.DOFade(0f, this.animationDuration / 2f));
            this.animationSequence.Insert(this.animationDuration / 2, this.gameObject.transform.DOScale(Vector3.one, this.animationDuration / 2f));
            this.animationSequence.Play();

        }

        public void ReleaseObject()
        {
 
            if (this.listenersAttached == true)
            {
                // Removes every listener on the bus for this object, including the manager request
                // added in Init, so the next Init starts fresh.
                eventBus.RemoveAllListeners(this);

                this.listenersAttached = false;
            }

            PoolManager.ReleaseObject(gameObject);

            // Hook for subclasses to reset their own state on release.
            this.CustomRelease();

            currentEvent = null;
            this.canClick = false;
        }

        protected virtual void CustomRelease()
        {

        }
    }
}
