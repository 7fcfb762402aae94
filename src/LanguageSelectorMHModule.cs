using UnityEngine;
using Jalbelio.Framework.Modules;

/// <summary>
/// Class responsible for initializing game language core module
/// </summary>
public class LanguageSelectorMHModule : MHModule
{
    public MHModuleProperty language_selection_available = new MHModuleProperty("language_selection_available", false);

    /// <summary>
    /// Called at game start up
    /// </summary>
    public override void AtStartApp()
    {
        // Only one of the two runs; LanguageSelector adds the flag dropdown, stored setting and
        // start-language reporting.
        if (language_selection_available.AsBool)
        {
            LanguageSelector languageSelector = new LanguageSelector();
        }
        else
        {
            Language language = new Language();
        }
    }
}
