/*
 * Concrete cross-promo event manager for the "xpromo_challenge_bis_tow" bundle. It supplies the
 * target app's bundle id, iOS id and store URL for opening, and reads the required wins and the
 * reward from the dashboard events module. It also hands the base class its own storage key names,
 * which differ from the other subclass's, so each manager keeps its own win count, slug and
 * transition flags.
 */
using Jalbelio.Base;

namespace Jalbelio.DashboardEvents
{
    public class CrossPromoDashboardEventManagerBIS : CrossPromoDashboardEventManagerBase
    {
        private const string bundleId = "com.example.solitaire.tower";

        private const string iosAppId = "YOUR_IOS_APP_ID";

        /// <summary>
        /// Used only when the app isn't on the device, as the store link passed to the native
        /// helper together with the referral.
        /// </summary>
        private const string appUrl = "market://details?id=com.example.solitaire.tower";

        private const string theTowerEventWinsKey = "theTowerEventWinsKey";

        private const string theTowerEventSlugKey = "theTowerEventSlugKey";

        private const string theTowerToEventTransitionKey = "theTowerToEventTransitionKey";

        private const string theTowerFromEventTransitionKey = "theTowerFromEventTransitionKey";

        private const string theTowerFromEventPreTransitionKey = "theTowerFromEventPreTransitionKey";

        public override string GetManagerEventBundle()
        {
            return "xpromo_challenge_bis_tow";
        }

        public override void OpenApp(Placement placement)
        {
            OpenAppInternal(bundleId, iosAppId, appUrl, placement);
        }

        public override int GetRequiredProgress()
        {
            DashboardEventsManagerMHModule mHModule = BelriLin.GetMHModule<DashboardEventsManagerMHModule>();
            // Read on every call rather than cached, so a changed config value applies to the next
            // win check in the base class.
            return mHModule.xpromo_rounds_to_win_bis_to_tow.AsInt;
        }

        public override int GetRewardAmount()
        {
            DashboardEventsManagerMHModule mHModule = BelriLin.GetMHModule<DashboardEventsManagerMHModule>();
            return mHModule.xpromo_reward_bis_to_tow.AsInt;
        }

        public override string GetCrossPromoEventWinsKey()
        {
            return theTowerEventWinsKey;
        }

        public override string GetCrossPromoEventSlugKey()
        {
            return theTowerEventSlugKey;
        }

        public override string GetTransitionToEventKey()
        {
            return theTowerToEventTransitionKey;
        }

        public override string GetTransitionFromEventKey()
        {
            return theTowerFromEventTransitionKey;
        }

        public override string GetPreTransitionFromEventKey()
        {
            return theTowerFromEventPreTransitionKey;
        }
    }
}
