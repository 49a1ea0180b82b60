using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The account part of the game's prefabs: the settings, help and device link panels with their help entries, and the
	/// prefabs of the CDN's asset bundles (sprite collections, the daily bonus crystal and prompts, the intro movie).
	/// </summary>
	public static partial class GamePrefabs
	{
		/// <summary>The bundled prefab that holds the intro movie (IntroMovieDownloader.IntroMoviePrefab).</summary>
		public const string INTRO_MOVIE_PREFAB = "IntroMovie";

		static partial void AccountPrefabs()
		{
			// The faction base collections AssetManager loads with the realm, each in its bundle.
			foreach (string faction in new[] { "dwarf", "human", "tegu", "orc" }) {
				foreach (string collection in new[] { "SC_buildings_{0}_lvl01", "SC_building_{0}_cannon_lvl01", "SC_building_{0}_mortar_lvl01" }) {
					Asset(string.Format(collection, faction)).AddComponent<tk2dSpriteCollectionData>();
				}
			}
			Asset("SC_buildings_walls_lvl01").AddComponent<tk2dSpriteCollectionData>();

			// A claimed daily bonus's crystal clump: its sprite, hidden while it flies in, over its background.
			GameObject crystal = Asset("DailyBonusCrystal");
			crystal.AddComponent<tk2dSprite>();
			crystal.AddComponent<MeshRenderer>();
			Child(crystal, "Background").AddComponent<UISprite>();
			crystal.AddComponent<DailyBonusCrystal>().PossibleSpriteNames = new[] { "crystal_clump_01" };
			Asset("DailyBonusPrompt_Dwarf");
			Asset("DailyBonusPrompt_Human");
			Asset("DailyBonusPrompt_Tegu");

			IntroMovie();
			HelpContent();
			SettingsPanel();
			HelpPanel();
			DeviceLinkPanel();
		}

		// The intro movie: the view controller, its director with the subtitle, the fade covers and the nine segments
		// (each a layer that the segment animates), and the skip button.
		private static void IntroMovie()
		{
			GameObject movie = Asset(INTRO_MOVIE_PREFAB);
			IntroMovieDirector director = Wire(movie.AddComponent<IntroMovieDirector>(), 1);
			for (int i = 1; i <= 9; i++) {
				GameObject segment = Child(movie, string.Format("Segment_{0:D2}", i));
				segment.SetActive(false);
				Child(segment, "Layer01").AddComponent<UITexture>();
				director.segments.Add(segment.AddComponent<SegmentAnimationController>());
			}
			IntroMovieViewController controller = movie.AddComponent<IntroMovieViewController>();
			controller.director = director;
			Tap(Child(movie, "SkipButton"), controller, "OnSkipButtonClick");
		}

		// One help entry of the help panel's list, pooled by name: its heading and body over its widget.
		private static void HelpContent()
		{
			GameObject entry = Asset("HelpContent");
			HelpContent content = Wire(entry.AddComponent<HelpContent>(), 1);
			content.widget = entry.AddComponent<UIWidget>();
			entry.AddComponent<PooledObjectSource>();
		}

		/// <summary>
		/// The settings panel: music, sound, Facebook and Google Play toggles (each flips its state on the tap, then its
		/// button calls the dialog), the current-language button that opens the language picker, whose scroll view and grid
		/// take a copy of it per language, and the help, report, device link, intro movie and close buttons.
		/// </summary>
		private static void SettingsPanel()
		{
			SettingsDialog settings = (SettingsDialog)Panel(typeof(SettingsDialog));
			settings.deactivateOnHide = true;
			GameObject options = settings.optionsContainer;
			foreach (Component widget in new Component[] { settings.musicToggle, settings.soundToggle, settings.facebookConnectedToggle, settings.googlePlayConnectedToggle,
				settings.musicButtonLabel, settings.soundButtonLabel, settings.facebookButtonLabel, settings.googlePlayConnectedLabel, settings.languageSelectButton, settings.LoginPrompt }) {
				widget.transform.parent = options.transform;
			}
			settings.musicToggle = Toggle(settings.musicToggle, settings, "ToggleMusic", false);
			settings.soundToggle = Toggle(settings.soundToggle, settings, "ToggleSound", false);
			settings.facebookConnectedToggle = Toggle(settings.facebookConnectedToggle, settings, "ToggleFacebook", true);
			settings.googlePlayConnectedToggle = Toggle(settings.googlePlayConnectedToggle, settings, "ToggleGooglePlayBtn", true);
			Tap(settings.languageSelectButton.gameObject, settings, "ShowLanguagePicker");
			Tap(Child(options, "HelpButton"), settings, "ShowHelp");
			Tap(Child(options, "ReportButton"), settings, "OnReportAnIssueClick");
			Tap(Child(options, "DeviceLinkButton"), settings, "StartDeviceLinkFlow");
			Tap(Child(options, "IntroMovieButton"), settings, "OnIntroMovieClick");
			Tap(Child(settings.gameObject, "CloseButton"), settings, "Hide");
			settings.languagesScroller.transform.parent = settings.languagePickerContainer.transform;
			settings.languagesGrid.transform.parent = settings.languagesScroller.transform;
			settings.languagePickerContainer.SetActive(false);
		}

		/// <summary>
		/// A settings toggle, tapped as one widget: its button calls the dialog and its GUIButtonToggle flips the state. The
		/// flip comes first where the handler reads the new state (music, sound), after it where the handler acts on the
		/// state before the tap (the sign-in toggles), the order of the components on the prefab.
		/// </summary>
		private static GUIButtonToggle Toggle(GUIButtonToggle toggle, SettingsDialog settings, string method, bool handlerFirst)
		{
			GameObject widget = toggle.gameObject;
			GameObject state = toggle.toggleStateObject;
			if (handlerFirst) {
				Object.DestroyImmediate(toggle);
			}
			Tap(widget, settings, method);
			if (handlerFirst) {
				toggle = widget.AddComponent<GUIButtonToggle>();
				toggle.toggleStateObject = state;
			}
			return toggle;
		}

		/// <summary>
		/// The help panel: its two tabs, the help tab's list of entries (the loader fills the table under the scroll view),
		/// the inner realm tab's web page button, and the close button.
		/// </summary>
		private static void HelpPanel()
		{
			HelpDialog help = (HelpDialog)Panel(typeof(HelpDialog));
			help.deactivateOnHide = true;
			Tap(help.helpTabButton.gameObject, help, "ShowHelp");
			Tap(help.innerRealmTabButton.gameObject, help, "ShowInnerRealm");
			HelpContentLoader loader = Child(help.helpPanel, "HelpContentLoader").AddComponent<HelpContentLoader>();
			loader.scrollview = Child(help.helpPanel, "ScrollView").AddComponent<UIScrollView>();
			loader.scrollview.gameObject.AddComponent<UIPanel>();
			loader.table = Child(loader.scrollview.gameObject, "Table").AddComponent<UITable>();
			Tap(Child(help.innerRealmPanel, "WebPageButton"), help, "OpenInnerRealmWebPage");
			Tap(Child(help.gameObject, "CloseButton"), help, "Hide");
		}

		/// <summary>
		/// The device link panel: its three pages (choose, show a code, enter a code) with their widgets, the buttons that
		/// open the two code pages, the submit button and the back button.
		/// </summary>
		private static void DeviceLinkPanel()
		{
			DeviceLinkDialog link = (DeviceLinkDialog)Panel(typeof(DeviceLinkDialog));
			link.deactivateOnHide = true;
			GameObject select = Child(link.gameObject, "DeviceSelect");
			link.deviceSelectObjects = new DeviceLinkDialog.DeviceSelectObjects { container = select, tipLabel = Label(select, "Tip"), bodyLabel = Label(select, "Body") };
			Tap(Child(select, "GenerateCodeButton"), link, "ShowGenerateCode");
			Tap(Child(select, "EnterCodeButton"), link, "ShowEnterCode");
			GameObject generate = Child(link.gameObject, "GenerateCode");
			GameObject wheel = Child(generate, "ProgressWheel");
			GameObject code = Child(generate, "Code");
			link.generateCodeObjects = new DeviceLinkDialog.GenerateCodeObjects { container = generate, progressWheelContainer = wheel,
				movingWedge = Child(wheel, "Wedge").AddComponent<UISprite>(), expireyLabel = Label(generate, "Expiry"), codeContainer = code,
				codeLabel = Label(code, "CodeLabel"), bodyLabel = Label(generate, "Body"), tipLabel = Label(generate, "Tip") };
			GameObject enter = Child(link.gameObject, "EnterCode");
			GameObject submit = Child(enter, "SubmitButton");
			link.enterCodeObjects = new DeviceLinkDialog.EnterCodeObjects { container = enter, codeInputBox = Child(enter, "CodeInput").AddComponent<UIInput>(),
				submitButton = (ELNERO_UIButton)Tap(submit, link, "SubmitCode") };
			Tap(Child(link.gameObject, "BackButton"), link, "Back");
		}

		private static ELNERO_UILabel Label(GameObject parent, string name)
		{
			return Child(parent, name).AddComponent<ELNERO_UILabel>();
		}

		// A tappable widget: a collider and the button (an ELNERO_UIButton unless it has one) that calls the target's method.
		private static UIButton Tap(GameObject widget, MonoBehaviour target, string method)
		{
			if (widget.GetComponent<Collider>() == null) {
				widget.AddComponent<BoxCollider>();
			}
			UIButton button = widget.GetComponent<UIButton>() ?? widget.AddComponent<ELNERO_UIButton>();
			button.onClick.Add(new EventDelegate(target, method));
			return button;
		}
	}
}
