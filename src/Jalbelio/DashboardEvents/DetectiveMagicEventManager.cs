// inherits from BelriLin
using DG.Tweening;
using static GameChannel;
using Jalbelio.Base;
using Jalbelio.BoardV2;
using Jalbelio.Currencies;
using Jalbelio.DashboardEvents;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.Framework.FTUE;
using Jalbelio.Navigation;
using static Jalbelio.Tower.TowerNavigationChannel;
using static AlraVex.DrabeLia;
using static ShopChannel;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace Jalbelio.DashboardEvents
{
	/// <summary>
	/// Tracks the Detective Magic tutorial for the magic_discover dashboard event. It keeps the
	/// step in FTUE storage under detective_magic and keeps in PlayerPrefs the slug of the event
	/// that the step belongs to. It opens the tutorial screen at game start, or after certain
	/// screens auto-close, when the tutorial is unfinished, the active event has been seen and the
	/// board has at least three blocked tableau cards.
	/// </summary>
	public class DetectiveMagicEventManager : BelriLin, IDashboardEventInternalManager
    {
        /// <summary>
        /// PlayerPrefs key holding the slug of the event the stored step was recorded for.
        /// </summary>
        private const string lastDetectiveMegicSlugKey = "last_detective_magic_slug";

        private IFtueStorage towerFtueStorage;
        private DashboardEventsManagerMHModule module;
        private DashboardEventsManager eventsManager;
        private bool listenersAdded = false;
        /// <summary>
        /// Set when the screen is opened, so each instance publishes it at most once.
        /// </summary>
        private bool modalOpened = false;

        public DetectiveMagicEventManager()
        {
            if (listenersAdded == false)
            {
                // Listeners are added and the step check runs once, at construction.
                listenersAdded = true;
                AddListeners();
                TryResetFTUEStep();
            }
        }

        public void AddListeners()
        {
            module = GetMHModule<DashboardEventsManagerMHModule>();

            EventBus.Instance.AddListener<ProviderRequestAsync<DashboardEventsManager>>(this, (e) => { eventsManager = e.instance; });
            EventBus.Instance.AddListener<ProviderRequestAsync<IFtueStorage>>(this, (e) => { towerFtueStorage = e.instance; });
            EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, (e) => {

                // Type names are compared, so any class with the same name as these two screens
                // matches; the screen opens 0.1 seconds after the close notification.
                if (e.sender.GetType().Name == typeof(DashboardEventPopupScreen).Name || e.sender.GetType().Name == typeof(ProfileMenuScreen).Name)
                {
                    Sequence sequence = DOTween.Sequence();
                    sequence.AppendInterval(0.1f);
                    sequence.AppendCallback(() => { ShowFTUEScreen(); });
                    sequence.Play();
                }


            });

            EventBus.Instance.AddListener<GameChannel.StartGame>(this, (e) => {

                // Each game start re-evaluates whether to show the tutorial.
                ShowFTUEScreen();

            });
           
        }

        public string GetManagerEventBundle()
        {
            return "magic_discover";
        }

        private string GetCurrentEventSlug()
        {
            // Stays empty when no events manager or active event is known.
            string eventSlug = string.Empty;

            if (eventsManager != null && eventsManager.GetActiveEvent() != null)
            {
                eventSlug = eventsManager.GetActiveEvent().slug;
            }

            return eventSlug;
        }

        private int GetCurrentFTUEStep()
        {
            if (towerFtueStorage != null)
            {
                return towerFtueStorage.GetStepFor("detective_magic");
            }
            else
            {
                // Without storage the step reads as 0, which is PopupNotSeen.
                return 0;
            }
        }

        private void TryResetFTUEStep ()
        {
            string lastKey = PlayerPrefs.GetString(lastDetectiveMegicSlugKey, string.Empty);
            int currentStep = GetCurrentFTUEStep();

            // A stored slug that differs from the current one means a new event, so the step goes
            // back to PopupNotSeen and finished is cleared; for example, stored "a" with current
            // "b" resets, while an empty stored slug only records the current one.
            if (!string.IsNullOrEmpty(lastKey) && lastKey != GetCurrentEventSlug())
            {
                PlayerPrefs.SetString(lastDetectiveMegicSlugKey, GetCurrentEventSlug());
                towerFtueStorage.SetStepFor((int) FTUESteps.PopupNotSeen, "detective_magic");
                towerFtueStorage.SetFinished(false, "detective_magic");
            }
            else
            {
                PlayerPrefs.SetString(lastDetectiveMegicSlugKey, GetCurrentEventSlug());
            }
        }

        public void MarkPopupSeen()
        {
            if (towerFtueStorage != null)
            {
                // The slug is saved with the step so that TryResetFTUEStep ties this progress to
                // the current event.
                PlayerPrefs.SetString(lastDetectiveMegicSlugKey, GetCurrentEventSlug());
                towerFtueStorage.SetStepFor((int) FTUESteps.PopupSeen, "detective_magic");
            }
        }

        public void MarkFTUEComplete()
        {
            if (towerFtueStorage != null)
            {
                PlayerPrefs.SetString(lastDetectiveMegicSlugKey, GetCurrentEventSlug());
                towerFtueStorage.SetStepFor((int) FTUESteps.UsedFTUEMagic, "detective_magic");
                towerFtueStorage.SetFinished(true, "detective_magic");
            }
        }

        public bool HasSeenFTUEPopup()
        {
            // Any step from PopupSeen onward counts as seen.
            if (towerFtueStorage != null && towerFtueStorage.GetStepFor("detective_magic") >= (int)FTUESteps.PopupSeen)
            {
                return true;
            }

            return false;
        }

        public bool IsFTUEComplete()
        {
            // Only a known step below UsedFTUEMagic is incomplete; with no storage this returns
            // true, so ShowFTUEScreen opens nothing.
            if (towerFtueStorage != null && towerFtueStorage.GetStepFor("detective_magic") < (int)FTUESteps.UsedFTUEMagic)
            {
                return false;
            }

            return true;
        }

        private bool Condition_ActivePopupSeeen()
        {

            if (eventsManager != null && eventsManager.GetActiveEvent() != null &&
               eventsManager.GetActiveEvent().GetUserHasSeenActive() == true)
            {
                return true;
            }

            return false;
        }

        private bool Condition_FaceDownCards()
        {

            if (GameKlondikeBase.Instance != null)
            {
                // Sums blocked cards over all tableau piles; for example, piles with 0, 1 and 2
                // blocked cards give 3, which is enough.
                var facedownCount = 0;
                SolitaireBoardModel board = GameKlondikeBase.Instance.GetUserBoard();

                if (board != null)
                {
                    foreach (Pile p in board.boardController.boardState.GetTableauPiles())
                    {
                        facedownCount += p.GetBlockedCards().Count;
                    }
                }


                if (facedownCount >= 3)
                {
                    return true;
                }

            }

            return false;
        }

        private void ShowFTUEScreen()
        {
            if (modalOpened == true)
                return;

            // The flag is set before publishing, so a second trigger during opening returns early.
            if (IsFTUEComplete() == false && Condition_ActivePopupSeeen() && Condition_FaceDownCards())
            {
                modalOpened = true;
                EventBus.Instance.Publish(new NavigationChannel.Open(new DetectiveMagicFTUEScreen(Navigation.Manager.ScreenType.Modal)));
            }
        }

        public void RemoveListeners()
        {
            EventBus.Instance.RemoveAllListeners(this);       
        }

        /// <summary>
        /// The event's progress is the tutorial step; it is done once the FTUE magic was used.
        /// </summary>
        public int GetCurrentProgress()
        {
            return GetCurrentFTUEStep();
        }

        public int GetRequiredProgress()
        {
            // The step reaches this requirement at UsedFTUEMagic, whose numeric value is 2.
            return (int) FTUESteps.UsedFTUEMagic;
        }

        /// <summary>
        /// The order sets the numeric values 0, 1 and 2, which the step comparisons depend on.
        /// </summary>
        public enum FTUESteps
        {
            PopupNotSeen,
            PopupSeen,
            UsedFTUEMagic
        }
    } 
}
