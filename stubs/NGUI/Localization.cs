// Stand-in for NGUI's Localization (NGUI not available here): one dictionary of "key = value" text per language, loaded from Resources.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	private static Dictionary<string, string> s_dictionary = new Dictionary<string, string>();
	private static readonly Dictionary<string, Dictionary<string, string>> s_languages = new Dictionary<string, Dictionary<string, string>>();
	private static string s_language;

	/// <summary>
	/// Raised after the language changes; UILocalize refreshes its label on it.
	/// </summary>
	public static event Action onLocalize;

	private static bool localizationHasBeenSet
	{
		get { return !string.IsNullOrEmpty(s_language); }
	}

	/// <summary>
	/// The current language's text by key.
	/// </summary>
	public static Dictionary<string, string> dictionary
	{
		get
		{
			if (!localizationHasBeenSet)
			{
				language = PlayerPrefs.GetString("Language", "English");
			}
			return s_dictionary;
		}
	}

	/// <summary>
	/// The languages loaded so far.
	/// </summary>
	public static string[] knownLanguages
	{
		get
		{
			var names = new string[s_languages.Count];
			s_languages.Keys.CopyTo(names, 0);
			return names;
		}
	}

	/// <summary>
	/// Setting it loads the TextAsset of that name from Resources (or from Resources/Localization) in "key = value"
	/// lines, keeps the choice in PlayerPrefs "Language" and raises onLocalize. An unknown language is refused.
	/// </summary>
	public static string language
	{
		get
		{
			if (!localizationHasBeenSet)
			{
				language = PlayerPrefs.GetString("Language", "English");
			}
			return s_language;
		}
		set
		{
			if (string.IsNullOrEmpty(value) || (value == s_language && s_languages.ContainsKey(value)))
			{
				return;
			}
			Dictionary<string, string> dict;
			if (!s_languages.TryGetValue(value, out dict))
			{
				TextAsset asset = Resources.Load<TextAsset>(value);
				if (asset == null)
				{
					asset = Resources.Load<TextAsset>("Localization/" + value);
				}
				if (asset == null)
				{
					if (s_language == null)
					{
						s_language = value;
					}
					Debug.LogWarning("Localization: no text for language " + value);
					return;
				}
				dict = new ByteReader(asset).ReadDictionary();
			}
			Set(value, dict);
		}
	}

	/// <summary>
	/// Loads a language file; its name is the language.
	/// </summary>
	public static void Load(TextAsset asset)
	{
		Set(asset.name, new ByteReader(asset).ReadDictionary());
	}

	public static void Set(string languageName, Dictionary<string, string> dict)
	{
		s_languages[languageName] = dict;
		s_dictionary = dict;
		s_language = languageName;
		PlayerPrefs.SetString("Language", languageName);
		if (onLocalize != null)
		{
			onLocalize();
		}
	}

	public static bool Exists(string key)
	{
		return dictionary.ContainsKey(key);
	}

	/// <summary>
	/// The text for the key in the current language, or the key itself when it has none.
	/// </summary>
	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return key;
		}
		string value;
		return dictionary.TryGetValue(key, out value) ? value : key;
	}
}
