/*
 * Holds a realm's identity (id, owning player, faction, name, slot and score) and converts it to
 * and from a string-keyed dictionary. Clone and CreateFromArray both build their results through
 * the dictionary constructor.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using MiniJSON;
using GarleVel.Utils;

namespace GameData {
    public class RealmIdentifier : DictionaryEncodable {
        public string id;

        public string playerId;

        public Faction faction;

        public string name;

        public int slot;

        /// <summary>
        /// Uses the anti-cheat library's obscured int, which accepts plain int values through
        /// implicit conversion.
        /// </summary>
        public ObscuredInt score;

        public RealmIdentifier() {
        }

        /// <summary>
        /// Missing keys fall back to an empty name, Faction.NONE, slot 1 and score 0; id and
        /// playerId take the helper's default.
        /// </summary>
        public RealmIdentifier(IDictionary<string, object> data) {
            id = DataAccessHelper.GetString("id", data);
            playerId = DataAccessHelper.GetString("playerId", data);
            name = DataAccessHelper.GetString("name", data, string.Empty);
            faction = DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
            slot = DataAccessHelper.GetInt("slot", data, 1);
            score = DataAccessHelper.GetInt("score", data, 0);
        }

        public IDictionary<string, object> Encode() {
            IDictionary<string, object> data = new Dictionary<string, object>();
            data["id"] = id;
            data["playerId"] = playerId;
            // Faction is written by its enum name, which the constructor reads back through
            // GetEnum.
            data["faction"] = faction.ToString();
            data["name"] = name;
            data["slot"] = slot;
            data["score"] = score;
            return data;
        }

        /// <summary>
        /// Makes a deep copy through a JSON round trip of Encode and the dictionary constructor.
        /// </summary>
        public RealmIdentifier Clone() {
            string val = Json.Serialize(Encode());
            IDictionary<string, object> dataJ = Json.Deserialize(val) as Dictionary<string, object>;
            return new RealmIdentifier(dataJ);
        }

        /// <summary>
        /// Every element must be a string-keyed dictionary, because the foreach cast throws
        /// InvalidCastException on any other element. The output keeps the input order.
        /// </summary>
        public static List<RealmIdentifier> CreateFromArray(List<object> data) {
            var realms = new List<RealmIdentifier>();
            foreach (IDictionary<string, object> realmDict  in data) {
                realms.Add(new RealmIdentifier(realmDict));
            }
            return realms;
        }
    }
}
