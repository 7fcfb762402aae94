/*
 * Drives the basement event modal: an info text with the basement's extra-info line, looping smoke
 * animations, and a generator glow that toggles once per second. The text is rebuilt on each
 * language change, and the smoke animators are stopped when the object is destroyed.
 */
using Jalbelio.Tower.Basement;

using UnityEngine;
using UnityEngine.UI;

public class BasementDashboardEventModal : DashboardEventModal
{
    public Text eventInfoText;
    public Image generatorComplete;
    public Image generatorCompleteGlow;

    private bool generatorGlowEnabled;

    public override void SetUIContent()
    {
        base.SetUIContent();
        UpdateText();
        AnimationHelper.StartAllAnimationsInChildren(this.gameObject, "SMOKE");
        DoGeneratorCompleteAnimation();
    }

    protected override void AtLanguageUpdated(GameChannel.LanguageUpdated e)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        if (eventInfoText != null)
        {
            // The text is cleared first, so a missing player storage or any status other than the
            // two handled below leaves it empty.
            eventInfoText.text = string.Empty;

            if (BasementPlayerStorage.Instance != null)
            {
                Jalbelio.DashboardEvents.DashboardEvent.Status eventStatus = dashboardEventsManager.GetActiveEventStatus();
                if (eventStatus == Jalbelio.DashboardEvents.DashboardEvent.Status.Active)
                {
                    // While the event is active, the line waits until the transition into the
                    // basement has finished; after the event, it shows unconditionally.
                    if (BasementTransitionManager.Instance != null && BasementTransitionManager.Instance.IsTransitionToBasementComplete())
                    {
                        SetBasementBestRoundText();
                    }
                }
                else if (eventStatus == Jalbelio.DashboardEvents.DashboardEvent.Status.PostEvent)
                {
                    SetBasementBestRoundText();
                }
            }
        }
    }

    private void SetBasementBestRoundText()
    {
        eventInfoText.text = BasementLocalizations.GetActiveExtraInfo();
    }

    private void DoGeneratorCompleteAnimation()
    {
        // Both images must be assigned, though only the glow is toggled.
        if (generatorComplete == null || generatorCompleteGlow == null) 
        {
            return;
        }

        // The first toggle comes after one second and then one every second, so the glow is on for
        // one second and off for the next.
        InvokeRepeating("GeneratorGlow", 1f, 1f);
    }

    private void GeneratorGlow()
    {
        generatorGlowEnabled = !generatorGlowEnabled;
        generatorCompleteGlow.gameObject.SetActive(generatorGlowEnabled);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        AnimationHelper.StopAllAnimatorAnimationsInChildren(this.gameObject, "SMOKE");
    }
}
