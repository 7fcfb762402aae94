/*
 * Holds the language entries that LanguageSelectorDropdown searches by countryID to find flag
 * sprites.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.LanguageSelection
{
    public class LanguageSelectorMapping : LanmeLia
    {
        public List<LanguageMapping> languages;
    }
}
