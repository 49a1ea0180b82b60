using System;
using System.Collections.Generic;
using GameData;
using GarleVel.Player;
using MiniJSON;
using UnityEngine;
using Xunit;

// The game's base classes and helpers as the game's own code uses them.
public class CoreTests
{
	public CoreTests()
	{
		EngineHost.Reset();
		Dispatcher.Reset();
	}

	[Fact]
	public void LoadPerformanceLoggerRecordsOnlyWhenOneIsInTheScene()
	{
		// A singleton that no scene holds is not created on use: the static entry points do nothing.
		Assert.Null(LoadPerformanceLogger.StartTask("before"));
		Assert.Null(LoadPerformanceLogger.Instance);

		LoadPerformanceLogger logger = new GameObject("LoadPerformanceLogger").AddComponent<LoadPerformanceLogger>();
		logger.results = new ELNERO_List<TaskPerformanceLogGroup>();
		logger.enableLogging = true;
		LoadPerformanceLogger.BeginNewGroup("Preload");
		TaskPerformanceLog task = LoadPerformanceLogger.StartTask("step");
		LoadPerformanceLogger.StopTask(task);
		LoadPerformanceLogger.EndCurrentGroup();

		Assert.NotNull(task);
		Assert.Equal("Preload", Assert.Single(logger.results).name);
	}

	[Fact]
	public void CrystalBalanceChangeOnTheAccountReachesResourceLabels()
	{
		new GameObject("Tweakables").AddComponent<Tweakables>();
		ELNERO_UIResourceLabel price = new GameObject("price").AddComponent<ELNERO_UIResourceLabel>();
		price.Cost = new ResourceCost(ResourceCurrency.CRYSTAL, 50);
		PlayerAccount account = new PlayerAccount();
		account.currencies[ResourceCurrency.CRYSTAL] = 100;

		// A balance equal to the price is affordable; one below is not.
		account.UpdateCrystalBalance(50);
		Assert.True(price.CanAfford);
		account.UpdateCrystalBalance(49);
		Assert.False(price.CanAfford);
	}

	[Fact]
	public void SpellUpgradeWithoutAcademyStopsAtTheFirstGuardWithFalse()
	{
		List<string> logs = new List<string>();
		Application.LogCallback onLog = (condition, stackTrace, type) => {
			if (type == LogType.Error || type == LogType.Exception) {
				logs.Add(type + ": " + condition);
			}
		};
		Application.logMessageReceived += onLog;
		try {
			MonoBehaviour owner = new GameObject("owner").AddComponent<SocialNetworkManager>();
			Coroutine<bool> request = owner.StartCoroutine<bool>(new SpellUpgradeController().RequestSpellUpgrade(null));
			EngineHost.Step();
			EngineHost.Step();

			// The first bool yielded is the result and the routine goes no further (the later
			// checks would need an active realm and throw).
			Assert.False(request.Value);
			Assert.Equal(new[] { "Error: No training hall" }, logs.ToArray());
		} finally {
			Application.logMessageReceived -= onLog;
		}
	}

	[Fact]
	public void IssueReportCarriesTheAccountRc4EncryptedInBase64()
	{
		NetworkManager.Instance.VersionInfo = new GameVersionInfo("1.0", "1.0", "1");
		PlayerAccount account = new PlayerAccount();
		account.id = "p-1";
		account.name = "Tester";

		string attachment = MailHelper.CreatePlayerDumpAttachement(null, account, null);

		string accountInfo = (string)((Dictionary<string, object>)Json.Deserialize(attachment))["_a"];
		string plain = Json.Serialize(account.Encode());
		Assert.NotEqual(plain, accountInfo);
		Assert.Equal(plain, RC4Helper.decrypt("ISSUE_DATA_KEY_PLACEHOLDER", Convert.FromBase64String(accountInfo)));
	}
}
