/*
 * Drives the settings panel: it mirrors the music and sound mute flags and the Facebook and Google
 * Play sign-in states onto toggle buttons, and swaps between the options view and a language list.
 * Setup runs from Start and is retried from Update until the music, sound and Facebook toggles and
 * the language button are all assigned. The language list is built only once, from clones of the
 * language button. Toggle handlers push a toggle's state into its manager and restyle the button.
 * Sign-in flows disable the button's collider until their callback re-enables it, while Update
 * re-derives the Google Play toggle, its label and the login prompt from the authentication state
 * every frame.
 */
using GooglePlayGames;
using UnityEngine;

/*
 * Controller for Settings Dialog
 */
public class SettingsDialog : HUDPrefabItem
{
	/// <summary>
	/// Style names passed to ELNERO_UIButton.SetStyle: the first marks an on or connected state,
	/// the second an off or disconnected one.
	/// </summary>
	private const string buttonEnabledColor = "button.green";
	private const string buttonDisabledColor = "button.red";

	public GUIButtonToggle musicToggle;
	public GUIButtonToggle soundToggle;
	public GUIButtonToggle facebookConnectedToggle;
	public GUIButtonToggle googlePlayConnectedToggle;

	public ELNERO_UILabel musicButtonLabel;
	public ELNERO_UILabel soundButtonLabel;
	public ELNERO_UILabel facebookButtonLabel;
	public ELNERO_UILabel googlePlayConnectedLabel;

	public GameObject optionsContainer;
	public GameObject languagePickerContainer;
	public UIGrid languagesGrid;
	public UIScrollView languagesScroller;

	public GUILanguageButton languageSelectButton;

	public UILabel LoginPrompt;

	/// <summary>
	/// Cleared by Setup whenever a required reference is missing, so Update calls Setup again on
	/// the next frame.
	/// </summary>
	private bool isSetup;
	/// <summary>
	/// Guards SetupLanguagePicker so clones are created only once, even when Setup runs many times.
	/// </summary>
	private bool isLanguagePickerSetup;

	private void Start()
	{
		Setup();
	}

	private void Setup()
	{
		// Make sure we're infact setup
		this.isSetup = true;

		// Each missing reference below resets isSetup. The Google Play toggle is not checked here
		// because Update drives it directly.
		if (musicToggle != null)
		{
			// Active means audible, so muted music maps to Inactive.
			GUIButtonToggle.ToggleState toggleState = (SoundManager.Instance.IsMusicMuted) ? GUIButtonToggle.ToggleState.Inactive : GUIButtonToggle.ToggleState.Active;
			musicToggle.State = toggleState;
			UpdateMusicButton();
		}
		else
		{
			this.isSetup = false;
		}

		if (soundToggle != null)
		{
			GUIButtonToggle.ToggleState toggleState = (SoundManager.Instance.IsSoundMuted) ? GUIButtonToggle.ToggleState.Inactive : GUIButtonToggle.ToggleState.Active;
			soundToggle.State = toggleState;
			UpdateSFXButton();
		}
		else
		{
			this.isSetup = false;
		}

		if (facebookConnectedToggle != null)
		{
			if (Singleton<FacebookManager>.Exists() && Singleton<FacebookManager>.Instance.IsConnected())
			{
				facebookConnectedToggle.State = GUIButtonToggle.ToggleState.Active;
			}
			else
			{
				facebookConnectedToggle.State = GUIButtonToggle.ToggleState.Inactive;
			}
			// Re-enables the collider and applies the style and connect/disconnect label that
			// match the state just set.
			this.MakeFacebookButtonClickable();
		}
		else
		{
			this.isSetup = false;
		}

		if (languageSelectButton != null)
		{
			languageSelectButton.Setup(LanguageManager.Instance.GetCurrentLanguage());
		}
		else
		{
			this.isSetup = false;
		}

		// Builds the language buttons once, and only after the language button is assigned.
		if (!this.isLanguagePickerSetup && languageSelectButton != null)
		{
			this.isLanguagePickerSetup = true;
			this.SetupLanguagePicker();
		}
	}

	public override void OnShowFinished()
	{
		base.OnShowFinished();
		// Each time the show finishes, the dialog opens on the options view with the language list
		// hidden.
		optionsContainer.SetActive(true);
		languagePickerContainer.SetActive(false);
	}

	public void ToggleMusic()
	{
		// Copies the toggle's current State into SoundManager. A state that is neither Active nor
		// Inactive only logs a warning and leaves the mute flag unchanged.
		if (musicToggle.State == GUIButtonToggle.ToggleState.Active)
		{
			SoundManager.Instance.IsMusicMuted = false;
			UpdateMusicButton();
		}
		else if (musicToggle.State == GUIButtonToggle.ToggleState.Inactive)
		{
			SoundManager.Instance.IsMusicMuted = true;
			UpdateMusicButton();
		}
		else
		{
			Debug.LogWarning("Music toggle doesn't have state object set");
		}
	}

	private void UpdateMusicButton()
	{
		// The style and on/off label are updated only when the toggle carries an ELNERO_UIButton.
		ELNERO_UIButton button = musicToggle.GetComponent<ELNERO_UIButton>();
		if (button != null)
		{
			if (musicToggle.State == GUIButtonToggle.ToggleState.Active)
			{
				button.SetStyle(buttonEnabledColor);
				this.musicButtonLabel.text = Localization.Get("settingsDialog.on");
			}
			else
			{
				button.SetStyle(buttonDisabledColor);
				this.musicButtonLabel.text = Localization.Get("settingsDialog.off");
			}
		}
	}

	public void ToggleSound()
	{
		// Same mapping as ToggleMusic, applied to sound effects.
		if (soundToggle.State == GUIButtonToggle.ToggleState.Active)
		{
			SoundManager.Instance.IsSoundMuted = false;
			UpdateSFXButton();
		}
		else if (soundToggle.State == GUIButtonToggle.ToggleState.Inactive)
		{
			SoundManager.Instance.IsSoundMuted = true;
			UpdateSFXButton();
		}
		else
		{
			Debug.LogWarning("Sound toggle doesn't have state object set");
		}
	}

	private void UpdateSFXButton()
	{
		ELNERO_UIButton button = soundToggle.GetComponent<ELNERO_UIButton>();
		if (button != null)
		{
			if (soundToggle.State == GUIButtonToggle.ToggleState.Active)
			{
				button.SetStyle(buttonEnabledColor);
				this.soundButtonLabel.text = Localization.Get("settingsDialog.on");
			}
			else
			{
				button.SetStyle(buttonDisabledColor);
				this.soundButtonLabel.text = Localization.Get("settingsDialog.off");
			}
		}
	}

	public void ToggleFacebook()
	{
		Debug.Log("Toggle Facebook");
		// Active means connected, so a click on Active disconnects and a click on Inactive
		// connects. Both branches disable the collider to block repeat clicks until the manager
		// calls back. If no FacebookManager exists, nothing happens.
		if (facebookConnectedToggle.State == GUIButtonToggle.ToggleState.Active)
		{
			if (Singleton<FacebookManager>.Exists())
			{
				Debug.Log("Disconnect from Facebook");
				facebookConnectedToggle.GetComponent<Collider>().enabled = false;
				// MakeFacebookButtonClickable is the completion callback; it re-enables the
				// collider and restyles from the toggle's state.
				Singleton<FacebookManager>.Instance.DisconnectFromFacebook(MakeFacebookButtonClickable);
			}
		}
		else if (facebookConnectedToggle.State == GUIButtonToggle.ToggleState.Inactive)
		{
			if (Singleton<FacebookManager>.Exists())
			{
				Debug.Log("Connect to Facebook");
				facebookConnectedToggle.GetComponent<Collider>().enabled = false;
				// The progress dialog shown here is hidden again by DoFacebookConnectStatusChange.
				Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.fbconnect.progress.title"), LanguageManager.TryAndGetLocString("errdialog.fbconnect.progress.msg"));
				Singleton<FacebookManager>.Instance.ConnectToFacebook(this.DoFacebookConnectStatusChange);
			}
		}
		else
		{
			Debug.LogWarning("Facebook toggle doesn't have state object set");
		}
	}

	public void ToggleGooglePlayBtn()
	{
		// Sign-out runs only while Social.localUser is authenticated; otherwise a click on Active
		// does nothing.
		if (this.googlePlayConnectedToggle.State == GUIButtonToggle.ToggleState.Active)
		{
			if (Social.localUser.authenticated)
			{
				// Turn off
				PlayGamesPlatform.Instance.SignOut();
				ELNERO_UIButton button = this.googlePlayConnectedToggle.GetComponent<ELNERO_UIButton>();
				if (button != null)
				{
					button.SetStyle(buttonDisabledColor);
				}
				this.googlePlayConnectedLabel.text = Localization.Get("settingsDialog.connect");

				// Stores 1 under gc_disabled in PlayerPrefs so the opt-out persists; the turn-on
				// branch writes 0.
				PlayerPrefs.SetInt("gc_disabled", 1);
			}
		}
		else if (this.googlePlayConnectedToggle.State == GUIButtonToggle.ToggleState.Inactive)
		{
			// Turn on
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog("Changing state", "Logging in");
			// CompleteLogin receives the result, hides the progress dialog and re-enables the
			// collider that is disabled just below.
			Social.localUser.Authenticate(CompleteLogin);
			this.googlePlayConnectedToggle.GetComponent<Collider>().enabled = false;

			// Written before the authentication result is known.
			PlayerPrefs.SetInt("gc_disabled", 0);
		}
	}

	private void CompleteLogin(bool successful)
	{
		Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
		// Reports the outcome to ELNERO_GameCenterManager whether it succeeded or not.
		Singleton<ELNERO_GameCenterManager>.Instance.playerAuthenticated(successful);
		this.googlePlayConnectedToggle.GetComponent<Collider>().enabled = true;

		// On failure nothing is restyled here; Update sets the toggle back to Inactive on the next
		// frame because the user is still unauthenticated.
		if (successful)
		{
			ELNERO_UIButton button = this.googlePlayConnectedToggle.GetComponent<ELNERO_UIButton>();
			if (button != null)
			{
				button.SetStyle(buttonEnabledColor);
			}
			this.googlePlayConnectedLabel.text = Localization.Get("settingsDialog.disconnect");
		}
	}

	private void DoFacebookConnectStatusChange(FacebookManager.LoginStatus status)
	{
		Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
		// CANCELLED and ERROR both reset the toggle to Inactive, but only ERROR shows the
		// acknowledgement dialog. Any other status keeps the toggle's current state.
		if (status == FacebookManager.LoginStatus.CANCELLED ||
		    status == FacebookManager.LoginStatus.ERROR)
		{
			Debug.Log("Login failed or cancelled, de-activating toggle");
			if (status == FacebookManager.LoginStatus.ERROR)
			{
				Singleton<ErrorSystemManager>.Instance.ShowActionAcknowledgementDialog(
					LanguageManager.TryAndGetLocString("errdialog.fbconnect.fail.title"),
					LanguageManager.TryAndGetLocString("errdialog.fbconnect.fail.msg"),
					LanguageManager.TryAndGetLocString("errdialog.continue.button"));
			}
			this.facebookConnectedToggle.State = GUIButtonToggle.ToggleState.Inactive;
		}

		// Runs for every status, so the collider disabled in ToggleFacebook is re-enabled whatever
		// the outcome.
		this.MakeFacebookButtonClickable();
	}

	private void MakeFacebookButtonClickable()
	{
		// Re-enabled first, whether or not an ELNERO_UIButton is present.
		this.facebookConnectedToggle.GetComponent<Collider>().enabled = true;

		ELNERO_UIButton button = this.facebookConnectedToggle.GetComponent<ELNERO_UIButton>();
		if (button != null)
		{
			if (this.facebookConnectedToggle.State == GUIButtonToggle.ToggleState.Active)
			{
				button.SetStyle(buttonEnabledColor);
				this.facebookButtonLabel.text = Localization.Get("settingsDialog.disconnect");
			}
			else
			{
				button.SetStyle(buttonDisabledColor);
				this.facebookButtonLabel.text = Localization.Get("settingsDialog.connect");
			}
		}
	}

	private void Update()
	{
		if (!this.isSetup)
		{
			this.Setup();
		}

		if (this.LoginPrompt != null)
		{
			// Keeps the prompt visible exactly while the user is not authenticated. For example,
			// if the user is authenticated and the prompt is active, activeSelf equals
			// authenticated, so the prompt is flipped to inactive.
			if (this.LoginPrompt.gameObject.activeSelf == Social.localUser.authenticated)
			{
				this.LoginPrompt.gameObject.SetActive(!this.LoginPrompt.gameObject.activeSelf);
			}
		}

		if (this.googlePlayConnectedToggle != null)
		{
			// Overwrites the toggle state and style every frame, so styling done in
			// ToggleGooglePlayBtn or CompleteLogin lasts at most until the next Update.
			if (Social.localUser.authenticated)
			{
				this.googlePlayConnectedToggle.State = GUIButtonToggle.ToggleState.Active;
				this.googlePlayConnectedToggle.GetComponent<ELNERO_UIButton>().SetStyle(buttonEnabledColor);
			}
			else
			{
				this.googlePlayConnectedToggle.State = GUIButtonToggle.ToggleState.Inactive;
				this.googlePlayConnectedToggle.GetComponent<ELNERO_UIButton>().SetStyle(buttonDisabledColor);
			}
		}

		if (this.googlePlayConnectedLabel != null)
		{
			this.googlePlayConnectedLabel.text = Localization.Get(Social.localUser.authenticated ? "settingsDialog.disconnect" : "settingsDialog.connect");
		}
	}

	public override void Show()
	{
		base.Show();

		if (facebookConnectedToggle != null)
		{
			// Facebook state can change while the dialog is hidden, so it is re-read on every Show
			// and not only in Setup.
			if (Singleton<FacebookManager>.Exists() && Singleton<FacebookManager>.Instance.IsConnected())
			{
				facebookConnectedToggle.State = GUIButtonToggle.ToggleState.Active;
			}
			else
			{
				facebookConnectedToggle.State = GUIButtonToggle.ToggleState.Inactive;
			}
			this.MakeFacebookButtonClickable();
		}

		// Announces the settings screen through Dispatcher each time it is shown.
		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.Settings));
	}

	public void OnReportAnIssueClick()
	{
		// Runs MailHelper.PromptForIssueEmail as a coroutine on this component, with a fixed
		// subject and null for the other three arguments.
		StartCoroutine(MailHelper.PromptForIssueEmail("Tiny Realms Issue Report", null, null, null));
	}

	public void OnIntroMovieClick()
	{
		SceneManager.Instance.TransitionToIntroMovie();
	}

	private void SetupLanguagePicker()
	{
		var languages = LanguageManager.Instance.AvailableLanguages;
		for (int i = 0; i < languages.Count; i++)
		{
			// Each clone copies languageSelectButton, which Setup has already given the current
			// language, and is then set up again with its own language.
			GUILanguageButton button = GameObject.Instantiate(this.languageSelectButton) as GUILanguageButton;
			button.transform.parent = this.languagesGrid.transform;
			button.transform.localPosition = Vector3.zero;
			button.gameObject.name = "SelectLanguage " + languages[i];

			// Lets a drag that starts on a button scroll the language list.
			button.gameObject.AddComponent<UIDragScrollView>().scrollView = this.languagesScroller;

			// Setup language button
			button.Setup(languages[i]);

			UISprite sprite = button.GetComponent<UISprite>();
			if (sprite != null)
			{
				// Hides the clone's UISprite, if it has one.
				sprite.enabled = false;
			}

			// Set replaces any click handlers copied from the template, and Add then appends
			// HideLanguagePicker, so a click switches the language first and then returns to the
			// options view.
			EventDelegate.Set(button.Button.onClick, button.SwitchLanguage);
			EventDelegate.Add(button.Button.onClick, HideLanguagePicker);
		}

		// Lays out all clones once, after they are parented to the grid.
		this.languagesGrid.Reposition();
	}

	public void ShowLanguagePicker()
	{
		this.optionsContainer.SetActive(false);
		this.languagePickerContainer.SetActive(true);
	}

	public void HideLanguagePicker()
	{
		this.optionsContainer.SetActive(true);
		this.languagePickerContainer.SetActive(false);

		// Refreshes the main button so it shows the language just chosen.
		this.languageSelectButton.Setup(LanguageManager.Instance.GetCurrentLanguage());
	}

	public void ShowHelp()
	{
		// Both panel swaps need a RealmViewHUDManager among this object's ancestors and do nothing
		// without one.
		RealmViewHUDManager realmViewHUDManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
		if (realmViewHUDManager != null)
		{
			realmViewHUDManager.Swap(RealmViewHUDManager.Panels.Settings, RealmViewHUDManager.Panels.HelpPanel);
		}
	}

	public void StartDeviceLinkFlow()
	{
		RealmViewHUDManager realmViewHUDManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
		if (realmViewHUDManager != null)
		{
			realmViewHUDManager.Swap(RealmViewHUDManager.Panels.Settings, RealmViewHUDManager.Panels.DeviceLinkDialog);
		}
	}
}
