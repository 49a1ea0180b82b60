/*
 * Resolves localized strings through NGUI's Localization, chooses and saves the active language,
 * masks profane words, and keeps per-language replacement fonts. Instance lazily creates the
 * singleton on a GameObject that survives scene loads, and lookups only return localized text once
 * Init has run, because TryAndGetLocString checks IsInitialized. Init loads the language assets,
 * then picks the tweakable override, the saved preference or "en" and hands it to SwitchLanguage.
 * SwitchLanguage loads that asset into Localization and TipManager, saves the choice in
 * PlayerPrefs and may push it to the player's server account. Profanity checks read files
 * registered by InitProfanityFiles and parse them into per-language exact-match sets and substring
 * lists while the match table is still empty.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Language manager.
///
/// DEPRECATED - USE LOCALIZATION.cs provided by NGUI
/// </summary>
public class LanguageManager : ELNERO_MonoBehaviour
{
    private const string PROFANITY_REPLACEMENTS = "*&$%@!";
    public const string GAME_LANGUAGE_DEFAULT = "en";
    public const string COMMON_PROFANITY_FILE = "common";

    private static LanguageManager instance = null;

    /// <summary>
    /// The first access creates the manager and marks it DontDestroyOnLoad, so later scenes share
    /// the same instance; Exists lets callers test for it without creating one.
    /// </summary>
    public static LanguageManager Instance
    {
        get		{ 
			if (instance == null) 
			{
				GameObject obj = new GameObject("_LanguageManager");
				DontDestroyOnLoad(obj);
				instance = obj.AddComponent<LanguageManager>();
			}
			return instance; 
        }
    }

    /// <summary>
    /// returns true if the LanguageManager singleton exists
    /// </summary>
    public static bool Exists()	{ return instance != null; }


    /// <summary>
    /// Before Init, or with no manager, this returns "&lt;defaultValue&gt;" or else the key. After
    /// Init, a missing key comes back from NGUI unchanged, so a non-null default becomes
    /// "&lt;default&gt;" and a null default yields the key. Example: "faction.HUMANS" is missing
    /// and the default is "HUMANS", so the result is "&lt;HUMANS&gt;".
    /// </summary>
    public static string TryAndGetLocString(string key, string defaultValue=null)
	{
        string localized = null;
		if(LanguageManager.Exists() && Instance.IsInitialized)
		{
            localized = Localization.Get(key);
            if(key.Equals(localized))
            {
                // NGUI returns the key if it doesn't find a localized string.
                // we want to return a default value that allows us to locate the code locations
                // where this happened.
                if (defaultValue != null)
                {
                    return "<" + defaultValue + ">";
                }
            }

			return localized;
		}
		else
		{
            if (defaultValue != null)
            {
                return "<" + defaultValue + ">";
            }
            return key;
		}
	}

    public static string TryAndGetResourceString(GameData.ResourceCurrency resource, string defaultValue=null)
    {
        return TryAndGetString<GameData.ResourceCurrency>(resource, defaultValue);
    }

    /// <summary>
    /// The key is built from the enum's runtime type. An enum Color with value Red in namespace
    /// Game gives "enum.Game.Color.Red"; without a namespace it gives "enum.Color.Red".
    /// </summary>
    public static string TryAndGetString<T>(T value, string defaultValue=null) where T : struct, IConvertible
    {
        Type valueType = value.GetType();
        string key;
        if (!string.IsNullOrEmpty(valueType.Namespace))
        {
            key = string.Format("enum.{0}.{1}.{2}", valueType.Namespace, valueType.Name, value);
        }
        else
        {
            key = string.Format("enum.{0}.{1}", valueType.Name, value);
        }
        return TryAndGetLocString(key, defaultValue);
    }

    /// <summary>
    /// These hashtags are fixed and not localized; any faction not listed logs an error and gets
    /// the generic tag.
    /// </summary>
    public static string GetFactionHashtag (GameData.Faction faction)
    {
        switch (faction)
        {
            case GameData.Faction.DWARVES:
                return "#DwarfHonor";
            case GameData.Faction.HUMANS:
                return "#HumansPrevail";
            case GameData.Faction.TEGU:
                return "#TeguForever";
            default:
                Debug.LogError("No hashtag for " + faction);
                return "#TinyRealms";
        }
    }

    public static string GetFactionString(GameData.Faction faction)
    {
        return TryAndGetLocString("faction." + faction.ToString(), faction.ToString());
    }

    public static string GetBGDifficultyString(GameData.BattlegroundsDifficulty difficulty)
    {
        return TryAndGetLocString("battlegrounds.difficulty." + difficulty.ToString(), difficulty.ToString());
    }

    public static string GetTagString(string tag)
    {
        return TryAndGetLocString(string.Format("common.tagged.{0}", tag), tag);
    }
    public static string GetTagStringPlural (string tag)
    {
        // The plural fallback just appends "s", so the tag "knight" falls back to "<knights>".
        return TryAndGetLocString(string.Format("common.tagged.{0}.plural", tag), tag +"s");
    }

    /// <summary>
    /// The value of num is passed as {0} into the localized ordinal pattern. Worked cases: 112 has
    /// last two digits 12, so it takes "th" before the last-digit test; 22 ends in 2 and takes
    /// "nd"; 0 and negative numbers come back as plain digits. Unlike the helpers above, this calls
    /// Localization directly and does not check IsInitialized.
    /// </summary>
    public static string GetRankString(int num)
		{
		if(num <= 0) return num.ToString();

		int lastTwo = num % 100;
		switch(lastTwo)
			{
			case 11:
			case 12:
			case 13:
				return string.Format(Localization.Get("rank.ordinal.th"), num);
			}

		int lastDigit = num % 10;
		switch(lastDigit)
			{
			case 1:
				return string.Format(Localization.Get("rank.ordinal.st"), num);
			case 2:
				return string.Format(Localization.Get("rank.ordinal.nd"), num);
			case 3:
				return string.Format(Localization.Get("rank.ordinal.rd"), num);
			default:
				return string.Format(Localization.Get("rank.ordinal.th"), num);
			}
		}

    /// <summary>
    /// Each language is named in its own script, keyed by the same code used for asset names; an
    /// unknown code logs a warning and yields an empty string.
    /// </summary>
    private static readonly Dictionary<string, string> localLanguageNames = new Dictionary<string, string>
	    {
		    { "en", "English" },
		    { "fr", "Français" },
		    { "es", "Español" },
		    { "de", "Deutsch" },
		    { "it", "Italiano" },
		    { "ko", "한국어" },
		    { "zh", "汉语" },
	    };
    

    public static string LocalLanguageName(string language)
    {
        string localName;
        if (!localLanguageNames.TryGetValue(language, out localName))
        {
            Debug.LogWarning("No local language name found for " + language);
            return string.Empty;
        }
        return localName;

    }
        
    private List<string> availableLanguages = new List<string>();
    public List<string> AvailableLanguages
    {
        get { return availableLanguages; }
    }

    private bool initialized;
    public bool IsInitialized
    {
        get { return initialized; }
    }

    /// <summary>
    /// language is the code currently loaded, while defaultLanguage is the preference that Init
    /// reads.
    /// </summary>
    private string language = GAME_LANGUAGE_DEFAULT;
    private string defaultLanguage = GAME_LANGUAGE_DEFAULT;

    /// <summary>
    /// SortedDictionary makes ParseProfanityFiles walk the languages in key order.
    /// </summary>
    private SortedDictionary<string, TextAsset> languageFiles = new SortedDictionary<string, TextAsset>();
    private SortedDictionary<string, TextAsset> profanityFiles = new SortedDictionary<string, TextAsset>();

	private IDictionary<string, UIFont> bundledFonts = new Dictionary<string, UIFont>();

    public void Init()
    {
        // SwitchLanguage writes this key, so the last chosen language is restored on the next
        // launch.
        if (PlayerPrefs.HasKey("cws_defaultLanguage"))
        {
            defaultLanguage = PlayerPrefs.GetString("cws_defaultLanguage");
        }

        // Test mode asks for "zz", which only takes effect if a "zz" asset exists; otherwise the
        // choice below falls through to "en".
        if (Tweakables.Instance.Gameplay.enableLocalizationTestMode)
        {
            defaultLanguage = "zz";
        }

        // Assets load only once; calling Init again only re-reads the preference into
        // defaultLanguage.
        if (!IsInitialized)
        {
            // load all of the available language files
            List<TextAsset> textAssets = ResourceManager.Instance.LoadLanguageFiles();
            foreach (TextAsset asset in textAssets)
            {
                // The asset name is a two character string that represents a language
                string name = asset.name;
                // Asset names double as language codes, so a duplicate name is listed twice while
                // languageFiles keeps the last asset.
                availableLanguages.Add(name);
                languageFiles[name] = asset;
            }

            // The build's default language must exist, otherwise Init throws before any language
            // is selected.
            if (!IsLanguageSupported(GAME_LANGUAGE_DEFAULT))
            {
                throw new NotImplementedException("No language file found for game default language: " + GAME_LANGUAGE_DEFAULT);
            }

            if (availableLanguages.Count == 0)
            {
                throw new NotImplementedException("No language files found in " + DataPaths.LanguageFilePath);
            }

            // An override that is not an available language makes SwitchLanguage throw
            // ArgumentException.
            if (Tweakables.Instance.Gameplay.overrideLocale && !string.IsNullOrEmpty (Tweakables.Instance.Gameplay.localOverride))
            {
                // load the locale from tweakables override
                SwitchLanguage(Tweakables.Instance.Gameplay.localOverride);
            }
            else if (languageFiles.ContainsKey(defaultLanguage))
            {
                // switch the language to what we have in the prefs
                SwitchLanguage(defaultLanguage);
            }
            else
            {
                // switch the language to the game default in this build
                SwitchLanguage(GAME_LANGUAGE_DEFAULT);
            }

            // The flag is set only after a successful switch, so if anything above throws, lookups
            // keep using their fallbacks.
            initialized = true;
        }
    }

    /// <summary>
    /// Call this before the first profanity check. Files added after the tables are filled are
    /// never parsed, because parsing only runs while matchProfanity is empty.
    /// </summary>
    public void InitProfanityFiles()
    {
        List<TextAsset> textAssets = ResourceManager.Instance.LoadProfanityFiles();
        foreach (TextAsset asset in textAssets)
        {
            // The asset name is a two character string that represents a language
            string name = asset.name;
            profanityFiles[name] = asset;
        }
    }

    public void SwitchLanguage(string languageName)
    {
        if (string.IsNullOrEmpty(languageName))
        {
            throw new ArgumentNullException("Empty or null language name provided");
        }

        if (!availableLanguages.Contains(languageName))
        {
            throw new ArgumentException("Unsupported language: " + languageName);
        }

		TextAsset textAsset = languageFiles[languageName];

        // Both Localization and TipManager read the same asset. language is updated after they
        // load, so if either load throws, GetCurrentLanguage still reports the previous language.
        Localization.Load(textAsset);

		TipManager.Instance.Load(textAsset);

		language = languageName;

        // The server update runs as a coroutine on this component, and only when player data
        // exists.
        if (PlayerDataManager.Exists())
        {
            StartCoroutine(updateLanguageOnPlayerAccount(languageName));
        }

        // Every switch is saved, including the one Init makes itself.
        PlayerPrefs.SetString("cws_defaultLanguage", languageName);
    }

    public string GetCurrentLanguage()
    {
        return language;
    }

    private IEnumerator updateLanguageOnPlayerAccount(string languageCode)
    {
        var acct = PlayerDataManager.Instance.GetAccount();
        // No request is sent when the account has no id or already has the language, compared
        // case-insensitively ("EN" matches "en"). The loop polls once per frame until the request
        // completes; a failure is only logged and the local switch stays.
        if (acct.id != null && !string.Equals(languageCode, acct.language, StringComparison.OrdinalIgnoreCase))
        {
            using (var request = new UpdatePlayerLanguageRequest(languageCode))
            {
                request.SendToServer();
                while (!request.IsComplete)
                {
                    yield return null;
                }

                bool success = request.response != null && request.response.success;
                if (!success)
                {
                    Debug.LogError("Failed to update player account [" + acct.id + "] with new language " + languageCode + ": " + request.error);
                }
            }
        }
    }

    public CultureInfo GetCultureInfo(string languageName)
    {
        return CultureInfo.GetCultureInfo(languageName);
    }

    public bool IsLanguageSupported(string languageName)
    {
        return availableLanguages.Contains(languageName);
    }

    public bool IsLanguageSupported(CultureInfo cultureInfo)
    {
        // This matches on the full culture name, so "en-US" does not find an "en" file.
        return IsLanguageSupported(cultureInfo.Name);
    }

    /// <summary>
    /// An empty separator array splits on whitespace, and the words are joined back with single
    /// spaces, so tabs and newlines become spaces. Runs of spaces survive as empty entries. Each
    /// flagged word becomes a same-length string of random symbols.
    /// </summary>
    public string RemoveProfanity(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return message;
        }

        string[] splits = message.Split(new char[0]);
        for (int i = 0; i < splits.Length; ++i)
        {
            if (IsProfanity(splits[i]))
            {
                StringBuilder stars = new StringBuilder(splits[i].Length);
                for (int j = 0; j < splits[i].Length; ++j)
                {
                    stars.Append(PROFANITY_REPLACEMENTS[UnityEngine.Random.Range(0, PROFANITY_REPLACEMENTS.Length - 1)]);
                }
                splits[i] = stars.ToString();
            }
        }
        return string.Join(" ", splits);
    }

    public bool IsProfanity(string text)
    {
        // The word is checked against the common list first, then the list for the current
        // language.
        string removedDiacritics = GarleVel.Utils.Text.RemoveDiacritics(text);
        if (ProfanityFiltersContain(removedDiacritics, COMMON_PROFANITY_FILE) 
            || ProfanityFiltersContain(removedDiacritics, GetCurrentLanguage()))
        {
            return true;
        }
        return false;

    }

    private Dictionary<string, HashSet<string>> matchProfanity = new Dictionary<string, HashSet<string>>();
    private Dictionary<string, List<string>> containProfanity = new Dictionary<string, List<string>>();

    private bool ProfanityFiltersContain(string text, string lang)
    {
        // With no profanity files registered the tables stay empty, and parsing runs again on
        // every call.
        if (matchProfanity.Count == 0)
        {
            ParseProfanityFiles();
        }

        HashSet<string> matches = null;
        List<string> contains = null;
        // A language needs entries in both tables; a language with no profanity file never
        // matches.
        if (matchProfanity.TryGetValue(lang, out matches) && containProfanity.TryGetValue(lang, out contains))
        {
            //answers in profanity filter files are always lower case
            text = text.ToLower();

            if (matches.Contains(text))
            {
                return true;
            }
            for (int i = 0; i < contains.Count; ++i)
            {
                if (text.Contains(contains[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void ParseProfanityFiles()
    {
        foreach (KeyValuePair<string, TextAsset> kvp in profanityFiles)
        {
            string lang = kvp.Key;
            TextAsset asset = kvp.Value;
            ByteReader reader = new ByteReader(asset);
            // Lines before any section header count as [match] entries. Blank lines are added as
            // [match] entries too.
            bool match = true;

            HashSet<string> matches = null;
            List<string> contains = null;

            // Existing sets are reused, so a repeated parse appends to them.
            if (!matchProfanity.TryGetValue(lang, out matches))
            {
                matches = new HashSet<string>();
                matchProfanity.Add(lang, matches);
            }

            if (!containProfanity.TryGetValue(lang, out contains))
            {
                contains = new List<string>();
                containProfanity.Add(lang, contains);
            }
            
            while (reader.canRead)
            {
                string line = reader.ReadLine();
                // Headers must match the whole line exactly; with extra whitespace they are stored
                // as ordinary entries.
                if (line == "[match]")
                {
                    match = true;
                }
                else if (line == "[contains]")
                {
                    match = false;
                }
                else if (match)
                {
                    // In match mode every line is added, blanks included, so an empty token counts
                    // as a match.
                    matches.Add(line);
                }
                else if (!string.IsNullOrEmpty(line))
                {
                    // Empty lines are skipped here because every string contains "", so an empty
                    // substring entry would flag every word.
                    contains.Add(line);
                }
            }

        }
    }

	public void SetBundledFont (GameObject prefab)
	{
		// The language comes from the singleton's current language, not from this component.
		SetBundledFont (Instance.GetCurrentLanguage (), prefab);
	}

	public void SetBundledFont (string lang, GameObject prefab)
	{
		if(prefab == null)
		{
			Debug.LogError ("Font prefab is null");
			return;
		}

		// If the prefab has no UIFont, the new instance stays in the scene and no font is
		// registered.
		GameObject fontObj = (GameObject)Instantiate(prefab);

		UIFont fontComp = fontObj.GetComponent<UIFont>();
		if(fontComp != null)
		{
            // The font is renamed after its sprite name and placed under this persistent manager.
            fontComp.gameObject.name = fontComp.spriteName;
			fontComp.transform.parent = this.transform;

			// The atlas, its material and its texture are all cloned, so changing the shader does
			// not alter the prefab's shared assets.
			GameObject atlasObj = (GameObject)Instantiate(fontComp.atlas.gameObject);
			UIAtlas atlasComp = atlasObj.GetComponent<UIAtlas>();
			atlasComp.gameObject.name = "atlas";

			atlasComp.transform.parent = fontComp.transform;
			atlasComp.spriteMaterial = new Material (atlasComp.spriteMaterial);
			atlasComp.spriteMaterial.shader = Shader.Find("Unlit/Transparent Colored");
			atlasComp.spriteMaterial.mainTexture = Instantiate(atlasComp.spriteMaterial.mainTexture) as Texture;
			fontComp.atlas = atlasComp;

            DontDestroyOnLoad(fontComp.gameObject);

			// A later call for the same language replaces the stored font.
			bundledFonts[lang] = fontComp;
		}
	}

	/// <summary>
	/// Returns null when no font was registered for the language.
	/// </summary>
	public UIFont GetReplacementFontForLang (String lang)
	{
		UIFont font = null;
		if(bundledFonts.TryGetValue(lang, out font))
			return font;

		return null;
	}
}
