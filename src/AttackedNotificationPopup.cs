/*
 * Summarises the defence battles in the current realm's inbox that this popup has not shown
 * before. Message ids already shown are kept as a string list in player prefs under a per-realm
 * key. ShouldShow checks whether any defence message is missing from that list. Show builds the
 * list and then overwrites the stored ids with every defence id now in the inbox, so the same
 * messages do not trigger the popup again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttackedNotificationPopup : SpecialPopupDialogBox
{
	/// <summary>
	/// The key includes the realm id, so each realm tracks its own shown messages.
	/// </summary>
	private static string INBOX_MEMORY_KEY
	{
		get
		{
			return "AttackedNotificationPopup.InboxMessageList." + Singleton<GameManager>.Instance.CurrentRealm.id;
		}
	}
	
	public static bool ShouldShow()
	{
		// The UI tweakable turns the popup off regardless of what the inbox holds.
		if (!Singleton<Tweakables>.Instance.UI.showAttackedDialogue)
		{
			return false;
		}
		IList<GameData.BattleInboxMessage> inboxBattleMessages = PlayerDataManager.Instance.GetInboxBattleMessages(Singleton<GameManager>.Instance.CurrentRealm.id);
		List<string> list = new List<string>();
		list = GameData.PlayerPrefsKeys.GetStringListWithDefault(AttackedNotificationPopup.INBOX_MEMORY_KEY, list);
		for (int i = 0; i < inboxBattleMessages.Count; i++)
		{
			GameData.BattleInboxMessage battleInboxMessage = inboxBattleMessages[i];
			if (battleInboxMessage.IsDefenceMsg() && !list.Contains(battleInboxMessage.id))
			{
				return true;
			}
		}
		return false;
	}

	public override void Show()
	{
		base.Show();
		this.ItemGrid.sorted = true;
		IList<GameData.BattleInboxMessage> inboxBattleMessages = PlayerDataManager.Instance.GetInboxBattleMessages(Singleton<GameManager>.Instance.CurrentRealm.id);
		List<string> list = new List<string>();
		list = GameData.PlayerPrefsKeys.GetStringListWithDefault(AttackedNotificationPopup.INBOX_MEMORY_KEY, list);
		int num = 0;
		int num2 = 0;
		int num3 = 0;
		int num4 = 0;
		List<string> list2 = new List<string>();
		for (int i = 0; i < inboxBattleMessages.Count; i++)
		{
			GameData.BattleInboxMessage battleInboxMessage = inboxBattleMessages[i];
			if (battleInboxMessage.IsDefenceMsg())
			{
				list2.Add(battleInboxMessage.id);
				if (!list.Contains(battleInboxMessage.id))
				{
					this.messages.Add(battleInboxMessage);
				}
			}
		}
		// Stores all current defence ids, not only the new ones; ids that have left the inbox drop
		// out of the stored list.
		GameData.PlayerPrefsKeys.StoreStringList(AttackedNotificationPopup.INBOX_MEMORY_KEY, list2);
		// Sorts newest first: if b is 300 seconds later than a, the result is 300 and a goes after
		// b.
		this.messages.Sort((GameData.BattleInboxMessage a, GameData.BattleInboxMessage b) => (int)(b.battleTime - a.battleTime).TotalSeconds);
		// The count, loot totals and trophy total cover every unseen message, but only the first
		// four after sorting get a row in the grid.
		for (int j = 0; j < this.messages.Count; j++)
		{
			GameData.BattleInboxMessage battleInboxMessage2 = this.messages[j];
			num++;
			if (battleInboxMessage2.loot.ContainsKey(GameData.ResourceCurrency.GOLD))
			{
				num2 += battleInboxMessage2.loot[GameData.ResourceCurrency.GOLD];
			}
			if (battleInboxMessage2.loot.ContainsKey(GameData.ResourceCurrency.IRONITE))
			{
				num3 += battleInboxMessage2.loot[GameData.ResourceCurrency.IRONITE];
			}
			num4 += battleInboxMessage2.trophyPointsWon;
			if (j < 4)
			{
				AttackedNotificationListItem attackedNotificationListItem = UnityEngine.Object.Instantiate(this.ListItem, this.ItemGrid.transform.position, Quaternion.identity) as AttackedNotificationListItem;
				attackedNotificationListItem.gameObject.SetActive(true);
				attackedNotificationListItem.transform.parent = this.ItemGrid.transform;
				attackedNotificationListItem.transform.LocalPRSReset();
				attackedNotificationListItem.SetInfo(battleInboxMessage2);
				// Names start with the index so the sorted grid keeps the newest-first order.
				attackedNotificationListItem.gameObject.name = j + " item";
				this.shownItems.Add(attackedNotificationListItem);
			}
		}
		this.ItemGrid.Reposition();
		this.MessageLabel.text = string.Format(Localization.Get("attackedDialog.msg"), num);
		string text = num4.ToString();
		// A positive total gets a plus sign and the positive colour; zero or a negative total uses
		// the negative colour.
		if (num4 > 0)
		{
			text = "+" + text;
		}
		this.TrophyLabel.text = text;
		this.TrophyLabel.color = ((num4 <= 0) ? this.NegativeTrophyColor : this.PositiveTrophyColor);
		// Each FactionSpecificChildren component shows the child that matches the current realm's
		// faction.
		FactionSpecificChildren[] componentsInChildren = base.GetComponentsInChildren<FactionSpecificChildren>();
		foreach (FactionSpecificChildren factionSpecificChildren in componentsInChildren)
		{
			factionSpecificChildren.ActivateChildForFaction(Singleton<GameManager>.Instance.CurrentRealm.faction);
		}
	}
	
	public UIGrid ItemGrid;
	public AttackedNotificationListItem ListItem;
	public ELNERO_UILabel MessageLabel;
	public ELNERO_UILabel TrophyLabel;
	public Color PositiveTrophyColor = Color.green;
	public Color NegativeTrophyColor = Color.red;
	private const int MAX_MESSAGE_COUNT = 4;
	private const float MESSAGE_UPDATE_DELAY = 2f;
	private const float TWEEN_TIME = 0.8f;
	private const string ATTACKED_COUNT_KEY = "attackedDialog.msg";
	private List<GameData.BattleInboxMessage> messages = new List<GameData.BattleInboxMessage>();
	private List<AttackedNotificationListItem> shownItems = new List<AttackedNotificationListItem>();
	private AttackedNotificationListItem swingItem;
}
