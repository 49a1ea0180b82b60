using System;
using System.Collections.Generic;
using GameData;
using GameServerStandIn;
using UnityEngine;

namespace GameStart
{
	/// <summary>
	/// Unity's part of a run: the game-server stand-in on a free loopback port with the game's server setting pointing
	/// at it, the device's cached content, the registered scenes, and the frame loop from scene 0 to the home realm.
	/// </summary>
	public class GameBoot : IDisposable
	{
		private readonly StandInServer server = new StandInServer();
		private readonly Dictionary<LoadStep, StepStatus> stepStatus = new Dictionary<LoadStep, StepStatus>();
		private string sceneName;
		private GameStates gameState;

		public StandInServer Server
		{
			get { return server; }
		}

		/// <summary>Step and state changes, one line each.</summary>
		public Action<string> Report = delegate { };

		/// <summary>
		/// The device's first launch: the server has no account for it, and the game goes into the tutorial. Otherwise
		/// (a returning player's launch) the server holds the account an earlier launch left, with its home realm.
		/// </summary>
		public bool FirstLaunch;

		public void StartFirstLaunch()
		{
			FirstLaunch = true;
			Start();
		}

		public void Start()
		{
			server.Start();
			if (!FirstLaunch) {
				server.State.OpenAccount("IOS", SystemInfo.deviceUniqueIdentifier, "HUMANS", ServerState.NowMs());
			}
			Environment.SetEnvironmentVariable("GAME_SERVER", server.HostAndPort);
			SeedCachedContent();
			GamePrefabs.Fill();
			GameScenes.Register();
			Application.LoadLevel("PreSpashScreen");
		}

		/// <summary>
		/// The device trusts the stand-in's certificate for its host, so the game server's and the CDN's https reach it
		/// (manifests, asset bundles and the quest maps are downloaded at boot).
		/// </summary>
		private void SeedCachedContent()
		{
			EngineHost.TrustCertificate(server.HostAndPort, server.Certificate);
		}

		/// <summary>True once RealmView shows the player's realm in tilemap_base_building and the scene switch is over.</summary>
		public static bool AtHomeRealm()
		{
			return GameManager.Exists() && GameManager.Instance.CurrentState == GameStates.tilemap_base_building
				&& SceneManager.Instance.CurrentGameScene == GameScene.RealmView && !SceneManager.Instance.ActivelySwitchingScenes;
		}

		/// <summary>Runs frames until the home realm is reached or the time is up; reports each change on the way.</summary>
		public bool RunToHomeRealm(float timeoutSeconds)
		{
			return EngineHost.RunUntil(() => {
				Watch();
				return AtHomeRealm();
			}, timeoutSeconds);
		}

		/// <summary>True once the faction screen waits for the player's pick: a first launch's first screen.</summary>
		public static bool AtFactionPick()
		{
			return Application.loadedLevelName == "FactionSelect" && !SceneManager.Instance.ActivelySwitchingScenes
				&& UnityEngine.Object.FindObjectOfType<FactionSelect>() != null;
		}

		/// <summary>Runs frames until the faction screen waits for the pick or the time is up; reports each change on the way.</summary>
		public bool RunToFactionPick(float timeoutSeconds)
		{
			return EngineHost.RunUntil(() => {
				Watch();
				return AtFactionPick();
			}, timeoutSeconds);
		}

		private void Watch()
		{
			if (Application.loadedLevelName != sceneName && !string.IsNullOrEmpty(Application.loadedLevelName)) {
				sceneName = Application.loadedLevelName;
				Report("scene " + sceneName);
			}
			foreach (LoadStep step in UnityEngine.Object.FindObjectsOfType<LoadStep>()) {
				StepStatus last;
				if (stepStatus.TryGetValue(step, out last) ? last != step.Status : step.Status != StepStatus.NOT_STARTED) {
					stepStatus[step] = step.Status;
					Report("step " + step.StepName() + ": " + step.Status);
				}
			}
			if (GameManager.Exists() && GameManager.Instance.CurrentState != gameState) {
				gameState = GameManager.Instance.CurrentState;
				Report("game state " + gameState);
			}
		}

		public void Dispose()
		{
			server.Dispose();
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
		}
	}
}
