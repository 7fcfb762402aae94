using Jalbelio.Animations;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

public class MHTextLocalization : LanmeLia {
    public string localizationSheet;
    public string localizationKey;

    Text textComponent;


    protected void Start() {
        base.Start();

        // This is null when the object has no Text, and every update then logs and returns.
        textComponent = GetComponent<Text>();
        AttachListeners();

        UpdateTextWithLocalizedString();
    }

    /// <summary>
    /// Attaches the listeners to the "event system" (EventBus) for this script
    /// </summary>
    protected void AttachListeners() {
        EventBus.Instance.AddListener<GameChannel.LanguageUpdated>(this, AtLanguageUpdated);
    }

    /// <summary>
    /// Updates the Text element with the corresponding string from the Localization system (Language)
    /// </summary>
    protected void UpdateTextWithLocalizedString() {
        if (textComponent == null) {
            Logger.Info("MHTextLocalization - no text component found to update text");
            return;
        }

        // A non-empty sheet takes precedence, and the key is then looked up in that sheet only. In
        // either branch, an empty result leaves the existing text unchanged.
        if (!string.IsNullOrEmpty(localizationSheet)) {
            string localizedVersion = Language.Get(localizationKey, localizationSheet);
            if (!string.IsNullOrEmpty(localizedVersion)) {
                textComponent.text = localizedVersion;
            }
        }

        else if (!string.IsNullOrEmpty(localizationKey)) {
            string localizedVersion = Language.Get(localizationKey);
            if (!string.IsNullOrEmpty(localizedVersion)) {
                textComponent.text = localizedVersion;
            }
        }
    }

    /*
     * Listeners
     */
    void AtLanguageUpdated(GameChannel.LanguageUpdated ev) {
        UpdateTextWithLocalizedString();
    }

    /// <summary>
    /// Clean up listeners on destroy
    /// </summary>
    void OnDestroy() {
        if (this != null) {
            // This drops every listener registered with this component as owner, including the
            // language listener.
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
