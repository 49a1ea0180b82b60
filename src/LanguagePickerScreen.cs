/*
 * Opens a language picker over a paused game. Clicking the small button pauses sound, shows the
 * screen and rebuilds one large button per available language. It then saves Time.timeScale and
 * sets it to zero. Deactivate restores the saved scale and sound and hides this object. OnDestroy
 * also restores the scale.
 */
using UnityEngine;
using System.Collections.Generic;

public class LanguagePickerScreen : ELNERO_MonoBehaviour
{
	public UIGrid Grid;
	public GUILanguageButton SmallButton;
	public GUILanguageButton LargeButton;
	public GameObject Screen;

	/// <summary>
	/// The saved time scale, restored by Deactivate and OnDestroy.
	/// </summary>
	private float timescale = 1f;

	void Start()
	{
		SmallButton.Setup(LanguageManager.Instance.GetCurrentLanguage());
	}

	public void SmallButtonClicked()
	{
		SoundManager.Instance.Pause = true;

		Screen.SetActive(true);
		List<string> langs = LanguageManager.Instance.AvailableLanguages;
		// Buttons from an earlier opening are removed first, then a new button is added for every language.
		for (int i = Grid.transform.childCount - 1; i >= 0; i--)
		{
			Transform old = Grid.transform.GetChild(i);
			// Only the buttons this screen created carry this name prefix, so other grid children
			// are kept.
			if (old.name.StartsWith("Set Language "))
			{
				// Destroy is deferred to the end of the frame, so the button is unparented now to
				// keep Grid.Reposition from laying it out.
				old.parent = null;
				Destroy(old.gameObject);
			}
		}
		for (int i = 0; i < langs.Count; i++)
		{
			GUILanguageButton b = (GUILanguageButton)Instantiate(LargeButton);
			b.transform.parent = Grid.transform;
			b.transform.LocalPRSReset();
			b.gameObject.SetActive(true);
			b.name = "Set Language " + langs[i];

			b.Setup(langs[i]);
			// Set replaces any existing onClick handlers with this button's switch action.
			EventDelegate.Set(b.Button.onClick, b.SwitchLanguage);
		}
		Grid.Reposition();

		// Pause the game
		timescale = Time.timeScale;
		// The scale is saved before pausing. A second click while paused would save zero.
		Time.timeScale = 0;
	}

	public void Deactivate()
	{
		Time.timeScale = timescale;
		SoundManager.Instance.Pause = false;

		gameObject.SetActive(false);
	}
	void OnDestroy()
	{
		// A saved scale of zero is not restored.
		if (timescale != 0f)
		{
			Time.timeScale = timescale;
		}
	}
}
