using System;
using System.Collections.Generic;
using Jalbelio.Events;
using UnityEngine;

/// <summary>
/// The game's texts in the current language. Each language is a table in
/// Resources/Languages/&lt;code&gt;: lines KEY=text, "\n" for a line break, "#" for a comment, and
/// [SHEET] starting the texts of one sheet (a game's own texts). Placeholders are {name}.
/// Built once by the language module; Get works before that with the device language.
/// </summary>
public class Language
{
	public const string resourcesFolder = "Languages";
	protected const LanguageCode defaultLanguage = LanguageCode.EN;

	protected static Language _instance;
	protected static LanguageCode currentLanguage = defaultLanguage;
	/// <summary>
	/// Texts of the current language by sheet; the main texts are under the empty sheet name.
	/// </summary>
	protected static Dictionary<string, Dictionary<string, string>> sheets;

	protected List<string> availableLanguages = new List<string>();

	public static Language Instance
	{
		get { return _instance; }
	}

	public Language()
	{
		Initialize();
	}

	protected virtual void Initialize()
	{
		_instance = this;
		LoadAvailableLanguages();
		SetLanguage();
	}

	/// <summary>
	/// A language is available when its table ships in Resources.
	/// </summary>
	protected void LoadAvailableLanguages()
	{
		availableLanguages.Clear();
		foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
		{
			if (Resources.Load<TextAsset>(resourcesFolder + "/" + code) != null)
			{
				availableLanguages.Add(code.ToString());
			}
		}
	}

	/// <summary>
	/// Uses the device language when it has a table, else English.
	/// </summary>
	protected virtual void SetLanguage()
	{
		string local = GetLocalLanguage().ToString();
		SwitchLanguage(availableLanguages.Contains(local) ? local : defaultLanguage.ToString());
	}

	/// <summary>
	/// Loads the texts of the language and tells the views (GameChannel.LanguageUpdated).
	/// </summary>
	public void SwitchLanguage(string languageCode)
	{
		LanguageCode code;
		if (!availableLanguages.Contains(languageCode) || !Enum.TryParse(languageCode, out code))
		{
			Debug.LogError("Language not available: " + languageCode);
			return;
		}
		Load(code);
		EventBus.Instance.Publish(new GameChannel.LanguageUpdated(languageCode));
	}

	public static LanguageCode CurrentLanguage()
	{
		return currentLanguage;
	}

	/// <summary>
	/// The device language, English when the game has no texts for it.
	/// </summary>
	public static LanguageCode GetLocalLanguage()
	{
		switch (Application.systemLanguage)
		{
			case SystemLanguage.French: return LanguageCode.FR;
			case SystemLanguage.German: return LanguageCode.DE;
			case SystemLanguage.Italian: return LanguageCode.IT;
			case SystemLanguage.Spanish: return LanguageCode.ES;
			case SystemLanguage.Korean: return LanguageCode.KO;
			case SystemLanguage.Japanese: return LanguageCode.JA;
			case SystemLanguage.ChineseTraditional: return LanguageCode.ZH_TW;
			default: return LanguageCode.EN;
		}
	}

	/// <summary>
	/// The text of the key; empty, with a warning, when the language has none.
	/// </summary>
	public static string Get(string key)
	{
		return Get(key, string.Empty);
	}

	/// <summary>
	/// The text of the key in the sheet, or in the main texts when the sheet lacks it.
	/// </summary>
	public static string Get(string key, string sheet)
	{
		if (sheets == null)
		{
			Load(_instance == null ? GetLocalLanguage() : currentLanguage);
		}
		Dictionary<string, string> texts;
		string text;
		if (key != null && ((sheets.TryGetValue(sheet ?? string.Empty, out texts) && texts.TryGetValue(key, out text))
			|| sheets[string.Empty].TryGetValue(key, out text)))
		{
			return text;
		}
		Debug.LogWarning("Language " + currentLanguage + " has no text for " + key);
		return string.Empty;
	}

	/// <summary>
	/// The text of the key with each {name} placeholder replaced by its value.
	/// </summary>
	public static string Get(string key, Dictionary<string, string> replacements)
	{
		string text = Get(key);
		if (replacements != null)
		{
			foreach (var replacement in replacements)
			{
				text = text.Replace("{" + replacement.Key + "}", replacement.Value);
			}
		}
		return text;
	}

	/// <summary>
	/// Reads the table of the language; a language without one falls back to English.
	/// </summary>
	protected static void Load(LanguageCode code)
	{
		TextAsset table = Resources.Load<TextAsset>(resourcesFolder + "/" + code);
		if (table == null && code != defaultLanguage)
		{
			Debug.LogError("No texts for language " + code);
			code = defaultLanguage;
			table = Resources.Load<TextAsset>(resourcesFolder + "/" + code);
		}
		currentLanguage = code;
		sheets = new Dictionary<string, Dictionary<string, string>>();
		Dictionary<string, string> texts = sheets[string.Empty] = new Dictionary<string, string>();
		if (table == null)
		{
			return;
		}
		foreach (string rawLine in table.text.Split('\n'))
		{
			string line = rawLine.TrimEnd('\r');
			if (line.Length == 0 || line[0] == '#')
			{
				continue;
			}
			if (line[0] == '[' && line[line.Length - 1] == ']')
			{
				string sheet = line.Substring(1, line.Length - 2);
				if (!sheets.TryGetValue(sheet, out texts))
				{
					texts = sheets[sheet] = new Dictionary<string, string>();
				}
				continue;
			}
			int separator = line.IndexOf('=');
			if (separator > 0)
			{
				texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Replace("\\n", "\n");
			}
		}
	}
}
