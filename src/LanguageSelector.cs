using System.Collections.Generic;
using Jalbelio.LanguageSelection;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.CIL;
using UnityEngine;
using Jalbelio;
using static Jalbelio.Navigation.Manager;
using AlraVex;

/// <summary>
/// Responsible for setting the language selection on visual elements
/// </summary>
public class LanguageSelector : Language
{

    /// <summary>
    /// Set only by SetLanguage, true when no language was stored before it ran; read later to
    /// decide whether to report the start language.
    /// </summary>
    private bool isFreshInstall;
    /// <summary>
    /// Display order of the flag dropdown. GetOrderedLanguages logs an error for each code missing
    /// from availableLanguages and when the counts differ.
    /// </summary>
    private List<string> orderedLanguageCodes = new List<string> { "EN", "FR", "DE", "IT", "ES", "KO", "JA", "ZH_TW" };

    #region Private methods

    /// <summary>
    /// Throws on a second instance, so the module must create exactly one LanguageSelector.
    /// </summary>
    protected override void Initialize()
    {
        //only one instance
        if (_instance != null)
        {
            throw new UnityException("LanguageSelector should be initialized only once in the module!");
        }
        _instance = this;

        // Available languages must load before a stored setting is checked against them.
        LoadAvailableLanguages();
        if (!string.IsNullOrEmpty(UserProfileSettings.LanguageSelectorSetting))
        {
            SetCustomLanguage();
        }
        else
        {
            SetLanguage();
        }
        // Listeners are added last, after isFreshInstall has been settled by the language choice
        // above.
        AddListeners();
    }

    /// <summary>
    /// Falls back to SetLanguage when the stored code is not among the available languages, which
    /// also overwrites the stored setting.
    /// </summary>
    protected void SetCustomLanguage()
    {
        if (!string.IsNullOrEmpty(UserProfileSettings.LanguageSelectorSetting) && availableLanguages.Contains(UserProfileSettings.LanguageSelectorSetting))
        {
            SwitchLanguage(UserProfileSettings.LanguageSelectorSetting);
        }
        else
        {
            Debug.LogError("Could not load custom language: " + UserProfileSettings.LanguageSelectorSetting);
            SetLanguage();
        }
    }

    #endregion

    #region Bottom language selector

    /// <summary>
    /// This method will return a list of language codes that have been moved into order
    /// </summary>
    /// <returns></returns>
    public string[] GetOrderedLanguages()
    {
        foreach (var langCode in orderedLanguageCodes)
        {
            // Only logs; a missing code is still returned and the dropdown will try to build a
            // button for it.
            if (!availableLanguages.Contains(langCode)) Debug.LogError("Language code " + langCode + "  not in available languages!");
        }
        if (orderedLanguageCodes.Count != availableLanguages.Count) Debug.LogError("Something is wrong! Ordered language codes has +/- language codes! ");
        // Returns a new array copy, so callers cannot reorder the list.
        return orderedLanguageCodes.ToArray();
    }

    /// <summary>
    /// When language is set for the first time it will set the 
    /// user setting for language as well. If the player changes this 
    /// setting on his own it will not override his "preferred" setting
    /// and will only set the language until re-booting the app again.
    /// </summary>
    protected override void SetLanguage()
    {
        // The fresh-install check must read the setting before the line below writes it, otherwise
        // it would always be false.
        base.SetLanguage();
        if (string.IsNullOrEmpty(UserProfileSettings.LanguageSelectorSetting))
        {
            isFreshInstall = true;
        }
        else
        {
            isFreshInstall = false;
        }
        UserProfileSettings.LanguageSelectorSetting = CurrentLanguage().ToString();
    }

    #endregion

    #region Analytics

    private void AddListeners()
    {
        EventBus.Instance.AddListener<ProviderRequestAsync<CILManager>>(this, AtCILManager);
    }

    /// <summary>
    /// Reports the start language once, only for a fresh install that the CIL document marks as a
    /// new user.
    /// </summary>
    private void AtCILManager(ProviderRequestAsync<CILManager> e)
    {
        if (isFreshInstall && e.instance.currentDocument.isNewUser)
        {
            LanguageCode localLanguage = GetLocalLanguage();
            LanguageCode currentLanguage = CurrentLanguage();

            // Sends "OTHER" when the language in use differs from the one GetLocalLanguage
            // returns, e.g. local JA with EN in use.
            string langToSend = localLanguage != currentLanguage ? "OTHER" : CurrentLanguage().ToString();

            EventBus.Instance.Publish<GameChannel.LanguageSetAtRegister>(new GameChannel.LanguageSetAtRegister(langToSend));
        }
    }
    #endregion
}
