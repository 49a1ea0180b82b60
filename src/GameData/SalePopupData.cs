/*
 * Describes the contents of a sale popup, parsed from a data dictionary into per-language text and
 * an attribute map. The constructor zips the parallel lists under "loc" into one localization
 * record per language code. The Title, Banner, Text01 and Text02 getters look up the record for
 * Localization.language, and return an empty string while LanguageManager is not initialized or
 * when no record matches. Layout, ButtonType, HideTimer, Faction and image names are read from
 * attrs on every access, so changes to attrs show up immediately.
 */
using System.Collections.Generic;
using System.Collections;
using GarleVel.Utils;

namespace GameData {

    /// <summary>
    /// Sale popup data.
    /// </summary>
    public class SalePopupData
    {
        public enum ButtonActionType
        {
            NONE = 0,
            OPEN_SHOP,
            BUY_NOW,
        }

        public enum PopupLayout
        {
            DEFAULT = 0,
            SINGLE_ITEM,
        }


        /// <summary>
        /// One language's strings, taken from the same index of each list in the "loc" data.
        /// </summary>
        private struct ItemLocalization
        {
            public readonly string title;
            public readonly string banner;
            public readonly string text01;
            public readonly string text02;

            public ItemLocalization(string title, string banner, string text01, string text02)
            {
                this.title = title;
                this.banner = banner;
                this.text01 = text01;
                this.text02 = text02;
            }
        }

        private const string ATTRS = "attrs";
        private const string LOC = "loc";

        /// <summary>
        /// Keyed by language code. It is left null by the parameterless constructor, and when "loc"
        /// is absent or not a dictionary, which is why every text getter checks for null.
        /// </summary>
        private readonly Dictionary<string, ItemLocalization> localizations;

        public AttributeMap attrs = new AttributeMap();

        /// <summary>
        /// Constructor
        /// Initializes a new instance of the <see cref="GameData.SalePopupData"/> class.
        /// </summary>
        public SalePopupData() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SalePopupData"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        public SalePopupData(IDictionary<string, object> data)
        {
            if (data.ContainsKey(SalePopupData.LOC))
            {
                IDictionary<string, object> locData = data[SalePopupData.LOC] as IDictionary<string, object>;
                if (locData != null)
                {
                    IList<string> locales = DataAccessHelper.GetStringList("langs", locData);
                    IList<string> titles = DataAccessHelper.GetStringList("titles", locData);
                    IList<string> banners = DataAccessHelper.GetStringList("banrs", locData);
                    IList<string> text01s = DataAccessHelper.GetStringList("texts01", locData);
                    IList<string> text02s = DataAccessHelper.GetStringList("texts02", locData);

                    this.localizations = new Dictionary<string, ItemLocalization>();

                    // The language list drives the loop. A text list shorter than it yields empty
                    // strings for the missing indexes, and extra text entries are ignored; for
                    // example, langs [en, fr] with titles [Sale] gives fr an empty title.
                    for (int i = 0, count = locales.Count; i < count; ++i)
                    {
                        string title = i >= titles.Count ? string.Empty : titles[i];
                        string banner = i >= banners.Count ? string.Empty : banners[i];
                        string text01 = i >= text01s.Count ? string.Empty : text01s[i];
                        string text02 = i >= text02s.Count ? string.Empty : text02s[i];

                        // Indexer assignment means a language code that appears twice keeps the
                        // strings from its last occurrence.
                        this.localizations[locales[i]] = new ItemLocalization(title, banner, text01, text02);
                    }
                }
            }

            if (data.ContainsKey(SalePopupData.ATTRS))
            {
                this.attrs = new AttributeMap(data[ATTRS] as IDictionary<string, object>);
            }
        }

        public string Title
        {
            get
            {
                // Before LanguageManager reports initialized, the getter returns an empty string
                // without reading Localization.language.
                if (LanguageManager.Instance.IsInitialized)
                {
                    string languageCode = Localization.language;
                    ItemLocalization value;
                    if (this.localizations != null && this.localizations.TryGetValue(languageCode, out value))
                    {
                        return value.title;   
                    }
                }

                return string.Empty;
            }
        }

        public string Banner
        {
            get
            {
                if (LanguageManager.Instance.IsInitialized)
                {
                    string languageCode = Localization.language;
                    ItemLocalization value;
                    if (this.localizations != null && this.localizations.TryGetValue(languageCode, out value))
                    {
                        return value.banner;   
                    }
                }
                
                return string.Empty;
            }
        }

        public string Text01
        {
            get
            {
                if (LanguageManager.Instance.IsInitialized)
                {
                    string languageCode = Localization.language;
                    ItemLocalization value;
                    if (this.localizations != null && this.localizations.TryGetValue(languageCode, out value))
                    {
                        return value.text01;   
                    }
                }

                return string.Empty;
            }
        }

        public string Text02
        {
            get
            {
                if (LanguageManager.Instance.IsInitialized)
                {
                    string languageCode = Localization.language;
                    ItemLocalization value;
                    if (this.localizations != null && this.localizations.TryGetValue(languageCode, out value))
                    {
                        return value.text02;   
                    }
                }

                return string.Empty;
            }
        }

        public PopupLayout Layout
        {
            get { return this.attrs.getEnum("layout", PopupLayout.DEFAULT); }
        }

        public ButtonActionType ButtonType
        {
            get { return this.attrs.getEnum("buttonType", ButtonActionType.NONE); }
            // Stores the enum value itself in attrs under the same key the getter reads back with
            // getEnum.
            set { this.attrs["buttonType"] = value; }
        }

        public bool HideTimer
        {
            // Reads the "hideTimr" key; when it is absent the result is false.
            get { return this.attrs.GetBool("hideTimr", false); }
        }

        public Faction Faction
        {
            get { return this.attrs.getEnum("faction", Faction.ALL); }
        }

        /// <summary>
        /// Looks up an attribute named "img." plus the faction's enum name, e.g. "img.ALL" for
        /// Faction.ALL. If that key is absent it falls back to "img.ALL", and then to
        /// "default-sale.png".
        /// </summary>
        public string GetImageFileName(Faction faction)
        {
            object imgNameResult;
            if (!this.attrs.TryGetValue("img." + faction.ToString(), out imgNameResult))
            {
                return this.attrs.GetString("img.ALL", "default-sale.png");
            }

            // A present key returns whatever object is stored, converted with ToString.
            return imgNameResult.ToString();
        }
    }
}
