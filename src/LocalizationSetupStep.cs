/*
 * Initializes the language manager and marks localization ready. When tweakables say the current
 * language needs a bundled bitmap font, it requests that font prefab asynchronously and completes
 * in the FontLoaded callback. If that request cannot be started, or no font is needed, the step
 * completes straight away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Prime31;

public class LocalizationSetupStep : LoadStep
{
    public LocalizationSetupStep() { }

    protected override IEnumerator runInitialization()
    {
        LanguageManager.Instance.Init();
        initializer.State.IsLocalizationReady = true;

        EtceteraAndroid.setAlertDialogTheme(4);

        string language = LanguageManager.Instance.GetCurrentLanguage();

        if (Singleton<Tweakables>.Exists() &&
            Singleton<Tweakables>.Instance.UI.RequiresBundledBitmapFont(language))
        {
            bool result = AssetManager.Instance.GetBundledPrefabAsync(Singleton<Tweakables>.Instance.UI.GetBundledFontPrefabName(language), FontLoaded, null);
            if (!result)
            {
                Debug.LogError("Failed to download bundled font.");
                Status = StepStatus.COMPLETE;
            }
        }
        else {
            Status = StepStatus.COMPLETE;
        }   

        // The coroutine ends here even while the font is pending; Status stays IN_PROGRESS until
        // FontLoaded runs.
        yield break;
    }

    private void FontLoaded(GameObject prefab, object args) {
        LanguageManager.Instance.SetBundledFont(prefab);

        Status = StepStatus.COMPLETE;
    }

    public override bool IsReadyToStart()
    {
        return true;
    }
}
