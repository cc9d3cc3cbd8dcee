using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key and language. A source file is tab separated: a header "KEY" followed
/// by language codes, then one line a key with its text in each language ("\n" in a text is a line
/// break, {0}.. are format slots). Missing texts fall back to English, then to the key itself.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
	private const string DefaultLanguage = "en";
	private const string LanguageKey = "client_language";

	private static LocalizationManager instance;
	private static Dictionary<string, Dictionary<string, string>> texts;
	private static List<string> languages = new List<string>();

	public static LocalizationManager Instance
	{
		get { return instance; }
	}

	public TextAsset[] SourceFiles;
	public string[] ReplacementTexts;

	public string ReplacedAssetVersion { get; set; }

	public List<string> SupportedLanguages
	{
		get { return languages; }
	}

	public string CurrentLanguage
	{
		get { return Language; }
		set { DrillPlayerPrefs.SetString(LanguageKey, value); }
	}

	private static string Language
	{
		get { return DrillPlayerPrefs.GetString(LanguageKey, DefaultLanguage); }
	}

	void Awake()
	{
		// A manager in a scene other than Startup (the replacement holder) only carries files.
		if (instance != null && instance != this)
			return;
		instance = this;
		if (SourceFiles == null || SourceFiles.Length == 0)
			SourceFiles = new TextAsset[] { Resources.Load<TextAsset>("Localization") };
		ReplacementTexts = new string[SourceFiles.Length];
		ReplaceSources();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Rebuilds every text from the source files, a file's replacement text standing in for it
	/// where one is set.
	/// </summary>
	public void ReplaceSources()
	{
		texts = new Dictionary<string, Dictionary<string, string>>();
		languages.Clear();
		for (int i = 0; i < SourceFiles.Length; i++)
		{
			if (ReplacementTexts != null && i < ReplacementTexts.Length && ReplacementTexts[i] != null)
				Parse(ReplacementTexts[i]);
			else if (SourceFiles[i] != null)
				Parse(SourceFiles[i].text);
		}
	}

	public void AddNewsLanguages(List<TextAsset> localizations)
	{
		if (localizations == null)
			return;
		for (int i = 0; i < localizations.Count; i++)
		{
			if (localizations[i] != null)
				Parse(localizations[i].text);
		}
	}

	private static void Parse(string source)
	{
		string[] lines = source.Replace("\r", "").Split('\n');
		if (lines.Length == 0)
			return;
		string[] header = lines[0].Split('\t');
		for (int c = 1; c < header.Length; c++)
		{
			if (!languages.Contains(header[c]))
				languages.Add(header[c]);
			if (!texts.ContainsKey(header[c]))
				texts[header[c]] = new Dictionary<string, string>();
		}
		for (int i = 1; i < lines.Length; i++)
		{
			string[] cells = lines[i].Split('\t');
			if (cells[0].Length == 0)
				continue;
			for (int c = 1; c < cells.Length && c < header.Length; c++)
			{
				if (cells[c].Length > 0)
					texts[header[c]][cells[0]] = cells[c].Replace("\\n", "\n");
			}
		}
	}

	/// <summary>
	/// Without a manager in the scene the shipped source is read on first use.
	/// </summary>
	private static void EnsureLoaded()
	{
		if (texts != null)
			return;
		texts = new Dictionary<string, Dictionary<string, string>>();
		TextAsset source = Resources.Load<TextAsset>("Localization");
		if (source != null)
			Parse(source.text);
	}

	private static string Lookup(string language, string key)
	{
		EnsureLoaded();
		string text;
		Dictionary<string, string> table;
		if (texts.TryGetValue(language, out table) && table.TryGetValue(key, out text))
			return text;
		if (texts.TryGetValue(DefaultLanguage, out table) && table.TryGetValue(key, out text))
			return text;
		return key;
	}

	private static string Format(string text, object[] args)
	{
		if (args == null || args.Length == 0)
			return text;
		try
		{
			return string.Format(text, args);
		}
		catch (FormatException)
		{
			return text;
		}
	}

	public static string GetText(string key, params object[] args)
	{
		if (key == null)
			return string.Empty;
		return Format(Lookup(Language, key), args);
	}

	/// <summary>
	/// The text in every supported language, keyed by language code, for push notifications.
	/// </summary>
	public static Dictionary<string, string> GetTextForNotification(string key, params object[] args)
	{
		EnsureLoaded();
		Dictionary<string, string> result = new Dictionary<string, string>();
		for (int i = 0; i < languages.Count; i++)
			result[languages[i]] = Format(Lookup(languages[i], key), args);
		return result;
	}
}
