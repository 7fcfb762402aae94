/*
 * Builds hard-coded DashboardEvent objects for testing, one factory per event type. Each factory
 * creates a fresh instance and fills in its schedule, eligibility, popup and challenge fields.
 * Schedules come in two styles: some factories anchor startDateTime at a fixed UTC instant, while
 * others set it ten seconds before the current time. In both styles endDateTime is derived from
 * eventDurationInHours in seconds, so the duration must be assigned before the end is computed.
 * GetMockupServerEvents builds an empty list, and overrideServerData is a shared static flag that
 * starts false.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Currencies;

namespace Jalbelio.DashboardEvents.Testing {
	/// <summary>
	/// Static, so the factories need no instance and overrideServerData is one value shared by
	/// every caller.
	/// </summary>
	public static class DashboardEventsMockupServerData {

		/// <summary>
		/// Allocates and returns a new, empty list on each read. No factory below adds to it, so
		/// callers get zero events and can change the result without affecting later reads.
		/// </summary>
		public static List<DashboardEvent> GetMockupServerEvents {
			get {
				var eventsArray = new List<DashboardEvent>();

				return eventsArray;
			}
		}



		/// <summary>
		/// Fixed-start event with endDateTime = start + 24 * 3600 = start + 86400 and
		/// postEventDurationInHours of zero. Its bundle is in the default supported list but has no
		/// reward entry, so GetRewardForEvent gives -1 and GetRewardTypeForEvent throws for it.
		/// </summary>
		private static DashboardEvent MightyMultiplierEvent() {
			var data = new DashboardEvent();
			data.name = "Mighty Multiplier";
			data.slug = "mighty_multiplier_1";
			data.enabled = true;
			data.eventDurationInHours = 24;
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = false;
			// Every factory uses this eligibility: the nonPayer paying status with
			// abovePayingStatus true, all leaderboards, and every platform DeviceUtils reports.
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "mighty_multiplier";

            var testStartDateTimeUTC = new DateTime(2018, 8, 8, 12, 38, 00, DateTimeKind.Utc);
			// endDateTime adds eventDurationInHours * 3600 to this value, so the timestamp is
			// handled in seconds.
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
			// Reads eventDurationInHours, which is why the duration is assigned earlier in the
			// method.
			data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;
			return data;
		}




		/// <summary>
		/// Relative-start event. preEventPopup, activeEventPopup and titleLabel are all false; it
		/// is the only factory here with activeEventPopup false.
		/// </summary>
		private static DashboardEvent MagicAlmightyEvent() {
			var data = new DashboardEvent();
			data.name = "Magic Almighty";
			data.slug = "magic_almighty_1";
			data.enabled = true;
			// Ten seconds in the past, so the start already lies behind the current time when the
			// event is built.
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc() - 10;
			data.eventDurationInHours = 24;
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 24;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "magic_almighty";
			// Uses a second clock read instead of startDateTime, so the stored span is 86400 + 10
			// = 86410 seconds, or slightly more if the clock advances between the two reads.
			data.endDateTime = DateTimeUtil.GetUnixTimestampUtc() + (data.eventDurationInHours * 3600);
			data.preEventPopup = false;
			data.activeEventPopup = false;
			data.titleLabel = false;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;
            data.separateLeaderboard = false;
            return data;
		}




		/// <summary>
		/// Same shape as MightyMultiplier but with a 24-hour post-event duration. the_elevator is
		/// supported by default and has no reward entry.
		/// </summary>
		private static DashboardEvent TheElevatorEvent() {
			var data = new DashboardEvent();
			data.name = "The Elevator";
			data.slug = "the_elevator_1";
			data.enabled = true;
			data.eventDurationInHours = 24;
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 24;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "the_elevator";

			var testStartDateTimeUTC = new DateTime(2018, 6, 6, 9, 00, 00, DateTimeKind.Utc);
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
			data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;
			return data;
		}




		/// <summary>
		/// Anchored at the same UTC instant as SpeedClimber, with 24-hour phases on both sides of
		/// the event.
		/// </summary>
		private static DashboardEvent MakeYourFameEvent() {
			var data = new DashboardEvent();
			data.name = "Make Your Fame";
			data.slug = "make_your_fame_1";
			data.enabled = true;
			data.eventDurationInHours = 24;
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 24;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "make_your_fame";

			var testStartDateTimeUTC = new DateTime(2018, 8, 14, 9, 00, 00, DateTimeKind.Utc);
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
			data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;

			return data;
		}




		/// <summary>
		/// special_sale is in both default lists, so IsSuportedEvent and EventHasAction both return
		/// true for it.
		/// </summary>
		private static DashboardEvent SpecialSaleEvent() {
			var data = new DashboardEvent();
			data.name = "Special Sale";
			data.slug = "special_sale_1";
			data.enabled = true;
			data.eventDurationInHours = 24;
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "special_sale";

			var testStartDateTimeUTC = new DateTime(2018, 8, 8, 12, 50, 00, DateTimeKind.Utc);
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
			data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;
			return data;
		}




		/// <summary>
		/// The only factory that combines the relative schedule with a Collective challenge.
		/// Limited-supply progress is randomized each time it is built, so two calls return events
		/// with different current supply.
		/// </summary>
		private static DashboardEvent SpecialSaleLimitedEvent() {
			var data = new DashboardEvent();
			data.name = "Special Sale Limited";
			data.slug = "special_sale_limited_1";
			data.enabled = true;
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc() - 10;
			data.eventDurationInHours = 24;
            data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "special_sale_limited";
			data.endDateTime = DateTimeUtil.GetUnixTimestampUtc() + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.isChallenge = true;
			data.challengeType = DashboardEvent.ChallengeType.Collective;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();
			data.hasRewardNotification = false;
			// Runs after every other field is set, and draws its bounds from the event's own
			// starting-amount and target getters.
			data.UpdateCurrentLimitedSupply(UnityEngine.Random.Range(data.GetLimitedSupplyStartingAmount(), data.GetLimitedSupplyTarget())); // start global limited sale event with some random progress
			return data;
		}




		/// <summary>
		/// Shortest event: one hour, so endDateTime = start + 3600. It pays Magic, with
		/// babylon_tower_magic_reward (default 3) as the amount.
		/// </summary>
		public static DashboardEvent BabylonTowerEvent() {
			var data = new DashboardEvent();
			data.name = "Babylon Tower";
			data.slug = "babylon_tower_2";
			data.enabled = true;
			// Must stay above the endDateTime line, which reads it.
			data.eventDurationInHours = 1;

			var testStartDateTimeUTC = new DateTime(2018, 5, 15, 11, 00, 00, DateTimeKind.Utc);
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
			data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 24;
			// Built already completed, like SpeedClimber, WinStreak and both xpromo events.
			data.hasEventCompleted = true;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "babylon_tower";
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.isChallenge = true;
			data.challengeType = DashboardEvent.ChallengeType.Collective;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();
			data.hasRewardNotification = true;
			data.UpdateCurrentLimitedSupply(UnityEngine.Random.Range(data.GetLimitedSupplyStartingAmount(), data.GetLimitedSupplyTarget())); // start global limited sale event with some random progress
			return data;
		}




		/// <summary>
		/// Relative-schedule 24-hour event. multiboost is supported by default and has no reward
		/// entry.
		/// </summary>
		private static DashboardEvent MultiboostEvent() {
			var data = new DashboardEvent();
			data.name = "Multiboost";
			data.slug = "multiboost_1";
			data.enabled = true;
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc() - 10;
			data.eventDurationInHours = 24;
			data.preEventDurationInHours = 24;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "multiboost";
			data.endDateTime = DateTimeUtil.GetUnixTimestampUtc() + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;
			return data;
		}




		/// <summary>
		/// Eight-day event: 24 * 8 = 192 hours, so endDateTime is now + 691200 seconds. The
		/// pre-event window is 24 * 3 = 72 hours.
		/// </summary>
		private static DashboardEvent WinterHolidaysEvent() {
			var data = new DashboardEvent();
			data.name = "Winter Holidays";
			data.slug = "winter_holidays_1";
			data.enabled = true;
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc() - 10;
			data.eventDurationInHours = 24*8;
			data.preEventDurationInHours = 24*3;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = false;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "winter_holidays";
			data.endDateTime = DateTimeUtil.GetUnixTimestampUtc() + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();
			data.isDailyChallenge = false;
			data.isChallenge = false;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = false;
			return data;
		}




		/// <summary>
		/// Ten-day daily challenge: 10 * 24 = 240 hours gives endDateTime = start + 864000 seconds.
		/// It pays Magic, with the speed_climber_reward_amount property (default 1) as the amount.
		/// </summary>
		private static DashboardEvent SpeedClimberEvent() {
			var data = new DashboardEvent();
			data.name = "Speed Climber";
			data.slug = "speed_climber_2";
			data.enabled = true;
			data.eventDurationInHours = 10 * 24;
			data.preEventDurationInHours = 2*24;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = true;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "speed_climber";

			var testStartDateTimeUTC = new DateTime(2018, 8, 14, 9, 00, 00, DateTimeKind.Utc);
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
			data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = true;
			data.isChallenge = true;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = true;
			return data;
		}




		/// <summary>
		/// 48-hour daily challenge on the relative schedule, ending at now + 172800 seconds. Its
		/// reward is win_streak_reward (default 1), in the currency named by
		/// generic_secondary_reward_type.
		/// </summary>
		public static DashboardEvent WinStreakEvent() {
			var data = new DashboardEvent();
			data.name = "Win Streak";
			data.slug = "win_streak_1";
			data.enabled = true;
			data.startDateTime = DateTimeUtil.GetUnixTimestampUtc() - 10;
			data.eventDurationInHours = 48;
			data.preEventDurationInHours = 48;
			data.postEventDurationInHours = 0;
			data.hasEventCompleted = true;
			data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
			data.abovePayingStatus = true;
			data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
			data.functionalityBundle = "win_streak";
			data.endDateTime = DateTimeUtil.GetUnixTimestampUtc() + (data.eventDurationInHours * 3600);
			data.preEventPopup = true;
			data.activeEventPopup = true;
			data.titleLabel = true;
			data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

			data.isDailyChallenge = true;
			data.isChallenge = true;
			data.challengeType = DashboardEvent.ChallengeType.Individual;
			data.hasRewardNotification = true;
			return data;
		}




		/// <summary>
		/// Slug basement_1 and bundle basement_1_quick differ, and the module's lookups use the
		/// bundle, which is in both default lists. The 1000-hour duration puts endDateTime
		/// 3,600,000 seconds after the start.
		/// </summary>
		public static DashboardEvent BasementEvent()
        {
            var data = new DashboardEvent();
            data.name = "Basement";
            data.slug = "basement_1";
            data.enabled = true;
            data.eventDurationInHours = 1000;
            data.preEventDurationInHours = 48;
            data.postEventDurationInHours = 48;
            data.hasEventCompleted = false;
            data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
            data.abovePayingStatus = true;
            data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
            data.functionalityBundle = "basement_1_quick";

            var testStartDateTimeUTC = new DateTime(2018, 5, 2, 10, 50, 00, DateTimeKind.Utc);
            data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
            data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
            data.preEventPopup = true;
            data.activeEventPopup = true;
            data.postEventPopup = true;
            data.titleLabel = true;
            data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

            data.isDailyChallenge = false;
            data.isChallenge = false;
            data.challengeType = DashboardEvent.ChallengeType.Individual;
            data.hasRewardNotification = false;
            // Basement, BasementWithScraps and TrickOrTreat set this true. Several factories never
            // assign it, leaving the DashboardEvent default.
            data.separateLeaderboard = true;
            return data;
        }




        /// <summary>
        /// Slug and bundle are both xpromo_challenge_bis_tow, which GetRewardForEvent maps to
        /// xpromo_reward_bis_to_tow (remote key the_tower_reward, default 10), paid in Multiplier.
        /// The bundle is not in the default supported_events list, so IsSuportedEvent returns false
        /// for it unless that property changes. Pre- and post-event durations are one hour each.
        /// </summary>
        public static DashboardEvent TheTower() {
            var data = new DashboardEvent();
            data.name = "The Tower";
            data.slug = "xpromo_challenge_bis_tow";
            data.enabled = true;
            data.eventDurationInHours = 1000;
            data.preEventDurationInHours = 1;
            data.postEventDurationInHours = 1;
            data.hasEventCompleted = true;
            data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
            data.abovePayingStatus = true;
            data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
            data.functionalityBundle = "xpromo_challenge_bis_tow";

            var testStartDateTimeUTC = new DateTime(2018, 8, 10, 10, 10, 00, DateTimeKind.Utc);
            data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
            data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
            data.preEventPopup = false;
            data.activeEventPopup = true;
            // Only the two xpromo factories set completeEventPopup.
            data.completeEventPopup = true;
            data.postEventPopup = true;
            data.titleLabel = true;
            data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

            data.isDailyChallenge = false;
            data.isChallenge = true;
            data.challengeType = DashboardEvent.ChallengeType.Individual;
            data.hasRewardNotification = true;
            data.separateLeaderboard = false;
            return data;
        }



        /// <summary>
        /// Reverse direction of TheTower. Bundle xpromo_challenge_tow_bis maps to
        /// xpromo_reward_tow_to_bis (default 10), also paid in Multiplier, over a 24-hour duration.
        /// </summary>
        public static DashboardEvent TheBistro() {
            var data = new DashboardEvent();
            data.name = "The Bistro";
            data.slug = "xpromo_challenge_tow_bis";
            data.enabled = true;
            data.eventDurationInHours = 24;
            data.preEventDurationInHours = 24;
            data.postEventDurationInHours = 24;
            data.hasEventCompleted = true;
            data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
            data.abovePayingStatus = true;
            data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
            data.functionalityBundle = "xpromo_challenge_tow_bis";

            var testStartDateTimeUTC = new DateTime(2018, 9, 27, 7, 00, 00, DateTimeKind.Utc);
            data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
            data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
            data.preEventPopup = false;
            data.activeEventPopup = true;
            data.completeEventPopup = true;
            data.postEventPopup = true;
            data.titleLabel = true;
            data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

            data.isDailyChallenge = false;
            data.isChallenge = true;
            data.challengeType = DashboardEvent.ChallengeType.Individual;
            data.hasRewardNotification = true;
            data.separateLeaderboard = false;
            return data;
        }




        /// <summary>
        /// Same schedule shape as BasementEvent but with slug basement_4. Its bundle
        /// basement_2_quick is in neither default list, so IsSuportedEvent and EventHasAction both
        /// return false for it under default configuration.
        /// </summary>
        public static DashboardEvent BasementWithScrapsEvent()
        {
            var data = new DashboardEvent();
            data.name = "Basement";
            data.slug = "basement_4";
            data.enabled = true;
            data.eventDurationInHours = 1000;
            data.preEventDurationInHours = 48;
            data.postEventDurationInHours = 48;
            data.hasEventCompleted = false;
            data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
            data.abovePayingStatus = true;
            data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
            data.functionalityBundle = "basement_2_quick";

            var testStartDateTimeUTC = new DateTime(2018, 10, 1, 6, 00, 00, DateTimeKind.Utc);
            data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
            data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
            data.preEventPopup = true;
            data.activeEventPopup = true;
            data.postEventPopup = true;
            data.titleLabel = true;
            data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

            data.isDailyChallenge = false;
            data.isChallenge = false;
            data.challengeType = DashboardEvent.ChallengeType.Individual;
            data.hasRewardNotification = false;
            data.separateLeaderboard = true;
            return data;
        }




        /// <summary>
        /// trick_or_treat_regular is not in the default supported list and has no reward entry, so
        /// GetRewardForEvent returns -1 and GetRewardTypeForEvent throws for it.
        /// </summary>
        public static DashboardEvent TrickOrTreat ()
        {
            var data = new DashboardEvent();
            data.name = "TrickOrTreat";
            data.slug = "trick_or_treat_dev";
            data.enabled = true;
            data.eventDurationInHours = 1000;
            data.preEventDurationInHours = 48;
            data.postEventDurationInHours = 48;
            data.hasEventCompleted = false;
            data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
            data.abovePayingStatus = true;
            data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
            data.functionalityBundle = "trick_or_treat_regular";

            var testStartDateTimeUTC = new DateTime(2018, 10, 9, 6, 00, 00, DateTimeKind.Utc);
            data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
            data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
            data.preEventPopup = true;
            data.activeEventPopup = true;
            data.postEventPopup = true;
            data.titleLabel = true;
            data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

            data.isDailyChallenge = false;
            data.isChallenge = false;
            data.challengeType = DashboardEvent.ChallengeType.Individual;
            data.hasRewardNotification = false;
            data.separateLeaderboard = true;
            return data;
        }




        /// <summary>
        /// Bundle magic_discover differs from slug magic_discover_1 and, like TrickOrTreat, is not
        /// in the default supported list. preEventPopup is false while the active and post popups
        /// are on.
        /// </summary>
        public static DashboardEvent DetectiveMagic ()
        {
            var data = new DashboardEvent();
            data.name = "DetectiveMagic";
            data.slug = "magic_discover_1";
            data.enabled = true;
            data.eventDurationInHours = 1000;
            data.preEventDurationInHours = 48;
            data.postEventDurationInHours = 48;
            data.hasEventCompleted = false;
            data.eligiblePayingStatus = DRADAFEN.PayingStatus.nonPayer;
            data.abovePayingStatus = true;
            data.eligibleLeaderboard = DashboardEvent.EligibleLeaderboard.All;
            data.functionalityBundle = "magic_discover";

            var testStartDateTimeUTC = new DateTime(2018, 11, 9, 6, 00, 00, DateTimeKind.Utc);
            data.startDateTime = DateTimeUtil.GetUnixTimestampUtc(testStartDateTimeUTC);
            data.endDateTime = data.startDateTime + (data.eventDurationInHours * 3600);
            data.preEventPopup = false;
            data.activeEventPopup = true;
            data.postEventPopup = true;
            data.titleLabel = true;
            data.eligiblePlatforms = DeviceUtils.GetAllSupportedPlatforms();

            data.isDailyChallenge = false;
            data.isChallenge = false;
            data.challengeType = DashboardEvent.ChallengeType.Individual;
            data.hasRewardNotification = false;
            data.separateLeaderboard = false;
            return data;
        }




        /// <summary>
        /// Static and mutable, so any assignment is seen by every caller for the life of the
        /// process. It starts false.
        /// </summary>
        public static bool overrideServerData = false;

	}
}
