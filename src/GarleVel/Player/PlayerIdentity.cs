/*
 * Represents a player's account on one game platform as an id, a platform value and an attribute
 * map. It converts to and from string-keyed dictionaries using the keys "id", "platform" and
 * "attrs".
 */
using System.Collections.Generic;
using System.Text;
using GarleVel.Utils;

namespace GarleVel.Player {
	/// <summary>
	/// Compares platforms by enum value and hashes by the underlying int, so dictionaries keyed by
	/// GamePlatform can share the static instance.
	/// </summary>
	internal class GamePlatformComparer : IEqualityComparer<GamePlatform> {
		public static readonly GamePlatformComparer Comparer = new GamePlatformComparer();
		public bool Equals(GamePlatform t1, GamePlatform t2) {
			return t1 == t2;
		}
		public int GetHashCode(GamePlatform t) {
			return (int)t;
		}
	}
	public class PlayerIdentity : DictionaryEncodable {
		public string id;
		public GamePlatform platform;
		public AttributeMap attributes = new AttributeMap();
		
		public PlayerIdentity() {
		}
		
		public PlayerIdentity(GamePlatform platform, string id) {
			this.id = id;
			this.platform = platform;
		}
		
		/// <summary>
		/// "platform" is read back from the name string that Encode writes and falls back to None.
		/// The "attrs" key is optional.
		/// </summary>
		public PlayerIdentity(IDictionary<string, object> data) {
			id = DataAccessHelper.GetString("id", data);
			platform = DataAccessHelper.GetEnum<GamePlatform>("platform", data, GamePlatform.None);
			if (data.ContainsKey("attrs")) {
				attributes = new AttributeMap(data["attrs"] as IDictionary<string, object>);
			}
		}
		
		public IDictionary<string,object> Encode() {
			IDictionary<string, object> data = new Dictionary<string, object>();
			data.Add("id", id);
			data.Add("platform", platform.ToString());
			data.Add("attrs", attributes.Encode());
			
			return data;
		}
		
		/// <summary>
		/// Each element must be a string-keyed dictionary, because the loop casts it.
		/// </summary>
		public static List<PlayerIdentity> CreateFromArray(List<object> data) {
			List<PlayerIdentity> identity = new List<PlayerIdentity>();
			foreach (IDictionary<string,object> e in data) {
				identity.Add(new PlayerIdentity(e));
			}
			return identity;
		}
		
		public override string ToString ()
		{
			return this.platform.ToString()+":"+this.id;
		}
	}
}
