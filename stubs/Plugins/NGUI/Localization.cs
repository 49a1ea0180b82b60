// NGUI stand-in: Localization keeps the loaded language's "KEY = value" dictionary and answers lookups.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	static Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	static string mLanguage;

	/// <summary>The name of the loaded language asset (e.g. "en"), null before the first Load.</summary>
	public static string language { get { return mLanguage; } }

	/// <summary>Replaces the dictionary with the asset's entries, names the language after the asset and refreshes the UILocalize components.</summary>
	public static void Load(TextAsset asset)
	{
		ByteReader reader = new ByteReader(asset);
		mDictionary = reader.ReadDictionary();
		mLanguage = asset.name;
		UILocalize.RelocalizeAll();
	}

	/// <summary>The text for the key, or the key itself when the language has no entry.</summary>
	public static string Get(string key)
	{
		if (key == null) return null;
		string val;
		if (mDictionary.TryGetValue(key, out val)) return val;
		return key;
	}

	public static bool Exists(string key)
	{
		return key != null && mDictionary.ContainsKey(key);
	}
}
