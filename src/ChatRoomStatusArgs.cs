using System.Collections.Generic;
using GarleVel.Utils;

/// <summary>
/// The chat server's count of new messages per room since the time asked for.
/// </summary>
public class ChatRoomStatusArgs : ServerEventArgs
{
	public Dictionary<string, int> newMessages = new Dictionary<string, int>();

	public ChatRoomStatusArgs(int statusCode, Dictionary<string, object> jsonData) : base(statusCode, jsonData)
	{
		IDictionary<string, object> rooms;
		if (jsonData != null && DataAccessHelper.TryGetObject("rooms", jsonData, out rooms)) {
			foreach (string room in rooms.Keys) {
				newMessages[room] = DataAccessHelper.GetInt(room, rooms, 0);
			}
		}
	}

	public bool HasNewMessages()
	{
		foreach (int count in newMessages.Values) {
			if (count > 0) {
				return true;
			}
		}
		return false;
	}
}
