using System;
using UnityEngine;
using GarleVel.Utils;

/// <summary>
/// One row of the chat list, cloned from ChatUIController.messagePrototype. Shows the sender, the
/// text and how long ago it was said; tapping the row opens the chat context menu for the sender.
/// </summary>
public class ChatMessageUI : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel nameLabel;
	public ELNERO_UILabel levelLabel;
	public ELNERO_UILabel guildLabel;
	public ELNERO_UILabel messageLabel;
	public ELNERO_UILabel timeLabel;

	[HideInInspector]
	public string id;

	private ChatMessage message;

	public void SetMessage(ChatMessage message)
	{
		this.message = message;
		this.id = message.id;

		if (nameLabel != null) {
			nameLabel.text = message.senderName;
		}

		if (levelLabel != null) {
			// Notices from the client itself have no realm, so no level is shown for them.
			levelLabel.gameObject.SetActive(message.realmLevel > 0);
			levelLabel.text = string.Format(Localization.Get("common.level"), message.realmLevel);
		}

		bool hideGuild = message.attrs.GetBool("hideGuild", false);
		if (guildLabel != null) {
			guildLabel.gameObject.SetActive(!hideGuild && !string.IsNullOrEmpty(message.guildName));
			guildLabel.text = message.guildName;
		}

		if (messageLabel != null) {
			// A guild notification is sent with its type as the text; it is shown as the localized
			// notice about the player it names instead.
			if (message.attrs.ContainsKey("note")) {
				string note = message.attrs.GetString("note", string.Empty);
				messageLabel.text = string.Format(Localization.Get("chat.notification." + note), message.attrs.GetString("noteText", string.Empty));
			}
			else {
				messageLabel.text = message.text;
			}
		}

		UpdateTime();
	}

	public void UpdateTime()
	{
		if (timeLabel == null || message == null) {
			return;
		}

		if (message.timestamp == DateTime.MaxValue) {
			timeLabel.text = string.Empty;
			return;
		}

		int elapsed = Mathf.Max(0, (int)(DateTime.UtcNow - message.timestamp).TotalSeconds);
		timeLabel.text = string.Format(Localization.Get("time.when"), TimeUtils.TimeDurationToString(elapsed, " "));
	}

	void OnClick()
	{
		// Only messages from another player have someone to view, invite or report.
		if (message != null && !string.IsNullOrEmpty(message.senderId) && Singleton<ContextMenuDisplay>.Exists()) {
			Singleton<ContextMenuDisplay>.Instance.ShowOnChatMessage(gameObject, message);
		}
	}
}
