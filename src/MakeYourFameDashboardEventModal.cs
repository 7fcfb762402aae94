/*
 * Dashboard event modal that adds one extra info text to the base content: a localized string
 * whose "number" placeholder is filled with the make_your_fame_top_players value. It rebuilds that
 * text on language change.
 */
using Jalbelio.DashboardEvents;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MakeYourFameDashboardEventModal : DashboardEventModal
{
    public Text expandEventInfoText;

    public override void SetUIContent()
    {
        base.SetUIContent();
        UpdateText();

    }
    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        // If the module is missing the text is cleared; if the text field is unassigned nothing is
        // updated.
        var evManager = GetMHModule<DashboardEventsManagerMHModule>();
        if (expandEventInfoText != null)
        {
            if (evManager != null)
            {
                expandEventInfoText.text = Language.Get("ACTIVE_MAKE_YOUR_FAME_EXTRA_INFO", new Dictionary<string, string> { { "number", evManager.make_your_fame_top_players.AsString } });
            }
            else
            {
                expandEventInfoText.text = string.Empty;
            }
        }
    }
}
