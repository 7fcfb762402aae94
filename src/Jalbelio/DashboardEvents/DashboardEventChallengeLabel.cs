/*
 * Shows a challenge event's progress and its remaining time in two Text fields. Init hides the
 * object when there is no event or no running countdown; otherwise it requests the events manager
 * through a sticky provider, registers listeners and fills in the texts. Progress comes from the
 * event's limited supply or from the bundle's internal manager, and the timer comes from the
 * event's countdown or from the speed-climber manager's custom timer. The timer is subscribed once
 * per binding, and CustomRelease unsubscribes and resets this so that a later Init subscribes
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Timers;
using static Jalbelio.DashboardEvents.DashboardEventsChannel;

namespace Jalbelio.DashboardEvents
{
    public class DashboardEventChallengeLabel : DashboardEventLabel
    {
        #region Inspector parameters
        public Text progressText;
        public Text timerText;
        #endregion

        #region Private

        /// <summary>
        /// The countdown that drives the timer text; it stays null for bundles without one.
        /// </summary>
        SmarterCountdown eventCounter;
        /// <summary>
        /// Prevents subscribing to the counter more than once per binding.
        /// </summary>
        bool timerTextSet;
        #endregion
        public override void Init(DashboardEvent e)
        {
            if (e == null || e.countdown == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                if (eventsManager == null)
                {
                    EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<DashboardEventsManager>>(this, (ev) => {
                        this.eventsManager = ev.instance;
                    });
                }
                // Clean => Setup => Ready!
                AddListeners();

                // Must be set before SetText, which reads the bundle from it.
                currentEvent = e;
                
                SetText();

                canClick = true;
            }
        }

        protected override void SetText()
        {
            progressText.text = GetProgressText();
            // The first call subscribes and fills in the timer, and later calls only refresh it
            // from the same counter.
            if(!timerTextSet)
            {
                SetTimerText();
                timerTextSet = true;
            }
            else if(eventCounter != null)
            {
                AtTimerUpdate(eventCounter);
            }
        }

        private void AtTimerUpdate(SmarterCountdown instance)
        {
            if (timerText != null)
            {
                timerText.text = instance.GetCurrentStepAsText(true) + " " + Language.Get("LEFT_TEXT");
            }
        }

        private void SetTimerText()
        {
            // Any other bundle leaves eventCounter null, so the timer text is never set for it.
            if (currentEvent.functionalityBundle == "babylon_tower" 
                || currentEvent.functionalityBundle == "special_sale_limited" 
                || currentEvent.functionalityBundle == "win_streak"
                || DashboardEventsBundles.IsXpromoEvent(currentEvent.functionalityBundle))
            {
                eventCounter = currentEvent.countdown;
            }
            else if(currentEvent.functionalityBundle == "speed_climber")
            {
                // Relies on eventsManager having already been supplied by the provider request in
                // Init.
                IDashboardEventInternalManager internalManager = eventsManager.GetEventInternalManager("speed_climber");
                if(internalManager != null)
                {
                    eventCounter = ((SpeedClimberDashboardEventManager)internalManager).GetCustomTimer();
                }
            }

            if (eventCounter != null)
            {
                eventCounter.StepChanged.AddListener(AtTimerUpdate);
                AtTimerUpdate(eventCounter);
            }
        }


        /// <summary>
        /// Builds the text for each bundle; for example, babylon_tower with 12 of 50 gives "12/50 "
        /// followed by the floors label. An unknown bundle throws.
        /// </summary>
        string GetProgressText()
        {
            if (currentEvent.functionalityBundle == "babylon_tower")
            {
                return currentEvent.GetCurrentLimitedSupply().ToString() + "/" + currentEvent.GetLimitedSupplyTarget().ToString() + " " + GetProgressLabel(currentEvent);
            }
            else if(currentEvent.functionalityBundle == "speed_climber"
                || currentEvent.functionalityBundle == "win_streak"
                || DashboardEventsBundles.IsXpromoEvent(currentEvent.functionalityBundle))
            {
                string progressString = string.Empty;
                IDashboardEventInternalManager internalManager = eventsManager.GetEventInternalManager(currentEvent.functionalityBundle);
                if (internalManager != null)
                {
                    progressString = internalManager.GetCurrentProgress() + " / " + internalManager.GetRequiredProgress() + " " + GetProgressLabel(currentEvent);
                }
                return progressString;
            }
            else if(currentEvent.functionalityBundle == "special_sale_limited")
            {
                string progressString = string.Empty;
                progressString = currentEvent.GetCurrentLimitedSupply().ToString() + " " + GetProgressLabel(currentEvent);
                return progressString;
            }
            else
            {
                throw new NotImplementedException("Progress label not implemented for " + currentEvent.functionalityBundle + "!");
            }
        }

        string GetProgressLabel(DashboardEvent e)
        {
            if (e.functionalityBundle == "babylon_tower")
            {
                return Language.Get("FLOORS_TEXT");
            }
            else if (e.functionalityBundle == "speed_climber" || e.functionalityBundle == "win_streak")
            {
                return Language.Get("ROUNDS_TEXT");
            }
            else if(e.functionalityBundle == "special_sale_limited")
            {
                return Language.Get("PACKAGES_TEXT");
            }
            else if (DashboardEventsBundles.IsXpromoEvent(currentEvent.functionalityBundle))
            {
                return Language.Get("FLOORS_TEXT");
            }
            else
            {
                throw new NotImplementedException("Progress label not implemented for " + e.functionalityBundle + "!");
            }
        }

        /// <summary>
        /// Removes the step listener so a released label stops updating, and clears the flag so the
        /// next Init subscribes again.
        /// </summary>
        protected override void CustomRelease()
        {
            timerTextSet = false;
            if(eventCounter != null)
            {
                eventCounter.StepChanged.RemoveListener(AtTimerUpdate);
            }
        }
    }
}
