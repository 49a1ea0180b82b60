/*
 * Represents one realm inventory entry stored with short keys: "t" for type, "q" for quantity and
 * "a" for attributes. The template id and level come from the attribute map. Encode writes the
 * same keys back.
 */
namespace GameData {
	using System.Collections.Generic;

	using MiniJSON;

	using GarleVel.Utils;
	using GarleVel.Battle;

	public class RealmInventoryItem : DictionaryEncodable {
		const string TYPE = "t";
		const string QTY = "q";
		const string ATTRS = "a";

		public InventoryItemType type;
		public int quantity;
		public AttributeMap attrs = new AttributeMap();

		public string TemplateID {
			get {
				return attrs.GetString("tid", string.Empty);
			}
		}

		public int Level {
			get {
				return attrs.GetInt("lvl", 0);
			}
		}

		public RealmInventoryItem() {}

		public RealmInventoryItem(IDictionary<string, object> data) {
		    type = DataAccessHelper.GetEnum<InventoryItemType>(TYPE, data, InventoryItemType.UNDEFINED);
			// -1 marks a missing quantity, so it can be told apart from a real 0.
			quantity = DataAccessHelper.GetInt(QTY, data, -1);

			if (data.ContainsKey(ATTRS)) {
				attrs = new AttributeMap(data[ATTRS] as IDictionary<string, object>);
			}
		}

		public IDictionary<string, object> Encode() {
			var data = new Dictionary<string, object>();
			data.Add(TYPE, type.ToString());
			data.Add(QTY, quantity);

			// Encoding changes the item itself: a building with level 0, or no "lvl" attribute,
			// gets level 1 written into attrs, so Level reads 1 afterwards.
			if (type == InventoryItemType.BUILDING && this.Level == 0) {
				attrs["lvl"] = 1;
			}

			data.Add(ATTRS, attrs.Encode());
			return data;
		}
	}
}
