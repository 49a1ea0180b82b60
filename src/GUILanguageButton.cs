/*
 * A button in a language list. Setup stores the language code and shows its flag, plus either a
 * localized name label or, for languages that need a bundled bitmap font, a text sprite.
 * SwitchLanguage returns early for an empty code or the current language. For bundled-font
 * languages it shows a progress dialog and loads the font prefab asynchronously, and FontReady
 * continues once it arrives. Both paths end in SwitchAndRestart, which switches the language and
 * shows a restart dialog.
 */
using UnityEngine;


public class GUILanguageButton : ELNERO_MonoBehaviour
{
    public UISprite flagSprite;
    public ELNERO_UILabel langLabel;

    public UISprite langSpriteLabel;
    public GameObject highlight;

    [HideInInspector]
    public string languageCode;
    

    public bool Selected
    {
        // Reads the highlight object's own active flag and returns false when there is no
        // highlight.
        get => highlight != null && highlight.activeSelf;
        set
        {
            if (highlight != null)
            {
                highlight.SetActive(value);
            }
        }
    }
    
    ELNERO_UIButton button;
    public ELNERO_UIButton Button
    {
        get
        {
            // Fetched from the same GameObject on first access and cached.
            if (button == null)
            {
                button = GetComponent<ELNERO_UIButton>();
            }
            return button;
        }
    }


    public void Setup(string language)
    {
        languageCode = language;
        flagSprite.spriteName = GameData.FlagIconMappings.GetSpriteForLang(language);

        if (Singleton<Tweakables>.Instance.UI.RequiresBundledBitmapFont(language)
            && langSpriteLabel != null)
        {
            langSpriteLabel.spriteName = LangToSprite(language);
            // MakePixelPerfect sizes the sprite to its native pixel size, then both sides are
            // halved, for example 120x40 becomes 60x20.
            langSpriteLabel.MakePixelPerfect();
            langSpriteLabel.width = (int)(langSpriteLabel.localSize.x / 2);
            langSpriteLabel.height = (int)(langSpriteLabel.localSize.y / 2);
            langSpriteLabel.gameObject.SetActive(true);
            if (langLabel != null)
            {
                langLabel.gameObject.SetActive(false);
            }
        }
        else if (langLabel != null)
        {
            langLabel.text = LanguageManager.LocalLanguageName(language);
            // langSpriteLabel is optional here, as in the first branch.
            if (langSpriteLabel != null)
            {
                langSpriteLabel.gameObject.SetActive(false);
            }
            langLabel.gameObject.SetActive(true);
        }
    }

    public void SwitchLanguage()
    {
        // An empty code, meaning Setup was never called, does nothing. Picking the current
        // language returns before any dialog appears.
        if (!string.IsNullOrEmpty(languageCode))
        {
            if (LanguageManager.Instance.GetCurrentLanguage() == languageCode)
            {
                return;
            }

            if (Singleton<Tweakables>.Instance.UI.RequiresBundledBitmapFont(languageCode))
            {
                // The progress dialog stays up until FontReady hides it once the font prefab has
                // loaded.
                Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("inbox.wait.title"),
                    string.Empty, false);

                AssetManager.Instance.GetBundledPrefabAsync(Singleton<Tweakables>.Instance.UI.GetBundledFontPrefabName(languageCode),
                    FontReady);
            }
            else
            {
                SwitchAndRestart();
            }
        }
    }

    private void FontReady(GameObject prefab, object args)
    {
        // The font is registered before the language switch, so the new language already has its
        // font.
        LanguageManager.Instance.SetBundledFont(languageCode, prefab);
        Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
        SwitchAndRestart();
    }

    private void SwitchAndRestart()
    {
        LanguageManager.Instance.SwitchLanguage(languageCode);

        string title = LanguageManager.TryAndGetLocString("errdialog.restartForChanges.title");
        string message = LanguageManager.TryAndGetLocString("errdialog.restartForChanges.message");
        string button = LanguageManager.TryAndGetLocString("errdialog.restartForChanges.button");

        Singleton<ErrorSystemManager>.Instance.StartCoroutine(Singleton<ErrorSystemManager>.Instance.ShowAsyncRestartDialog(title, message, button));
    }

    private string LangToSprite(string lang)
    {
        // Only "ko" and "zh" have text sprites. Any other code logs a message and gets an empty
        // sprite name.
        switch (lang)
        {
            case "ko":
                return "text_korean";
            case "zh":
                return "text_chinese";
        }
        Debug.LogFormat("no sprite for language {0}", lang);
        return string.Empty;
    }
}
