using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Checks names against the word list in the InappropriateWords resource, one word a line.
/// </summary>
public class InappropriateWords
{
	private static InappropriateWords _instance;

	public static InappropriateWords instance
	{
		get
		{
			if (_instance == null)
				_instance = new InappropriateWords();
			return _instance;
		}
	}

	private HashSet<string> words = new HashSet<string>();

	private InappropriateWords()
	{
		TextAsset asset = Resources.Load<TextAsset>("InappropriateWords");
		if (asset == null)
			return;
		foreach (string line in asset.text.Split('\n'))
		{
			string word = line.Trim().ToLowerInvariant();
			if (word.Length > 0)
				words.Add(word);
		}
	}

	/// <summary>
	/// True when any listed word appears anywhere in the text, ignoring case.
	/// </summary>
	public bool IsWordInappropriate(string text)
	{
		if (string.IsNullOrEmpty(text))
			return false;
		string lower = text.ToLowerInvariant();
		foreach (string word in words)
		{
			if (lower.Contains(word))
				return true;
		}
		return false;
	}
}
