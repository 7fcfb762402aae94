/*
 * Fills the active win-streak modal's info text with the localized message, inserting the target
 * number of rounds, the reward amount and the reward currency label from the event module. The
 * text is built when the UI content is set and built again whenever the language changes. Nothing
 * is written while the module, the events manager or the text component is missing.
 */
using Jalbelio;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Currencies;
using System.Collections.Generic;
using Jalbelio.Base;

namespace Jalbelio.DashboardEvents
{
    public class WinStreakDashboardEventModal : DashboardEventModal
    {
        [SerializeField] public Text eventInfoText;

        public override void SetUIContent()
        {
            base.SetUIContent();
            UpdateText();
        }

        protected override void AtLanguageUpdated( GameChannel.LanguageUpdated e )
        {
            UpdateText();
        }

        void UpdateText()
        {
            DashboardEventsManagerMHModule ldrModule = LanmeLia.GetMHModule<DashboardEventsManagerMHModule>();
            if(ldrModule != null && dashboardEventsManager != null && eventInfoText != null)
            {
                eventInfoText.text = Language.Get(
                        "ACTIVE_WIN_STREAK_INFO",
                        new Dictionary<string,string>
                        {
                            {   "rounds",       ldrModule.win_streak_rounds_to_win.AsString },
                            {   "number",   ldrModule.win_streak_reward.AsString    },
                            {   "currency", Currency.GetCurrencyLabel(ldrModule.GetRewardTypeForEvent("win_streak") )}
                        }
                    );
            }
        }
    }
}
