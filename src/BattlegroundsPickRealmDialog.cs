/*
 * Shows which faction a realm belongs to and sends the request that enters that realm into
 * battlegrounds. The isJoinDialog flag picks one of two modes. In join mode the realm comes from
 * the ManageFaction panel's selection and the panel hides as BattlegroundsJoin; otherwise the
 * realm is the active one and the panel is BattlegroundsPickRealm. Show lights one faction sprite
 * and fills the labels. PlayAsClicked locks the button and runs SendBattlegroundsJoinRequest,
 * which stores the returned realm and faction on the account and then either hands off to
 * ManageFaction's Play or hides itself and refreshes the world map's battlegrounds data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GarleVel.Utils;

public class BattlegroundsPickRealmDialog : HUDPrefabItem
{
	public UISprite dwarfSprite;
	public UISprite humanSprite;
	public UISprite teguSprite;
	public ELNERO_UILabel playAsLabel;
	public ELNERO_UILabel joinLabel;
	public ELNERO_UIButton playAsButton;
	public bool isJoinDialog = false;

	/// <summary>
	/// Both panel references are looked up from Manager on first use and then reused; a null lookup
	/// is not cached, so the next access tries again.
	/// </summary>
	private ManageFactionDialog _manageFactionDialog;
	private WorldMapHUDManager _worldHUD;

	private ManageFactionDialog manageFactionDialog
	{
		get
		{
			if (_manageFactionDialog == null)
			{
				_manageFactionDialog = Manager.GetPanel(RealmViewHUDManager.Panels.ManageFaction) as ManageFactionDialog;
			}
			return _manageFactionDialog;
		}
	}

	WorldMapHUDManager worldHUD
	{
		get
		{
			if(_worldHUD == null)
			{
				_worldHUD = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
			}
			return _worldHUD;
		}
	}

	/// <summary>
	/// Evaluated on every access rather than cached. Join mode uses the ManageFaction selection
	/// when that panel exists; in every other case it falls back to the player's active realm.
	/// </summary>
	private GarleVel.Realm.Realm realm
	{
		get 
		{
			if (isJoinDialog && manageFactionDialog != null)
			{
				return manageFactionDialog.SelectedRealm;
			}
			else
			{
				return PlayerDataManager.Instance.GetActiveRealm();
			}
		}
	}

	/// <summary>
	/// The same component serves two panel slots, so every hide call goes through this id rather
	/// than a fixed panel.
	/// </summary>
	private RealmViewHUDManager.Panels thisPanel
	{
		get
		{
			if (isJoinDialog)
			{
				return RealmViewHUDManager.Panels.BattlegroundsJoin;
			}
			else
			{
				return RealmViewHUDManager.Panels.BattlegroundsPickRealm;
			}
		}
	}

	public override void Show()
	{
		// All three sprites are cleared first, so at most one ends up visible; a faction outside
		// these three cases shows none.
		dwarfSprite.gameObject.SetActive (false);
		humanSprite.gameObject.SetActive (false);
		teguSprite.gameObject.SetActive (false);

		switch (realm.faction)
		{
			case GameData.Faction.DWARVES:
				dwarfSprite.gameObject.SetActive (true);
				break;
			case GameData.Faction.HUMANS:
				humanSprite.gameObject.SetActive (true);
				break;
			case GameData.Faction.TEGU:
				teguSprite.gameObject.SetActive (true);
				break;
		}

		// Both labels are optional. The faction name is localized from "faction." plus the enum
		// name, for example "faction.HUMANS".
		if (playAsLabel != null)
			playAsLabel.text = string.Format(Localization.Get("battlegrounds.playas"), Localization.Get("faction." + realm.faction.ToString()));

		if (joinLabel != null)
			joinLabel.text = string.Format(Localization.Get("battlegrounds.join.text"), Localization.Get("faction." + realm.faction.ToString()));

		Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.BGSelectFaction));

		base.Show ();
	}

	public void CancelClicked()
	{

		// Only pick-realm mode switches the world map back to the quest view; join mode instead
		// hides chat after the panel is hidden.
		if (!isJoinDialog) {
			WorldMapHUDManager worldHUD = Manager.GetPanel(RealmViewHUDManager.Panels.WorldMap) as WorldMapHUDManager;
			worldHUD.ToggleMapToQuest ();
		} 
		Manager.TransitionImmediately(thisPanel, RealmViewHUDManager.PanelActions.Hide);
		if(isJoinDialog && Chat != null)
		{
			Chat.SetVisible(false);
		}
	}

	public void PlayAsClicked()
	{
		// The button is disabled before the coroutine starts, so repeated taps cannot send a
		// second request; the coroutine re-enables it on both success and failure.
		if (playAsButton != null) 
		{
			playAsButton.enabled = false;
			playAsButton.isEnabled = false;
		}
		Dispatcher.FireEvent(this, new BGSelectFactionEventArgs(BGSelectFactionEventArgs.Choice.PlayAs));
		StartCoroutine (SendBattlegroundsJoinRequest());
	}

	public void SwitchRealmClicked()
	{
		Manager.Transition(RealmViewHUDManager.Panels.ManageFaction, RealmViewHUDManager.PanelActions.Show);
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.WorldMap, RealmViewHUDManager.PanelActions.Hide);
		Manager.TransitionImmediately(RealmViewHUDManager.Panels.MainRealmView, RealmViewHUDManager.PanelActions.Show);
		Manager.TransitionImmediately(thisPanel, RealmViewHUDManager.PanelActions.Hide);
		Dispatcher.FireEvent(this, new BGSelectFactionEventArgs(BGSelectFactionEventArgs.Choice.Switch));
		if(Chat != null)
		{
			Chat.SetVisible(false);
		}
	}

	IEnumerator SendBattlegroundsJoinRequest()
	{
		string title = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.title", "Please wait");
		string msg = LanguageManager.TryAndGetLocString("errdialog.spendingCrystal.msg", "Updating your realm...");
		
		Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(title, msg, false);
		
		// The request is built from the realm's id and faction when the coroutine starts. The
		// using block disposes it on every exit path, including the yield break on failure.
		using (BattlegroundsJoin bgReq = new BattlegroundsJoin(realm.data.id, realm.faction))
		{
			bgReq.SendToServer();
			// Polls once per frame until the request reports completion.
			while (!bgReq.IsComplete)
			{
				yield return null;
			}

			// A missing response counts the same as a failed one.
			bool success = bgReq.response != null ? bgReq.response.success : false;

			if(!success)
			{
				Debug.Log("Sending battlegrounds join request failed!");
				if (playAsButton != null) 
				{
					playAsButton.enabled = true;
					playAsButton.isEnabled = true;
				}
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
				yield break;
			}
			
			// The account is updated from the ids carried back on the request object, not from
			// this dialog's realm property.
			PlayerDataManager.Instance.GetAccount().bgRealmId = bgReq.RealmId;
			PlayerDataManager.Instance.GetAccount().bgFaction = bgReq.Faction;

			if (playAsButton != null) 
			{
				playAsButton.enabled = true;
				playAsButton.isEnabled = true;
			}

			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

			// In join mode, if the account's active realm is not the new battlegrounds realm,
			// ManageFaction's Play takes over. Otherwise the panel hides itself and the world
			// map's battlegrounds data is refreshed.
			if(isJoinDialog && !PlayerDataManager.Instance.GetAccount().activeRealm.Equals(PlayerDataManager.Instance.GetAccount().bgRealmId))
			{
				manageFactionDialog.Play();
			}
			else
			{
				if (isJoinDialog)
				{
					manageFactionDialog.Refresh();
				}

				Manager.Transition(thisPanel, RealmViewHUDManager.PanelActions.Hide);
				if(worldHUD != null)
					worldHUD.bgManager.RefreshData();

				if(isJoinDialog && Chat != null)
				{
					Chat.SetVisible(false);
				}
			}
		}
	}
}
