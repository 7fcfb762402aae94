/*
 * A pooled button that shows a country flag and, when clicked, switches the language selector
 * setting to its stored country code. SetLanguage must run first, because a click with no code
 * only logs an error.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using AlraVex;

namespace Jalbelio.LanguageSelection
{
    public class LanguageSelectionButton : LanmeLia, IPoolRelease
    {
        private string countryCode;

        public Button selectionButton;
        public Image flagImage;

        public void SetLanguage(string countryCode, Sprite flag)
        {
            this.countryCode = countryCode;
            flagImage.sprite = flag;
            flagImage.gameObject.SetActive(true);
        }

        public void SetInputEnabled(bool inputEnabled)
        {
            if (selectionButton != null)
            {
                selectionButton.interactable = inputEnabled;
            }
        }

        public void DisableFlag()
        {
            flagImage.gameObject.SetActive(false);
        }
        
        public void OnCountryClicked()
        {
            if (string.IsNullOrEmpty(countryCode))
            {
                Logger.Error("Country code is null or empty!");
                return;
            }

            // Clicking the language that is already selected does nothing; otherwise the setting
            // is written and a LanguageSelector event announces the new code.
            if (countryCode != UserProfileSettings.LanguageSelectorSetting)
            {
                UserProfileSettings.LanguageSelectorSetting = countryCode;
                Jalbelio.Events.EventBus.Instance.Publish(new UserProfileSettingsChannel.LanguageSelector(countryCode));
            }
        }

        public void ReleaseObject()
        {
            try
            {
                if (gameObject != null)
                {
                    // Input is re-enabled before the object goes back to the pool, so a reused
                    // button does not stay non-interactable; any exception is logged instead of
                    // thrown.
                    SetInputEnabled(true);
                    PoolManager.ReleaseObject(gameObject);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
