/*
 * Models one server-configured dashboard event together with the user's local progress on it. The
 * static TryParse methods read the server's JSON "data" array into instances, mapping option
 * strings to enums through the helper parsers, and reject the whole batch if one event fails.
 * GetCurrentStatus and the Is* checks place a caller-supplied timestamp in the Inactive, PreEvent,
 * Active, PostEvent or Finished phase. StartTimer counts down to the next phase boundary and
 * publishes EventStatusChanged when it ends. The seen and started flags only ever go from false to
 * true and publish SaveEventsOnStorage on the EventBus when they change, while CopyUserData moves
 * that user state between instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Timers;
using Jalbelio.Leaderboard;
using SimpleJSON;
using static Jalbelio.DashboardEvents.DashboardEventsChannel;
using DRADAFEN;

namespace Jalbelio.DashboardEvents
{
    /*
     * This class is a model representing a DashboardEvent from the server side.
     */
    [Serializable]
    public class DashboardEvent : BelriLin
    {
        #region Server parameters
        
        public string name;
        public string slug;

        public bool enabled;
        /// <summary>
        /// Timestamp in seconds at which the Active phase begins; the pre-event window is measured
        /// backwards from it.
        /// </summary>
        public int startDateTime;
        /// <summary>
        /// Read from the server but not used by any phase check here; the Active phase ends at
        /// endDateTime.
        /// </summary>
        public int eventDurationInHours;
        /// <summary>
        /// Zero means there is no pre-event phase, so times before startDateTime count as Inactive.
        /// </summary>
        public int preEventDurationInHours;
        /// <summary>
        /// Zero means there is no post-event phase; otherwise the event stays in PostEvent for this
        /// long after endDateTime.
        /// </summary>
        public int postEventDurationInHours;
        /// <summary>
        /// When false, SetEventComplete ignores completion unless its override flag is passed.
        /// </summary>
        public bool hasEventCompleted;
        /// <summary>
        /// Used with abovePayingStatus in IsPayingStatusValid: an exact match is needed when that
        /// flag is false, and this tier or higher is enough when it is true.
        /// </summary>
        public PayingStatus eligiblePayingStatus;
        public EligibleLeaderboard eligibleLeaderboard ;
        public string functionalityBundle;
        public int endDateTime;
        public bool abovePayingStatus;
        /// <summary>
        /// Created by StartTimer and set back to null by StopTimer, so it is null whenever no timer
        /// is running.
        /// </summary>
        public SmarterCountdown countdown;
        public bool preEventPopup;
        public bool activeEventPopup;
        public bool completeEventPopup;
        public bool postEventPopup;
        /// <summary>
        /// Set when either the title label option or the challenge label option is on.
        /// </summary>
        public bool titleLabel;
        public bool isChallenge;
        /// <summary>
        /// Assigned only when isChallenge is true; otherwise it keeps the enum default, Individual.
        /// </summary>
        public ChallengeType challengeType;
        /// <summary>
        /// A null or empty array makes IsPlatformValid reject every platform.
        /// </summary>
        public RuntimePlatform[] eligiblePlatforms;
        public bool hasRewardNotification;
		public bool isDailyChallenge;
		/// <summary>
		/// When true, CheckSanity expects both an active popup and a post-event popup.
		/// </summary>
		public bool separateLeaderboard;
		#endregion

        public enum EligibleLeaderboard {All , Daily , HOF};
        public enum ChallengeType { Individual , Collective }
        
        #region Client state parameters
        /// <summary>
        /// Set only when the server sends limited_items_counter.
        /// </summary>
        [SerializeField] protected bool limitedItems;
        /// <summary>
        /// The counting direction comes from comparing this with endingLimitedItems: a start above
        /// the end counts down, and a start below the end counts up.
        /// </summary>
        [SerializeField] protected int startingLimitedItems;
        [SerializeField] protected int endingLimitedItems;
        [SerializeField] protected int currentLimitedItems;
        [SerializeField] protected bool eventCompletedByUser;
        [SerializeField] protected bool preEventSeen;
        [SerializeField] protected bool postEventSeen;
        [SerializeField] protected bool activeSeen;
        [SerializeField] protected bool completeSeen;
        /// <summary>
        /// Sessions counted while the event is active; IncreaseSessionCount saves after each
        /// change, but the plain setter does not.
        /// </summary>
        [SerializeField] protected int sessionCountDuringActivePeriod;
        [SerializeField] protected bool eventStartedByUser;
        #endregion
		
		/// <summary>
		/// Holds at most one entry, because every lookup for a new timestamp clears it first;
		/// repeated queries for the same second skip the recalculation.
		/// </summary>
		private Dictionary<int, Status> statusCache = new Dictionary<int, Status>();
		
		public DashboardEvent() { }

        public override string ToString()
        {
            // The countdown is shown as H:M:S, or as null when no timer is running.
            return "DashboardEvent: " + this.name + " slug: " + this.slug + " enabled: " + this.enabled + " functionalityBundle: " + this.functionalityBundle +" countdown: "+ (this.countdown == null ? "null" : this.countdown.GetCurrentStepAsClock("H:M:S"));
        }

        private bool HasPreEvent()
        {
            return preEventDurationInHours != 0;
        }

        private bool HasPostEvent()
        {
            return postEventDurationInHours != 0;
        }        

        public bool HasLimitedSupply()
        {
            return this.limitedItems;
        }

        public int GetCurrentLimitedSupply()
        {
            return this.currentLimitedItems;
        }

        /// <summary>
        /// Re-checks the stored counter against the target without changing it; an event without a
        /// limited supply always reports false.
        /// </summary>
        public bool CheckCurrentLimitedSupply()
        {
            if (!HasLimitedSupply())
            {
                return false;
            }
           return UpdateCurrentLimitedSupply(this.currentLimitedItems);
        }
        
        /// <summary>
        /// Stores the new count and reports whether the target has been reached. Example: with
        /// start 100 and end 0 the counter runs down, so 0 returns true and 5 returns false; with
        /// start 0 and end 50, a count of 50 returns true. Equal start and end values throw,
        /// including both being 0 when neither limit came from the server.
        /// </summary>
        public bool UpdateCurrentLimitedSupply(int newLimitedSupply)
        {
            this.currentLimitedItems = newLimitedSupply;
            if (this.startingLimitedItems > this.endingLimitedItems)
            {
                return this.currentLimitedItems <= this.endingLimitedItems;
            }
            else if (this.startingLimitedItems < this.endingLimitedItems)
            {
                return this.currentLimitedItems >= this.endingLimitedItems;
            }

            throw new UnityException(this.name + " : malformed event, \"Start quantity\" is equal to \"End quantity\"!");
        }
        
        public int GetLimitedSupplyStartingAmount()
        {
            return this.startingLimitedItems;
        }

        public int GetLimitedSupplyTarget()
        {
            return this.endingLimitedItems;
        }
        
        public bool IsEventCompletedByUser()
        {
            return this.eventCompletedByUser;
        }

        /// <summary>
        /// Ignored when the server did not set hasEventCompleted, unless ignoreHasSetting forces
        /// it; unlike the seen setters, it publishes nothing.
        /// </summary>
        public void SetEventComplete(bool eventCompleted, bool ignoreHasSetting = false)
        {
            if(this.hasEventCompleted || ignoreHasSetting)
                this.eventCompletedByUser = eventCompleted;
        }

        /// <summary>
        /// Counts as seen when the event has no pre-event phase at all, so callers need not handle
        /// that case separately.
        /// </summary>
        public bool UserHasSeenPreEvent()
        {
            return !HasPreEvent() || preEventSeen;
        }

        public bool UserHasSeenPostEvent()
        {
            return !HasPostEvent() || postEventSeen;
        }

        /// <summary>
        /// Only a change from false to true is applied, so passing false never clears the flag. The
        /// save request is published before the seen notification.
        /// </summary>
        public void SetUserHasSeenPreEvent(bool seen)
        {
            if (seen && this.preEventSeen != seen)
            {
                this.preEventSeen = seen;
                EventBus.Instance.Publish(new SaveEventsOnStorage());
                EventBus.Instance.Publish(new DashboardEventSeen(this));
            }
        }

        public void SetUserHasSeenPostEvent(bool seen)
        {
            if (seen && this.postEventSeen != seen)
            {
                this.postEventSeen = seen;
                EventBus.Instance.Publish(new SaveEventsOnStorage());
                EventBus.Instance.Publish(new DashboardEventSeen(this));
            }
        }

        /// <summary>
        /// Follows the same rule as the other seen setters, and also publishes
        /// DashboardEventTryShowLabel after the save and seen notifications.
        /// </summary>
        public void SetUserHasSeenActive(bool seen)
        {
            if (seen && this.activeSeen != seen)
            {
                this.activeSeen = seen;
                EventBus.Instance.Publish(new SaveEventsOnStorage());
                EventBus.Instance.Publish(new DashboardEventSeen(this));
                EventBus.Instance.Publish(new DashboardEventTryShowLabel(this));
            }
        }

        public void SetUserHasSeenComplete(bool seen)
        {
            if (seen && this.completeSeen != seen)
            {
                this.completeSeen = seen;
                EventBus.Instance.Publish(new SaveEventsOnStorage());
                EventBus.Instance.Publish(new DashboardEventSeen(this));
            }
        }

        public bool GetUserHasSeenComplete()
        {
            return this.completeSeen;
        }

        public bool GetUserHasSeenActive()
        {
            return this.activeSeen;
        }

        /// <summary>
        /// Publishes a save after every increment.
        /// </summary>
        public void IncreaseSessionCount()
        {
            this.sessionCountDuringActivePeriod++;
            EventBus.Instance.Publish(new SaveEventsOnStorage());
        }

        /// <summary>
        /// Sets the count without publishing a save, so the new value is persisted only by a later
        /// save.
        /// </summary>
        public void SetSessionCoundDuringActivePeriod(int sessionCount)
        {
            if (this.sessionCountDuringActivePeriod != sessionCount)
            {
                this.sessionCountDuringActivePeriod = sessionCount;
            }
        }

        public  int GetSessionCoundDuringActivePeriod()
        {
            return this.sessionCountDuringActivePeriod;
        }
        
        /// <summary>
        /// Copies only the user-side flags and the session count; server parameters, limited-supply
        /// fields and the countdown stay as they are in this instance.
        /// </summary>
        public void CopyUserData(DashboardEvent fromEvent)
        {
            this.eventCompletedByUser = fromEvent.eventCompletedByUser;
            this.preEventSeen = fromEvent.preEventSeen;
            this.postEventSeen = fromEvent.postEventSeen;
            this.activeSeen = fromEvent.activeSeen;
            this.completeSeen = fromEvent.completeSeen;
            this.sessionCountDuringActivePeriod = fromEvent.sessionCountDuringActivePeriod;
            this.eventStartedByUser = fromEvent.eventStartedByUser;
        }

        public bool GetUserStartedEvent()
        {
            return this.eventStartedByUser;
        }

        /// <summary>
        /// Like the seen setters, this only ever sets the flag to true, and it saves only when the
        /// value changes.
        /// </summary>
        public void SetUserStartedEvent(bool value)
        {
            if (value && this.eventStartedByUser != value)
            {
                this.eventStartedByUser = value;
                EventBus.Instance.Publish(new SaveEventsOnStorage());
            }
        }

        /// <summary>
        /// Returns the seconds until the next phase boundary by testing the phases in order.
        /// Example with startDateTime 10000 and a converted pre span of 3600: at 5000 the event is
        /// inactive, giving 10000 - 3600 - 5000 = 1400; at 8000 it is in the pre-event phase,
        /// giving 2000. A finished event falls into the last branch and gives a negative value.
        /// </summary>
        public int GetSecondsUntilNextChange(int currentTimestamp)
        {
            int timeRemaining = -1;
            if(IsInactive(currentTimestamp))
            {
                timeRemaining = startDateTime - DateTimeUtil.ConvertHoursToSeconds(preEventDurationInHours) - currentTimestamp;
            }
            else if(IsInPreDuration(currentTimestamp))
            {
                timeRemaining = startDateTime - currentTimestamp;
            }
            else if(IsInPostDuration(currentTimestamp))
            {
                timeRemaining = endDateTime + DateTimeUtil.ConvertHoursToSeconds(postEventDurationInHours) - currentTimestamp;
            }
            else // IsActive
            {
                timeRemaining = endDateTime - currentTimestamp;
            }
            return timeRemaining;
        }

        public int GetSecondsUntilStart(int currentTimestamp)
        {
            int timeRemaining = startDateTime - currentTimestamp;
            return timeRemaining;
        }

        /// <summary>
        /// Does nothing for a finished event or when no time is left, and leaves countdown as it
        /// was.
        /// </summary>
        private void InitTimer(int currentTimestamp, Action finishedCallback)
        {
            if(GetCurrentStatus(currentTimestamp) == Status.Finished)
                return;

            int secondsUntilNextChange = GetSecondsUntilNextChange(currentTimestamp);
            if(secondsUntilNextChange <= 0)
                return;
            // The new countdown replaces the field, and its name is built from
            // functionalityBundle.
            countdown = new SmarterCountdown("Timer_" + functionalityBundle);
            countdown.countToSeconds = secondsUntilNextChange;
            countdown.periodsDisplayCount = 2;
            // When the count finishes, the timer is torn down first, so countdown is already null
            // when the callback and the EventStatusChanged listeners run.
            countdown.StatusChanged.AddListener(delegate (SmarterCountdown.Status status) {
                if (status == SmarterCountdown.Status.Finished)
                {
                    StopTimer();
                    finishedCallback?.Invoke();
                    EventBus.Instance.Publish(new EventStatusChanged(this));
                }
            });
            countdown.StartCount();
        }

        /// <summary>
        /// Removes all step and status listeners, including any added outside this class, before
        /// dropping the reference.
        /// </summary>
        public void StopTimer()
        {
            if (countdown != null)
            {
                countdown.StopCount();
                countdown.StepChanged.RemoveAllListeners();
                countdown.StatusChanged.RemoveAllListeners();
                countdown = null;
            }
        }

        /// <summary>
        /// True only before the first phase: before startDateTime when there is no pre-event, or
        /// before the pre-event start when there is one.
        /// </summary>
        public bool IsInactive(int currentTimestamp)
        {
            if (preEventDurationInHours == 0)
            {
                if (currentTimestamp < startDateTime)
                {
                    return true;
                }
            }
            else
            {
                int preEventStartDateTime = startDateTime - DateTimeUtil.ConvertHoursToSeconds(preEventDurationInHours);
                if (currentTimestamp < preEventStartDateTime)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// The window includes its start and excludes startDateTime, where the Active phase begins.
        /// </summary>
        public bool IsInPreDuration(int currentTimestamp)
        {
            if(preEventDurationInHours == 0)
            {
                return false;
            }
            int preEventStartDateTime = startDateTime - DateTimeUtil.ConvertHoursToSeconds(preEventDurationInHours);
            if (currentTimestamp >= preEventStartDateTime && currentTimestamp < startDateTime)
            {
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Both ends are inclusive, so at exactly endDateTime this returns true while IsActive,
        /// which excludes its end, returns false.
        /// </summary>
        public bool IsInPostDuration(int currentTimestamp)
        {
            if(postEventDurationInHours == 0)
            {
                return false;
            }
            int postEventEndDateTime = endDateTime + DateTimeUtil.ConvertHoursToSeconds(postEventDurationInHours);
            if (currentTimestamp >= endDateTime && currentTimestamp <= postEventEndDateTime)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// The start is inclusive and the end exclusive; this does not depend on the pre-event or
        /// post-event durations.
        /// </summary>
        public bool IsActive(int currentTimestamp)
        {
            int realEventStartDate = startDateTime;
            int realEventEndDate = endDateTime;
            if (currentTimestamp >= realEventStartDate && realEventEndDate > currentTimestamp)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Marked obsolete with the error flag set, so any call to it fails to compile; the
        /// storage-based overload is the one that can be used.
        /// </summary>
        [Obsolete("Cant use this as we have a circular dependecy between leaderboard type and events!", true)]
        public bool IsLeaderboardValid(LeaderboardTypes.Types leaderboardType)
        {
            if(this.eligibleLeaderboard == EligibleLeaderboard.All)
            {
                return true;
            }
            if (this.eligibleLeaderboard == EligibleLeaderboard.Daily && !LeaderboardTypes.IsHOFType(leaderboardType))
            {
                return true;
            }
            if (this.eligibleLeaderboard == EligibleLeaderboard.HOF && LeaderboardTypes.IsHOFType(leaderboardType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null storage passes only when every leaderboard is eligible. Daily needs a tournament
        /// that is not Hall of Fame, and HOF needs one that is.
        /// </summary>
        public bool IsLeaderboardValid(PlayerStorageTowerBase towerStorage)
        {
            if(this.eligibleLeaderboard == EligibleLeaderboard.All)
            {
                return true;
            }
            if (this.eligibleLeaderboard == EligibleLeaderboard.Daily && towerStorage != null && !towerStorage.HallOfFameTournament)
            {
                return true;
            }
            if (this.eligibleLeaderboard == EligibleLeaderboard.HOF && towerStorage != null && towerStorage.HallOfFameTournament)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With abovePayingStatus set, the check uses the enum's underlying order, so any status at
        /// or above the eligible one passes; without it, only an exact match passes.
        /// </summary>
        public bool IsPayingStatusValid(PayingStatus payingStatus)
        {
            PayingStatus userPayingStatus = payingStatus;
            if(abovePayingStatus == false)
            {
                if (eligiblePayingStatus == userPayingStatus)
                {
                    return true;
                }
            }
            else
            {
                if (userPayingStatus >= eligiblePayingStatus)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsPlatformValid(RuntimePlatform platform)
        {
            if(eligiblePlatforms == null || eligiblePlatforms.Length == 0)
            {
                return false;
            }
            for(int platformIndex = 0; platformIndex < eligiblePlatforms.Length; platformIndex++)
            {
                if(eligiblePlatforms[platformIndex] == platform)
                {
                    return true;
                }
            }
            return false;
        }
		
		/// <summary>
		/// Tests the phases from earliest to latest. Example with startDateTime 10000, endDateTime
		/// 20000, a converted pre span of 3600 and a converted post span of 7200: 6000 is Inactive,
		/// 6400 PreEvent, 10000 Active, 20000 PostEvent (because Active excludes its end), 27200
		/// PostEvent and 27201 Finished.
		/// </summary>
		public Status GetCurrentStatus(int currentTimestamp)
		{
            if (statusCache.ContainsKey(currentTimestamp))
            {
                return statusCache[currentTimestamp];
            }
            else
            {
                // Clearing on every miss keeps only the latest timestamp in the cache.
                statusCache.Clear();
                // With no pre-event, times before startDateTime are Inactive, as in IsInactive.
                if (preEventDurationInHours == 0 && currentTimestamp < startDateTime)
                {
                    statusCache[currentTimestamp] = Status.Inactive;
                    return Status.Inactive;
                }
                if (preEventDurationInHours != 0)
                {
                    int preEventStartDateTime = startDateTime - DateTimeUtil.ConvertHoursToSeconds(preEventDurationInHours);
                    if (currentTimestamp < preEventStartDateTime)
                    {
                        statusCache[currentTimestamp] = Status.Inactive;
                        return Status.Inactive;
                    }
                    else if (currentTimestamp >= preEventStartDateTime && currentTimestamp < startDateTime)
                    {
                        statusCache[currentTimestamp] = Status.PreEvent;
                        return Status.PreEvent;
                    }
                }
                
                // This point is reached only at or after startDateTime.
                if (IsActive(currentTimestamp))
                {
                    statusCache[currentTimestamp] = Status.Active;
                    return Status.Active;
                }
                
                if (postEventDurationInHours != 0)
                {
                    int postEventEndDateTime = endDateTime + DateTimeUtil.ConvertHoursToSeconds(postEventDurationInHours);
                    if (currentTimestamp >= endDateTime && currentTimestamp <= postEventEndDateTime)
                    {
                        statusCache[currentTimestamp] = Status.PostEvent;
                        return Status.PostEvent;
                    }
                }
                
                // Any time past the post window, or past endDateTime when there is no post phase,
                // is Finished.
                statusCache[currentTimestamp] = Status.Finished;
                return Status.Finished;
            }
        }
		
		public void StartTimer(int currentTimestamp, Action finishedCallback)
		{
            InitTimer(currentTimestamp, finishedCallback);
		}        
        
        /// <summary>
        /// The end of the post window, or endDateTime itself when there is no post phase.
        /// </summary>
        public int GetExpirationDate()
        {
            return endDateTime + DateTimeUtil.ConvertHoursToSeconds(postEventDurationInHours);
        }

        public bool IsSaleEvent()
        {
            return functionalityBundle == "special_sale" || functionalityBundle == "special_sale_limited";
        }

        public enum Status
        {
            Inactive,
            PreEvent,
            Active,
            PostEvent,
            Finished
        }

        #region Parsing

        /// <summary>
        /// All or nothing: the first event that fails to parse clears the list and returns false,
        /// and an exception while reading the root does the same. The list is never null on return.
        /// </summary>
        public static bool TryParse(string encodedArray, out List<DashboardEvent> events)
        {
            events = new List<DashboardEvent>();
            try
            {
                JSONNode rootNode = JSON.Parse(encodedArray);
                // A missing data field is logged and fails with an empty list.
                if (rootNode["data"] == null)
                {
                    Logger.Info("Could not parse DashboardEvent, data field is empty.");
                    return false;
                }
                JSONArray eventsArray = rootNode["data"].AsArray;
                foreach (JSONNode eventNode in eventsArray)
                {
                    // This instance is replaced through the out parameter of the node overload.
                    DashboardEvent dashboardEvent = new DashboardEvent();
                    if (TryParse(eventNode, out dashboardEvent))
                    {
                        events.Add(dashboardEvent);
                    }
                    else
                    {
                        events.Clear();
                        return false;
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                Logger.Info("Could not parse DashboardEvents from " + encodedArray + ". Message : " + e.Message);
                events.Clear();
                return false;
            }
        }

        /// <summary>
        /// Any exception from the helper parsers, such as an unknown leaderboard, paying status or
        /// platform string, is caught and logged, leaving dashboardEvent null.
        /// </summary>
        public static bool TryParse(JSONNode node, out DashboardEvent dashboardEvent)
        {
            try
            {
                dashboardEvent = new DashboardEvent();

                dashboardEvent.name = node["name"];
                dashboardEvent.slug = node["slug"];
                dashboardEvent.enabled = node["active"].AsBool;
                dashboardEvent.startDateTime = node["options"]["start_datetime"].AsInt;
                dashboardEvent.eventDurationInHours = node["options"]["duration"].AsInt;
                dashboardEvent.preEventDurationInHours = node["options"]["preevent_duration"].AsInt;
                dashboardEvent.postEventDurationInHours = node["options"]["postevent_duration"].AsInt;
                dashboardEvent.hasEventCompleted = node["options"]["has_event_completed"].AsBool;
                // Both fields read the same option: the first picks the tier, and the second
                // decides whether higher tiers also qualify, so "regular+" means regular and
                // above.
                dashboardEvent.eligiblePayingStatus = GetPayinStatusFromString(node["options"]["eligible_payer_status"]);
                dashboardEvent.abovePayingStatus = AbovePayingStatusFromString(node["options"]["eligible_payer_status"]);
                dashboardEvent.eligibleLeaderboard = GetEligibleLeaderboardFromString(node["options"]["eligible_leaderboard"]);
                dashboardEvent.functionalityBundle = node["options"]["functionality_bundle"];
                dashboardEvent.endDateTime = node["options"]["end_datetime"].AsInt;
                dashboardEvent.preEventPopup = node["options"]["preevent_popup"].AsBool;
                dashboardEvent.activeEventPopup = node["options"]["activeevent_popup"].AsBool;
                dashboardEvent.completeEventPopup = node["options"]["completeevent_popup"].AsBool;
                dashboardEvent.postEventPopup = node["options"]["postevent_popup"].AsBool;
                dashboardEvent.titleLabel = node["options"]["event_title_label"].AsBool || node["options"]["challenge_label"].AsBool;
                dashboardEvent.hasRewardNotification = node["options"]["reward_notification"].AsBool;
                dashboardEvent.isDailyChallenge = node["options"]["daily_challenge"].AsBool;
                dashboardEvent.separateLeaderboard = node["options"]["has_leaderboard"].AsBool;

                // A missing start value keeps the field's default of 0.
                if (node["options"]["limited_items_start"] != null)
                {
                    dashboardEvent.startingLimitedItems = node["options"]["limited_items_start"].AsInt;
                }

                dashboardEvent.endingLimitedItems = 0;
                if (node["options"]["limited_items_end"] != null)
                {
                    dashboardEvent.endingLimitedItems = node["options"]["limited_items_end"].AsInt;
                }

                // The presence of this counter, not the start or end options, decides whether the
                // event has a limited supply.
                if (node["limited_items_counter"] != null)
                {
                    dashboardEvent.limitedItems = true;
                    dashboardEvent.currentLimitedItems = node["limited_items_counter"].AsInt;
                }
                else
                {
                    dashboardEvent.limitedItems = false;
                }

                dashboardEvent.isChallenge = node["options"]["challenge_label"].AsBool;

                if(dashboardEvent.isChallenge)
                {
                    // The boolean option maps true to Individual and false to Collective.
                    dashboardEvent.challengeType = GetChallengeType(node["options"]["challenge_type"].AsBool);
                }

                // Platform strings are mapped one by one, so a single unknown entry fails the
                // whole event.
                dashboardEvent.eligiblePlatforms = GetPlatformsFromArray(node["options"]["eligible_platforms"].AsArray);
                // Sanity problems are only logged and do not fail the parse.
                dashboardEvent.CheckSanity();
                return true;
            }
            catch (Exception exc)
            {
                Logger.Info("Could not parse DashboardEvent from " + node.ToString() + ". Message : " + exc.Message);
                dashboardEvent = null;
                return false;
            }
        }
        
        /// <summary>
        /// Empty input falls back to All, while other unrecognised values throw, and TryParse turns
        /// that into a failed parse. Matching is case-sensitive.
        /// </summary>
        public static EligibleLeaderboard GetEligibleLeaderboardFromString(string leaderboardType)
        {
            if(String.IsNullOrEmpty(leaderboardType))
            {
                Logger.Info("GetEligibleLeaderboardFromString is null or empty, using default case: All");
                return EligibleLeaderboard.All;
            }
            switch (leaderboardType)
            {
                case "leaderboard":
                    return EligibleLeaderboard.Daily;
                case "HoF":
                    return EligibleLeaderboard.HOF;
                case "all":
                    return EligibleLeaderboard.All;
            }
            throw new UnityException("Unknown eligible leaderboard for dashboard events: "+ leaderboardType);
        }

        /// <summary>
        /// Matches by substring in this order, so both "whale" and "whale+" give whale. Empty input
        /// gives nonPayer, and AbovePayingStatusFromString turns the above flag on for the same
        /// input.
        /// </summary>
        public static PayingStatus GetPayinStatusFromString(string payingStatus)
        {
            if(String.IsNullOrEmpty(payingStatus))
            {
                Logger.Info("GetPayinStatusFromString is null or empty, using default case: NonPayer_Plus");
                return PayingStatus.nonPayer;
            }
            if(payingStatus.Contains("non-payer"))
            {
                return PayingStatus.nonPayer;
            }
            if (payingStatus.Contains("regular"))
            {
                return PayingStatus.regular;
            }
            if (payingStatus.Contains("dolphin"))
            {
                return PayingStatus.dolphin;
            }
            if (payingStatus.Contains("whale"))
            {
                return PayingStatus.whale;
            }
            throw new UnityException("Unknown paying status for dashboard event: "+payingStatus);
        }
        
        /// <summary>
        /// True when the string contains a plus sign or is empty.
        /// </summary>
        public static bool AbovePayingStatusFromString(string payingStatus)
        {
            if(String.IsNullOrEmpty(payingStatus))
            {
                Logger.Info("AbovePayingStatusFromString is null or empty, using default case: NonPayer_Plus");
                return true;
            }
            if(payingStatus.Contains("+"))
            {
                return true;
            }
            return false;
        }

        public static ChallengeType GetChallengeType(bool challengeType)
        {
            if(challengeType)
            {
                return ChallengeType.Individual;
            }
            return ChallengeType.Collective;
        }

        /// <summary>
        /// Case-insensitive; empty input gives Collective, and other unknown text throws. TryParse
        /// uses the boolean overload instead.
        /// </summary>
        public static ChallengeType GetChallengeType(string challengeType)
        {
            if (String.IsNullOrEmpty(challengeType))
            {
                return ChallengeType.Collective;
            }
            switch (challengeType.ToLower())
            {
                case "individual": 
                    return ChallengeType.Individual;
                case "collective": 
                    return ChallengeType.Collective;
            }

            throw new UnityException("Unknown Challenge type received from server!");
        }

        /// <summary>
        /// A null array yields null, which IsPlatformValid treats as having no eligible platform;
        /// each entry is mapped by ParseRuntimePlatform.
        /// </summary>
        public static RuntimePlatform[] GetPlatformsFromArray(JSONArray jsonArray)
        {
            if(jsonArray == null)
            {
                return null;
            }
            int count = jsonArray.Count;
            RuntimePlatform[] platfomrs = new RuntimePlatform[count];
            for(int platformIndex = 0; platformIndex < count; platformIndex++)
            {
                platfomrs[platformIndex] = ParseRuntimePlatform(jsonArray[platformIndex]);
            }
            return platfomrs;
        }

        /// <summary>
        /// Only four lowercase names are recognised, android, ios, editor and canvas, and anything
        /// else throws.
        /// </summary>
        private static RuntimePlatform ParseRuntimePlatform(string platform)
        {
            switch (platform)
            {
                case "android": return RuntimePlatform.Android;
                case "ios": return RuntimePlatform.IPhonePlayer;
                case "editor": return RuntimePlatform.OSXEditor;
                case "canvas": return RuntimePlatform.WebGLPlayer;
                default: throw new UnityException("Unknow paltform " + platform);
            }
        }

        /// <summary>
        /// Reports configuration problems for events with a separate leaderboard through
        /// Logger.DebugException, without throwing.
        /// </summary>
        private void CheckSanity()
        {
            if(separateLeaderboard)
            {
                if(!activeEventPopup)
                {
                    Logger.DebugException(new UnityException(this.slug + 
                        " event has separate leaderboard, but is missing active event popup!"));
                }

                // The post-event popup counts as missing if its flag is off or if there is no
                // post-event phase to show it in.
                if(!postEventPopup || postEventDurationInHours == 0)
                {
                    Logger.DebugException(new UnityException(this.slug + 
                        " event has separate leaderboard, but is missing post event popup!"));
                }
            }
        }
        #endregion

    }
}
