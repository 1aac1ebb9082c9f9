// Stand-in for NGUI's Localization: texts by key from a CSV table (first row "KEY,<language>,..."), one column per language.
// The host or a test hands it the table with LoadCSV; with none loaded, Get answers the key itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	public delegate void OnLocalizeNotification();
	public static OnLocalizeNotification onLocalize;

	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static string[] mLanguages = new string[0];
	static string mLanguage;
	static int mIndex;

	public static string[] knownLanguages { get { return mLanguages; } }

	public static void LoadCSV(string text)
	{
		var rows = ReadCSV(text);
		mDictionary.Clear();
		mLanguages = rows.Count > 0 ? rows[0].GetRange(1, rows[0].Count - 1).ToArray() : new string[0];
		for (int i = 1; i < rows.Count; ++i)
			if (rows[i][0].Length > 0) mDictionary[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1).ToArray();
		SelectLanguage(PlayerPrefs.GetString("Language", language));
	}

	public static string language
	{
		get
		{
			if (mLanguage == null) SelectLanguage(PlayerPrefs.GetString("Language", "English"));
			return mLanguage;
		}
		set
		{
			if (mLanguage == value) return;
			SelectLanguage(value);
			PlayerPrefs.SetString("Language", mLanguage);
			if (onLocalize != null) onLocalize();
			foreach (var root in UIRoot.list) root.BroadcastMessage("OnLocalize", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	static void SelectLanguage(string name)
	{
		mIndex = System.Array.IndexOf(mLanguages, name);
		if (mIndex < 0 && mLanguages.Length > 0) mIndex = 0;
		mLanguage = mIndex < 0 ? name : mLanguages[mIndex];
	}

	public static bool Has(string key) { return mDictionary.ContainsKey(key); }

	public static string Get(string key, bool warnIfMissing = true)
	{
		string[] vals;
		if (key != null && mIndex >= 0 && mDictionary.TryGetValue(key, out vals) && mIndex < vals.Length && vals[mIndex].Length > 0)
			return vals[mIndex];
		return key;
	}

	public static string Format(string key, params object[] parameters) { return string.Format(Get(key), parameters); }

	// CSV as NGUI reads it: quoted fields may hold commas, doubled quotes and line breaks; "\n" in a field is a line break.
	static List<List<string>> ReadCSV(string text)
	{
		var rows = new List<List<string>>();
		var row = new List<string>();
		var sb = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i <= text.Length; ++i)
		{
			char c = i < text.Length ? text[i] : '\n';
			if (quoted)
			{
				if (c != '"') sb.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') sb.Append(text[++i]);
				else quoted = false;
			}
			else if (c == '"') quoted = true;
			else if (c == ',' || c == '\n')
			{
				row.Add(sb.ToString().Replace("\\n", "\n"));
				sb.Length = 0;
				if (c == '\n')
				{
					if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
					row = new List<string>();
				}
			}
			else if (c != '\r') sb.Append(c);
		}
		return rows;
	}
}
