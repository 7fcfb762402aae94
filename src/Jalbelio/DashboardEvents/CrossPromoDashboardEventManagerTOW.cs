/*
 * Concrete cross-promo event manager for the "xpromo_challenge_tow_bis" bundle, mirroring the
 * other subclass with its own app identifiers, config fields and storage keys. The base class
 * reads the key names here for the win count, the last event slug and the three transition flags.
 * These strings must therefore stay unique across managers, or their progress would mix.
 */
using Jalbelio.Base;

namespace Jalbelio.DashboardEvents
{
    public class CrossPromoDashboardEventManagerTOW : CrossPromoDashboardEventManagerBase
    {
        private const string bundleId = "com.example.solitaire.bistro";

        private const string iosAppId = "YOUR_IOS_APP_ID";

        private const string appUrl = "market://details?id=com.example.solitaire.bistro";

        private const string refferal = "";

        private const string theBistroEventWinsKey = "theBistroEventWinsKey";

        private const string theBistroEventSlugKey = "theBistroEventSlugKey";

        private const string theBistroToEventTransitionKey = "theBistroToEventTransitionKey";

        private const string theBistroFromEventTransitionKey = "theBistroFromEventTransitionKey";

        private const string theBistroFromEventPreTransitionKey = "theBistroFromEventPreTransitionKey";

        public override string GetManagerEventBundle()
        {
            return "xpromo_challenge_tow_bis";
        }

        public override void OpenApp(Placement placement)
        {
            // The base class turns the placement into the escaped referral before the native
            // helper opens the app or its store page.
            OpenAppInternal(bundleId, iosAppId, appUrl, placement);
        }

        public override int GetRequiredProgress()
        {
            DashboardEventsManagerMHModule mHModule = BelriLin.GetMHModule<DashboardEventsManagerMHModule>();
            // Required wins and reward come from the tow_to_bis fields of the dashboard events
            // module, read fresh on each call.
            return mHModule.xpromo_rounds_to_win_tow_to_bis.AsInt;
        }

        public override int GetRewardAmount()
        {
            DashboardEventsManagerMHModule mHModule = BelriLin.GetMHModule<DashboardEventsManagerMHModule>();
            return mHModule.xpromo_reward_tow_to_bis.AsInt;
        }

        public override string GetCrossPromoEventWinsKey()
        {
            return theBistroEventWinsKey;
        }

        public override string GetCrossPromoEventSlugKey()
        {
            return theBistroEventSlugKey;
        }

        public override string GetTransitionToEventKey()
        {
            return theBistroToEventTransitionKey;
        }

        public override string GetTransitionFromEventKey()
        {
            return theBistroFromEventTransitionKey;
        }

        public override string GetPreTransitionFromEventKey()
        {
            return theBistroFromEventPreTransitionKey;
        }
    }
}
