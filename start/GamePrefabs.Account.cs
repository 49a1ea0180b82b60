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
			crystal.AddComponent<tk2dSprite>().Collection = SpriteCollection("DailyBonusCrystals", "crystal_clump_01");
			crystal.AddComponent<MeshRenderer>();
			Child(crystal, "Background").AddComponent<UISprite>();
			crystal.AddComponent<DailyBonusCrystal>().PossibleSpriteNames = new[] { "crystal_clump_01" };
			Asset("DailyBonusPrompt_Dwarf");
			Asset("DailyBonusPrompt_Human");
			Asset("DailyBonusPrompt_Tegu");

			IntroMovie();
			HelpContent();
			Panel(typeof(SettingsDialog), null, SettingsPanel);
			Panel(typeof(HelpDialog), null, HelpPanel);
			Panel(typeof(DeviceLinkDialog), null, DeviceLinkPanel);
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
			Tappable(Child(movie, "SkipButton"), controller, "OnSkipButtonClick");
			NGUITools.SetLayer(movie, UILayer);
		}

		// One help entry of the help panel's list, pooled by name: its heading and body over its widget, a row as wide as the
		// list, which a finger drags the list by.
		private static void HelpContent()
		{
			GameObject entry = Asset("HelpContent");
			entry.layer = UILayer;
			HelpContent content = entry.AddComponent<HelpContent>();
			content.widget = entry.AddComponent<UIWidget>();
			Wire(content, 1);
			entry.AddComponent<BoxCollider>().size = new Vector3(600f, 100f, 1f);
			entry.AddComponent<UIDragScrollView>();
			entry.AddComponent<PooledObjectSource>();
		}

		/// <summary>
		/// The settings panel: music, sound, Facebook and Google Play toggles (each flips its state on the tap and its button
		/// calls the dialog), the current-language button that opens the language picker, whose grid under its scroll view
		/// takes a copy of that button per language, and the help, report, device link, intro movie and close buttons.
		/// </summary>
		private static void SettingsPanel(HUDPrefabItem panel)
		{
			SettingsDialog settings = (SettingsDialog)panel;
			GameObject options = settings.optionsContainer;
			foreach (Component widget in new Component[] { settings.musicToggle, settings.soundToggle, settings.facebookConnectedToggle, settings.googlePlayConnectedToggle,
				settings.musicButtonLabel, settings.soundButtonLabel, settings.facebookButtonLabel, settings.googlePlayConnectedLabel, settings.languageSelectButton, settings.LoginPrompt }) {
				widget.transform.parent = options.transform;
			}
			settings.musicToggle = Toggle(settings.musicToggle, settings, "ToggleMusic", false);
			settings.soundToggle = Toggle(settings.soundToggle, settings, "ToggleSound", false);
			settings.facebookConnectedToggle = Toggle(settings.facebookConnectedToggle, settings, "ToggleFacebook", true);
			settings.googlePlayConnectedToggle = Toggle(settings.googlePlayConnectedToggle, settings, "ToggleGooglePlayBtn", true);
			Tappable(settings.languageSelectButton.gameObject, settings, "ShowLanguagePicker");
			// The toggles in a row, the buttons in a row under them, the close button at the top right corner.
			Lay(new Vector3(-150f, 150f, 0f), new Vector3(100f, 0f, 0f), settings.musicToggle.gameObject, settings.soundToggle.gameObject,
				settings.facebookConnectedToggle.gameObject, settings.googlePlayConnectedToggle.gameObject);
			Lay(new Vector3(-200f, 30f, 0f), new Vector3(100f, 0f, 0f), settings.languageSelectButton.gameObject,
				Tappable(Child(options, "HelpButton"), settings, "ShowHelp").gameObject,
				Tappable(Child(options, "ReportButton"), settings, "OnReportAnIssueClick").gameObject,
				Tappable(Child(options, "DeviceLinkButton"), settings, "StartDeviceLinkFlow").gameObject,
				Tappable(Child(options, "IntroMovieButton"), settings, "OnIntroMovieClick").gameObject);
			Tappable(Child(settings.gameObject, "CloseButton"), settings, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
			settings.languagesScroller.transform.parent = settings.languagePickerContainer.transform;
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
			Tappable(widget, settings, method);
			if (handlerFirst) {
				toggle = widget.AddComponent<GUIButtonToggle>();
				toggle.toggleStateObject = state;
			}
			return toggle;
		}

		/// <summary>
		/// The help panel: its two tabs, the help tab's list of entries (the loader fills the table under the scroll view, a
		/// column of rows sorted by name, from the top of the list's window down, three rows in view), the inner realm tab's
		/// web page button, and the close button, the buttons apart from the list.
		/// </summary>
		private static void HelpPanel(HUDPrefabItem panel)
		{
			HelpDialog help = (HelpDialog)panel;
			Tappable(help.helpTabButton.gameObject, help, "ShowHelp").transform.localPosition = new Vector3(-100f, 220f, 0f);
			Tappable(help.innerRealmTabButton.gameObject, help, "ShowInnerRealm").transform.localPosition = new Vector3(100f, 220f, 0f);
			HelpContentLoader loader = Child(help.helpPanel, "HelpContentLoader").AddComponent<HelpContentLoader>();
			loader.scrollview = ScrollView(help.helpPanel, "ScrollView");
			loader.scrollview.movement = UIScrollView.Movement.Vertical;
			loader.scrollview.panel.clipping = UIPanel.Clipping.SoftClip;
			loader.scrollview.panel.baseClipRegion = new Vector4(0f, 0f, 600f, 300f);
			loader.table = Child(loader.scrollview.gameObject, "Table").AddComponent<UITable>();
			loader.table.columns = 1;
			loader.table.sorted = true;
			loader.table.transform.localPosition = new Vector3(-300f, 150f, 0f);
			Tappable(Child(help.innerRealmPanel, "WebPageButton"), help, "OpenInnerRealmWebPage");
			Tappable(Child(help.gameObject, "CloseButton"), help, "Hide").transform.localPosition = new Vector3(450f, 330f, 0f);
		}

		/// <summary>
		/// The device link panel: its three pages (choose, show a code, enter a code), each page's widgets in its container,
		/// the buttons that open the two code pages, the submit button and the back button.
		/// </summary>
		private static void DeviceLinkPanel(HUDPrefabItem panel)
		{
			DeviceLinkDialog link = (DeviceLinkDialog)panel;
			DeviceLinkDialog.DeviceSelectObjects select = link.deviceSelectObjects;
			In(select.container, select.tipLabel, select.bodyLabel);
			Lay(new Vector3(-100f, 30f, 0f), new Vector3(200f, 0f, 0f), Tappable(Child(select.container, "GenerateCodeButton"), link, "ShowGenerateCode").gameObject,
				Tappable(Child(select.container, "EnterCodeButton"), link, "ShowEnterCode").gameObject);
			DeviceLinkDialog.GenerateCodeObjects generate = link.generateCodeObjects;
			In(generate.container, generate.progressWheelContainer.transform, generate.expireyLabel, generate.codeContainer.transform, generate.bodyLabel, generate.tipLabel);
			In(generate.progressWheelContainer, generate.movingWedge);
			In(generate.codeContainer, generate.codeLabel);
			DeviceLinkDialog.EnterCodeObjects enter = link.enterCodeObjects;
			In(enter.container, enter.codeInputBox, enter.submitButton);
			Tappable(enter.submitButton.gameObject, link, "SubmitCode");
			// The code field: a background and its collider, which a tap selects it by.
			enter.codeInputBox.gameObject.AddComponent<UISprite>();
			enter.codeInputBox.gameObject.AddComponent<BoxCollider>().size = new Vector3(240f, 60f, 1f);
			// The code field over its submit button, apart from it; the back button at the top left corner, on every page.
			Lay(new Vector3(0f, 100f, 0f), new Vector3(0f, -130f, 0f), enter.codeInputBox.gameObject, enter.submitButton.gameObject);
			Tappable(Child(link.gameObject, "BackButton"), link, "Back").transform.localPosition = new Vector3(-450f, 330f, 0f);
		}

		// Widgets placed in a container that shows and hides them.
		private static void In(GameObject container, params Component[] widgets)
		{
			foreach (Component widget in widgets) {
				widget.transform.parent = container.transform;
			}
		}

	}
}
