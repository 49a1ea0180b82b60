using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// The account part of the game's scenes: the intro movie, the restart scene, the realm HUD's settings, help and device
	/// link panels, and the label styles the realm's texts name.
	/// </summary>
	public static partial class GameScenes
	{
		static partial void AccountScenes()
		{
			EngineHost.RegisterScene("IntroMovieView", BuildIntroMovieView);
			// Loaded by name (SceneManager.RestartGame), after the scenes SceneManager numbers.
			EngineHost.RegisterScene("GameRestartScene", BuildGameRestartScene);
		}

		// The intro movie: its downloader fetches the bundled movie, which holds the view controller and the director, and
		// the scene's UI camera draws the movie and turns taps on its skip button into clicks.
		private static void BuildIntroMovieView()
		{
			GameObject root = Inactive("IntroMovieDownloader");
			root.AddComponent<IntroMovieDownloader>().IntroMoviePrefab = GamePrefabs.INTRO_MOVIE_PREFAB;
			GuiCamera(Child(root, "UICamera")).gameObject.AddComponent<UICamera>();
			root.SetActive(true);
		}

		// After an error dialog: the black cover the restart keeps while its controller clears the game world and loads
		// scene 0.
		private static void BuildGameRestartScene()
		{
			GameObject cover = Inactive("RestartUIRoot");
			Child(cover, "RestartUIBlackout").AddComponent<UITexture>().color = Color.black;
			cover.SetActive(true);
			Single<GameRestartSceneController>("GameRestartSceneController");
		}

		static partial void AccountRealmView(GameObject gameManager, RealmViewHUDManager hud)
		{
			// The panels' prefabs are GamePrefabs' (GamePrefabs.Account).
			Panel(hud, RealmViewHUDManager.Panels.Settings, typeof(SettingsDialog));
			Panel(hud, RealmViewHUDManager.Panels.HelpPanel, typeof(HelpDialog));
			Panel(hud, RealmViewHUDManager.Panels.DeviceLinkDialog, typeof(DeviceLinkDialog));
		}

		/// <summary>
		/// The colour and button styles that texts and buttons name: headings, body text, red, green and disabled text; green,
		/// red and orange buttons, the leaderboard's and the shop's (by faction for packages).
		/// </summary>
		public static void LabelStyles(LabelTextStyles styles)
		{
			styles.UILabelTextStyles = System.Array.ConvertAll(new[] { "text.medium", "text.medium.shadow", "text.huge", "text.huge.shadow" }, name => new ELNERO_UILabel.UILabelContainer { name = name, fontSize = 24 });
			styles.UILabelColorStyles = new[] {
				Colour("color.heading.yellow", new Color(1f, 0.84f, 0.2f)),
				Colour("color.text.beige", new Color(0.96f, 0.87f, 0.7f)),
				Colour("color.text.default", Color.white),
				Colour("color.text.red", new Color(0.9f, 0.2f, 0.15f)),
				Colour("color.text.green", new Color(0.35f, 0.85f, 0.25f)),
				Colour("color.text.disabled", Color.grey)
			};
			styles.UIButtonStyles = new[] {
				ButtonStyle("button.green", new Color(0.35f, 0.85f, 0.25f)),
				ButtonStyle("button.red", new Color(0.9f, 0.2f, 0.15f)),
				ButtonStyle("button.orange", new Color(1f, 0.6f, 0.1f)), ButtonStyle("button.orangeCustomText", new Color(1f, 0.6f, 0.1f)), ButtonStyle("button.image", Color.white),
				ButtonStyle("button.shop.default", Color.white), ButtonStyle("button.shop.disabled", Color.grey), ButtonStyle("button.shop.HUMANS", new Color(0.3f, 0.45f, 0.9f)),
				ButtonStyle("button.shop.DWARVES", new Color(0.85f, 0.55f, 0.2f)), ButtonStyle("button.shop.TEGU", new Color(0.35f, 0.75f, 0.35f))
			};
		}

		private static ELNERO_UILabel.UILabelColorContainer Colour(string name, Color colour)
		{
			return new ELNERO_UILabel.UILabelColorContainer { name = name, fontColor = colour, outlineColor = Color.black, shadowColor = Color.black };
		}

		private static ELNERO_UIButton.UIButtonStyle ButtonStyle(string name, Color colour)
		{
			return new ELNERO_UIButton.UIButtonStyle { name = name, normalColor = colour, pressedColor = colour * 0.8f, disabledColor = Color.grey,
				textColorStyle = "color.text.default", disabledTextColorStyle = "color.text.disabled" };
		}
	}
}
