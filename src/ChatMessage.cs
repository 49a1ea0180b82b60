using System;
using System.Collections.Generic;
using GarleVel.Utils;

/// <summary>
/// One chat line of a room. Messages from the server carry their sender and a server timestamp;
/// an outgoing message carries only its text and the notification attributes.
/// </summary>
public class ChatMessage
{
	public enum NotificationType
	{
		REQUEST_UNITS,
		GUILD_JOIN,
		GUILD_LEAVE,
		GUILD_KICK
	}

	/// <summary>
	/// Oldest first; messages with equal times keep no particular order.
	/// </summary>
	public static readonly IComparer<ChatMessage> TimeComparer = new ChatMessageTimeComparer();

	public string id;
	public string senderId;
	public string senderName;
	public string realmId;
	public int realmLevel;
	public int score;
	public string guildName;
	public string text;
	public DateTime timestamp;
	public AttributeMap attrs;

	public ChatMessage(string id, string senderId, string senderName, string realmId, int realmLevel, int score, string text, long timestamp)
	{
		this.id = id;
		this.senderId = senderId;
		this.senderName = senderName;
		this.realmId = realmId;
		this.realmLevel = realmLevel;
		this.score = score;
		this.text = text;
		this.guildName = string.Empty;
		this.attrs = new AttributeMap();
		// Server times at or past the largest server time stand for "no time" and are ignored when
		// the newest message of a room is looked up.
		if (timestamp >= ServerTime.MaxServerMs) {
			this.timestamp = DateTime.MaxValue;
		}
		else {
			this.timestamp = ServerTime.ServerTimeToLocalTime(timestamp);
		}
	}

	/// <summary>
	/// An outgoing message. A null or empty text only asks for the room's new messages.
	/// </summary>
	public ChatMessage(string text, AttributeMap attrs)
	{
		this.text = text;
		this.attrs = attrs != null ? attrs : new AttributeMap();
		this.guildName = string.Empty;
		this.timestamp = DateTime.MaxValue;
	}

	private class ChatMessageTimeComparer : IComparer<ChatMessage>
	{
		public int Compare(ChatMessage a, ChatMessage b)
		{
			return a.timestamp.CompareTo(b.timestamp);
		}
	}
}
