/*
 * Turns the JSON reply into ChatMessage objects in the order of the server's list. A null reply
 * leaves room null and messages empty, a missing list leaves messages empty, and entries that are
 * not objects are skipped.
 */
using System.Collections.Generic;
using GarleVel.Utils;

/// <summary>
/// The chat server's answer to a ChatRequest: the room the messages belong to and the messages
/// newer than the time asked for.
/// </summary>
public class ChatRequestArgs : ServerEventArgs
{
	public string room;
	public List<ChatMessage> messages = new List<ChatMessage>();

	public ChatRequestArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData)
	{
		if (jsonData == null) {
			return;
		}

		room = DataAccessHelper.GetString("room", jsonData, string.Empty);

		IList<object> messageList = DataAccessHelper.GetList("messages", jsonData);
		if (messageList == null) {
			return;
		}

		for (int i = 0; i < messageList.Count; i++) {
			IDictionary<string, object> data = messageList[i] as IDictionary<string, object>;
			if (data == null) {
				continue;
			}

			// A missing ts falls back to MaxServerMs, which the ChatMessage constructor turns into
			// DateTime.MaxValue, meaning no time. A missing level gives 0, which ChatMessageUI
			// hides.
			ChatMessage message = new ChatMessage(
				DataAccessHelper.GetString("id", data),
				DataAccessHelper.GetString("senderId", data, string.Empty),
				DataAccessHelper.GetString("senderName", data, string.Empty),
				DataAccessHelper.GetString("realmId", data, string.Empty),
				DataAccessHelper.GetInt("level", data, 0),
				DataAccessHelper.GetInt("score", data, 0),
				DataAccessHelper.GetString("text", data, string.Empty),
				DataAccessHelper.GetLong("ts", data, ServerTime.MaxServerMs));
			message.guildName = DataAccessHelper.GetString("guild", data, string.Empty);

			IDictionary<string, object> attrs;
			// Without an attrs object, the empty AttributeMap set by the ChatMessage constructor
			// stays in place.
			if (DataAccessHelper.TryGetObject("attrs", data, out attrs)) {
				message.attrs = new AttributeMap(attrs);
			}

			messages.Add(message);
		}
	}
}
