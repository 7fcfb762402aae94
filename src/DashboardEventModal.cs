/*
 * Shows one dashboard event in a modal. InitModalWithEvent stores the event and its manager, wires
 * the buttons through ThrottleCallback wrappers, then starts a countdown label whose text key is
 * chosen from the event's status at server time. The expand button switches `eventExpanded`,
 * rotates its icon and plays the retract or expand animations, with the content fade-in left to
 * the ExpandAnimationComplete animation callback. Clicks on the action buttons publish
 * DashboardEventsChannel messages. OnDestroy removes the countdown listener and all bus listeners.
 * Subclasses extend the behaviour through the virtual AddListeners, SetUIContent, the Execute
 * click handlers and AtLanguageUpdated.
 */
using Jalbelio.Base;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using Jalbelio.Leaderboard;
using Jalbelio.Timers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* A base class for DashboardEvent modals.
 * This class provides functionality for 
 * timers and event status that drive the Dashboard Event's content.
 */
public class DashboardEventModal : LanmeLia
{
    //EDIT THE FOLLOWING FIELDS TO FIT YOUR MODAL

    [HideInInspector]
    public string eventNameKey;

    /// <summary>
    /// Hidden by SetEventTimer or GetTimeFormatKey whenever no countdown can be shown, including
    /// after the event has ended.
    /// </summary>
    [Header("Dashboard Event Modal")]
    public Text eventTimer;

    /// <summary>
    /// Read in SetUIContent to decide whether both the expand button and the expand content are
    /// active.
    /// </summary>
    public bool expandableContent;
    public Button expandButton;
    public Image expandButtonIcon;
    public GameObject expandContent;

    public Button actionButton;
    public Button popupActionButton;

    protected DashboardEvent dashboardEvent;
    protected DashboardEventsManager dashboardEventsManager;
    protected ILeaderboardTypes   leaderboardTypesManager;

    // ANIMATIONS
    protected const string expandAnimation = "EXPAND_EVENT";
    protected const string retractAnimation = "RETRACT_EVENT";
    /// <summary>
    /// The content fade-in plays only from ExpandAnimationComplete, after the modal's expand
    /// animation has run. The fade-out plays together with the retract animation.
    /// </summary>
    protected const string expandContentAnimation = "CONTENT_FADE_IN";
    protected const string retractContentAnimation = "CONTENT_FADE_OUT";

    /// <summary>
    /// Only this throttle gets an explicit throttleTime of 0.3. The two action throttles keep
    /// ThrottleCallback's default.
    /// </summary>
    protected ThrottleCallback expandButtonClick;
    private ThrottleCallback actionButtonClick;
    private ThrottleCallback popupActionButtonClick;

    // Keep track of if the expand content is being displayed or not
    protected bool eventExpanded;

    // Text for event hours/minutes/timer label
    protected string timeFormatKey;

    private void Start()
    {
        base.Start();
    }

    // Called when the Event is first shown, set up the modal from the event
    public virtual void InitModalWithEvent(DashboardEvent dashboardEvent, DashboardEventsManager dashboardEventsManager)
    {
        // Both fields must be set before SetEventTimer runs, because it returns early and hides
        // the timer when either one is null.
        this.dashboardEvent = dashboardEvent;
        this.dashboardEventsManager = dashboardEventsManager;

        SetUIContent();
        SetEventTimer();

        // allow subclass to add specific listeners
        AddListeners();
    }

    // helper to add events, allow subclass to extend
    protected virtual void AddListeners() 
    {
        eventBus.AddListener<GameChannel.LanguageUpdated>(this, AtLanguageUpdated);
    }

    // Sets all common UI elements for the modal, should be called by subclasses
    public virtual void SetUIContent()
    {
        if (actionButton != null)
        {
            // The button reaches the virtual ExecuteActionButtonClick only through this throttle's
            // Trigger. A subclass override is therefore throttled as well.
            actionButtonClick = new ThrottleCallback(() =>ExecuteActionButtonClick(), "EventActionButtonClick");

            actionButton.onClick.AddListener(delegate {
                actionButtonClick.Trigger();
            });
        }

        if (popupActionButton != null)
        {
            popupActionButtonClick = new ThrottleCallback(() => ExecutePopupActionButtonClick(), "EventPopupActionButtonClick");

            popupActionButton.onClick.AddListener(delegate {
                popupActionButtonClick.Trigger();
            });
        }

        if (expandContent != null)
        {
            // When expandable, the content stays active even while the modal is collapsed. What
            // the user sees is then driven only by the animations.
            expandContent.SetActive(expandableContent);
        }

        if (expandButton != null)
        {
            // Every call to SetUIContent starts the modal collapsed.
            eventExpanded = false;
            expandButton.gameObject.SetActive(expandableContent);

            expandButtonClick = new ThrottleCallback(() =>
            {
                if (!eventExpanded)
                {
                    eventExpanded = true;

                    // flip the icon
                    expandButtonIcon.gameObject.transform.eulerAngles = new Vector3(0f, 0f, -90f);

                    AnimationHelper.StartAllAnimationsInChildren(gameObject, expandAnimation);

                    // Only expanding publishes DetailsOpened. Retracting publishes nothing.
                    eventBus.Publish(new DashboardEventsChannel.DashboardEventDetailsOpened(this.dashboardEvent));
                }
                else
                {
                    eventExpanded = false;

                    // unflip the icon
                    expandButtonIcon.gameObject.transform.eulerAngles = new Vector3(0f, 0f, 90f);

                    AnimationHelper.StartAllAnimationsInChildren(expandContent, retractContentAnimation);
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, retractAnimation);
                }
            }, "dashboardEventExpandClick");
            expandButtonClick.throttleTime = 0.3f;

            expandButton.onClick.AddListener(delegate {
                expandButtonClick.Trigger();
            });
        }
    }

    // animation callback triggering expanded content
    public void ExpandAnimationComplete()
    {
        AnimationHelper.StartAllAnimationsInChildren(expandContent, expandContentAnimation);
    }

    // Sets the timer
    protected void SetEventTimer()
    {
        // Any missing piece hides the timer label, if one exists, and skips the countdown
        // entirely.
        if (dashboardEventsManager == null || dashboardEvent == null || dashboardEvent.countdown == null || eventTimer == null)
        {
            if (eventTimer != null)
            {
                eventTimer.gameObject.SetActive(false);
            }
            return;
        }

        // An empty key means the status is PostEvent or unrecognised. GetTimeFormatKey has already
        // hidden the label in that case.
        timeFormatKey = GetTimeFormatKey();
        if (string.IsNullOrEmpty(timeFormatKey))
            return;

        dashboardEvent.countdown.StepChanged.AddListener(UpdateTimerCountdown);
        // Invoking StepChanged straight away fills the text now, instead of leaving it blank until
        // the countdown's first step change.
        dashboardEvent.countdown.StepChanged.Invoke(dashboardEvent.countdown);

        
    }

    // Which time format text to use based on status?
    protected string GetTimeFormatKey()
    {
        string textKey = string.Empty;
        // Status is judged against the server timestamp, not the device clock.
        int timestamp = dashboardEventsManager.GetTimestampManager().GetServerTimestamp();
        if (dashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.PreEvent)
        {
            textKey = "PRE_EVENT_COUNTDOWN";
        }
        else if (dashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.Active)
        {
            textKey = "ACTIVE_EVENT_COUNTDOWN";
        }
        else if (dashboardEvent.GetCurrentStatus(timestamp) == DashboardEvent.Status.PostEvent)
        {
            if (eventTimer != null)
            {
                eventTimer.gameObject.SetActive(false);
            }   
            return string.Empty;
        }
        else
        {
            if (eventTimer != null)
            {
                eventTimer.gameObject.SetActive(false);
            }
            return string.Empty;
        }

        return textKey;
    }

    // updates the smarter countdown
    protected void UpdateTimerCountdown(SmarterCountdown instance)
    {
        if (eventTimer != null)
        {
            // The key is fixed when SetEventTimer runs, so a later status change keeps the old
            // format until SetEventTimer is called again. `eventNameKey` is itself passed through
            // Language.Get before being substituted for `event_name`.
            eventTimer.text = Language.Get(timeFormatKey, new Dictionary<string, string>()
            {
                {"event_name", Language.Get(eventNameKey) },
                {"countdown", instance.GetCurrentStepAsText() }
            });
        }
    }

    protected virtual void ExecuteActionButtonClick()
    {
        // The action is published only while the event is Active at server time. In any other
        // status the click does nothing.
        if (this.dashboardEvent != null && this.dashboardEventsManager != null && this.dashboardEvent.GetCurrentStatus(this.dashboardEventsManager.GetTimestampManager().GetServerTimestamp()) == DashboardEvent.Status.Active)
        { 
            eventBus.Publish(new DashboardEventsChannel.DashboardActiveEventAction(dashboardEvent, true));
        }
    }

    protected virtual void ExecutePopupActionButtonClick()
    {
        if (this.dashboardEvent != null)
        {
            // Unlike the main action, the popup action has no status check.
            eventBus.Publish(new DashboardEventsChannel.DashboardEventPopupButtonAction(dashboardEvent, true));
        }
    }

    protected virtual void OnDestroy()
    {
        // remove countdown
        if (dashboardEvent != null && dashboardEvent.countdown != null)
        {
            // The countdown belongs to the event rather than the modal, so without this
            // StepChanged would keep calling UpdateTimerCountdown after the modal is destroyed.
            dashboardEvent.countdown.StepChanged.RemoveListener(UpdateTimerCountdown);
        }

        eventBus.RemoveAllListeners(this);
    }

    /// <summary>
    /// Empty by default. Subclasses override it to refresh any localized text when the language
    /// changes.
    /// </summary>
    protected virtual void AtLanguageUpdated(GameChannel.LanguageUpdated e) { }
}
