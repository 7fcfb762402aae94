/*
 * Defines the messages of the dashboard events feature as small classes nested inside
 * DashboardEventsChannel, which derives from GameEvent. Each message only carries data in public
 * fields that its constructor fills, with no logic of its own. Code that raises one builds an
 * instance with the needed values, and listeners tell messages apart by their concrete type. Two
 * of them hand over a DashboardEventsManager reference, so a listener can read current state from
 * that manager rather than from copied data.
 */
using UnityEngine;
using Jalbelio.Events;

namespace Jalbelio.DashboardEvents
{
    /// <summary>
    /// Every message below derives from this class, so code typed against DashboardEventsChannel or
    /// GameEvent accepts any of them.
    /// </summary>
    public class DashboardEventsChannel : GameEvent
    {
        // ** REQUESTS ** - When sent, the manager will reply with specific answers
        public class UpdateEventsDataFromServer : DashboardEventsChannel
        {
            /// <summary>
            /// Stored exactly as passed; what a forced update changes is left to whoever handles
            /// this request.
            /// </summary>
            public bool forceServerUpdate;

            public UpdateEventsDataFromServer(bool forceServerUpdate)
            {
                this.forceServerUpdate = forceServerUpdate;
            }
        }

        // ** INFORMATION ** - WHEN THIS EVENT IS THROWN the user knows that things have happened
        public class UpdatedEventsFromServer : DashboardEventsChannel
        {
            /// <summary>
            /// The message holds no event data itself; listeners are expected to read refreshed
            /// data through this manager reference.
            /// </summary>
            public DashboardEventsManager manager;
            public UpdatedEventsFromServer(DashboardEventsManager manager)
            {
                this.manager = manager;
            }
        }

        // **SETTERS** - Magic to set stuff
        public class SetEventCompleteStatus : DashboardEventsChannel
        {
            /// <summary>
            /// Only one of dashboardEvent and dashboardEventSlug is filled, depending on which
            /// constructor ran; the other keeps its null default, so a handler must check which one
            /// is set.
            /// </summary>
            public DashboardEvent dashboardEvent;
            public string dashboardEventSlug;
            public bool eventCompleted;
            public SetEventCompleteStatus(DashboardEvent dashboardEvent, bool eventCompleted)
            {
                this.dashboardEvent = dashboardEvent;
                this.eventCompleted = eventCompleted;
            }

            public SetEventCompleteStatus(string dashboardEventSlug, bool eventCompleted)
            {
                this.dashboardEventSlug = dashboardEventSlug;
                this.eventCompleted = eventCompleted;
            }
        }

        public class EventCompletedByUser : DashboardEventsChannel
        {
            public DashboardEventsManager manager;
            public DashboardEvent dashboardEvent;
            /// <summary>
            /// The constructor defaults this to false, so only callers that explicitly pass true
            /// mark the completion as coming from debug options.
            /// </summary>
            public bool fromDebugOptions;

            public EventCompletedByUser(DashboardEvent dashboardEvent, DashboardEventsManager manager, bool fromDebugOptions = false)
            {
                this.dashboardEvent = dashboardEvent;
                this.manager = manager;
                this.fromDebugOptions = fromDebugOptions;
            }
        }

        public class EventStatusChanged : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;

            public EventStatusChanged(DashboardEvent dashboardEvent)
            {
                this.dashboardEvent = dashboardEvent;
            }
        }
        
        /// <summary>
        /// No fields: the type alone is the whole message, here and in SaveEventsOnStorage.
        /// </summary>
        public class SpecialSaleEventButtonPressed : DashboardEventsChannel { }

        public class SaveEventsOnStorage : DashboardEventsChannel { }
        
        public class DashboardEventSeen : DashboardEventsChannel
        {
            public DashboardEvent eventSeen;

            public DashboardEventSeen(DashboardEvent eventSeen)
            {
                this.eventSeen = eventSeen;
            }
        }
        
        public class DashboardEventDetailsOpened : DashboardEventsChannel
        {
            public DashboardEvent eventDetailsOpened;

            public DashboardEventDetailsOpened(DashboardEvent eventDetailsOpened)
            {
                this.eventDetailsOpened = eventDetailsOpened;
            }
        }

        public class DashboardActiveEventAction : DashboardEventsChannel
        {
            public DashboardEvent activeEvent;
            /// <summary>
            /// The initializer value is always overwritten, because the only constructor requires
            /// closeModal and assigns it.
            /// </summary>
            public bool closeModal = true;

            public DashboardActiveEventAction(DashboardEvent activeEvent, bool closeModal)
            {
                this.activeEvent = activeEvent;
                this.closeModal = closeModal;
            }
        }

        public class UpdateEventLimitedItems : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;
            public UpdateEventLimitedItems(DashboardEvent dashboardEvent)
            {
                this.dashboardEvent = dashboardEvent;
            }
        }

        public class DashboardEventPopupAction : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;
            public ActionType actionType;

            public DashboardEventPopupAction(DashboardEvent dashboardEvent, ActionType actionType)
            {
                this.dashboardEvent = dashboardEvent;
                this.actionType = actionType;
            }

            /// <summary>
            /// One message type covers the popup's opening, closing and button presses, and the
            /// handler branches on this value.
            /// </summary>
            public enum ActionType
            {
                Open,
                Close,
                ButtonPress
            }
        }

        public class DashboardEventPopupButtonAction : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;
            /// <summary>
            /// As with DashboardActiveEventAction, the constructor always replaces this initial
            /// true.
            /// </summary>
            public bool closeModal = true;

            public DashboardEventPopupButtonAction(DashboardEvent dashboardEvent, bool closeModal)
            {
                this.dashboardEvent = dashboardEvent;
                this.closeModal = closeModal;
            }
        }

        public class EventLabelPressed : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;
            
            public EventLabelPressed(DashboardEvent dashboardEvent)
            {
                this.dashboardEvent = dashboardEvent;
            }
        }

        public class DashboardEventHideLabel : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;

            public DashboardEventHideLabel(DashboardEvent dashboardEvent)
            {
                this.dashboardEvent = dashboardEvent;
            }
        }

        public class DashboardEventTryShowLabel : DashboardEventsChannel
        {
            public DashboardEvent dashboardEvent;

            public DashboardEventTryShowLabel(DashboardEvent dashboardEvent)
            {
                this.dashboardEvent = dashboardEvent;
            }
        }

        public class SetTowerOverlayForEvent : DashboardEventsChannel
        {
            public bool enabled;
            public bool setColor;
            /// <summary>
            /// With the one-argument constructor, setColor stays false and color keeps the default
            /// value of the Color32 struct.
            /// </summary>
            public Color32 color;

            public SetTowerOverlayForEvent(bool enabled)
            {
                this.enabled = enabled;
            }

            /// <summary>
            /// Use this overload when a color should go along with the toggle; setColor tells the
            /// handler whether color was supplied.
            /// </summary>
            public SetTowerOverlayForEvent(bool enabled, bool setColor, Color32 color)
            {
                this.enabled = enabled;
                this.setColor = setColor;
                this.color = color;
            }
        }

		/// <summary>
		/// Carries the three integers exactly as passed; the constructor checks no ranges, so
		/// nothing here ties usefulRank or selectedRank to numberOfCards.
		/// </summary>
		public class DetectiveMagicCardSelected : DashboardEventsChannel
        {
			public int numberOfCards;
			public int usefulRank;
		    public int selectedRank;

            public DetectiveMagicCardSelected(int numberOfCards, int usefulRank, int selectedRank)
            {
                this.numberOfCards = numberOfCards;
                this.usefulRank = usefulRank;
                this.selectedRank = selectedRank;
            }
        }
    }
}
