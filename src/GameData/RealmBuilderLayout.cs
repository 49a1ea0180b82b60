/*
 * Converts realm layouts between live building instances and a compact string form stored under
 * JSON keys. RealmBuilderBuilding holds one building's ID, tile location and level, and encodes
 * itself as "id,x,y,level". RealmBuilderLayout keys these buildings by ID and joins them with '|'
 * into the "b" value, next to "id" and "name". Encode and the string and dictionary constructors
 * are inverses, and Clone relies on that round trip.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using GarleVel.Utils;
using UnityEngine;

namespace GameData 
{
	public class RealmBuilderBuilding
	{
		/// <summary>
		/// Dictionary key in the layout; for walls it is rebuilt from the tile position, so each
		/// wall position gets its own ID.
		/// </summary>
		public string mId;
		public UnityEngine.Vector2 loc;
		/// <summary>
		/// Stays -1 when the entry is parsed from only three fields and has no level.
		/// </summary>
		public int level = -1;
		private static string WALL_PREFIX = "wall";

		// Need to store off so we don't recreate the same string all the time.
		public static string BROKEN_WALL_ID = "wall-500-500";
		public static string BROKEN_WALL_ID2 = "wall-500+-500";

		public RealmBuilderBuilding()
		{
		
		}
		
		/// <summary>
		/// Parses one "id,x,y[,level]" entry; for example "hut,4,-2,3" gives ID hut at (4,-2) with
		/// level 3. Fewer than three fields or non-integer coordinates throw.
		/// </summary>
		public RealmBuilderBuilding(string data)
		{
			string[] vals = data.Split(',');
			this.mId = vals [0];
			this.loc = new Vector2 (int.Parse (vals [1]), int.Parse (vals [2]));
			if (vals.Length > 3)
				this.level = int.Parse (vals [3]);
		}
		
		public RealmBuilderBuilding(BuildingInstance b)
		{
			//Make sure the ID on the building instance is current;
			this.mId = GetBuildingID(b);
			// Uses the placed tile's base location when a tile is attached, and otherwise falls
			// back to the stored map coordinates.
			if (b.buildingTile != null) {
				this.loc = b.buildingTile.GetTileMapBaseLoc ();
			} else {
				this.loc = new Vector2 (b.mapTilePosX, b.mapTilePosY);
			}
			this.level = b.level;
		}
		
		/// <summary>
		/// For walls this also overwrites b.id with the position-derived ID, so the caller's
		/// instance carries the new ID afterwards.
		/// </summary>
		public static string GetBuildingID(BuildingInstance b)
		{
			if (b.IsWall ())
			{
				Vector2 tilePos = new Vector2 ((float)b.mapTilePosX, (float)b.mapTilePosY);
				b.id = GetBuildingWallID (tilePos);
				return b.id;
			}
			
			return b.id;
		}
		
		/// <summary>
		/// x and y are printed as floats, and whole numbers print without decimals, so (3,-5) gives
		/// "wall3+-5".
		/// </summary>
		public static string GetBuildingWallID(Vector2 locID)
		{
			return string.Format("{0}{1}+{2}", WALL_PREFIX, locID.x, locID.y);
		}
		
		public bool IsWall()
		{
			// Matches "wall" anywhere in the ID, not only as a prefix.
			return mId.Contains(WALL_PREFIX);
		}
		
		public string CreateEncodedRealmBuilderBuilding()
		{
			// Writes the same comma order that the string constructor parses.
			return string.Format ("{0},{1},{2},{3}", mId, loc.x, loc.y, level);
		}
	}

    [Serializable]
	public class RealmBuilderLayout : DictionaryEncodable 
	{
		public int id;
		public string name;
		public Dictionary<string, RealmBuilderBuilding> realmBuildings = new Dictionary<string, RealmBuilderBuilding>();
		public RealmBuilderLayout ()
		{
		}
		
		public RealmBuilderLayout(IDictionary<string, object> data)
		{
			LoadFromData (data);
		}
		
		public RealmBuilderLayout(string data)
		{
			LoadFromData (Json.Deserialize (data) as Dictionary<string, object>);
		}
		
		/// <summary>
		/// Skips any instance whose template carries one of ignoreTags, and a null ignoreTags skips
		/// nothing. When two instances produce the same ID, only the first one is kept.
		/// </summary>
		public RealmBuilderLayout(int layoutID, string layoutname, IList<BuildingInstance> buildingInstances, string[] ignoreTags)
		{
			this.id = layoutID;
			this.name = layoutname;
			for (int buildingNum = 0; buildingNum < buildingInstances.Count; buildingNum++) {
				if (ignoreTags != null && buildingInstances [buildingNum].template.HasAnyTag (ignoreTags))
				{
					continue;
				}
				RealmBuilderBuilding rBuilding = new RealmBuilderBuilding (buildingInstances [buildingNum]);
				if (!realmBuildings.ContainsKey (rBuilding.mId)) 
				{
					realmBuildings.Add (rBuilding.mId, rBuilding);
				}
			}
		}
		
		public static string KEY_ID = "id";
		public static string KEY_NAME = "name";
		public static string KEY_BUILDINGS = "b";
		/// <summary>
		/// Unrecognised keys are ignored and missing keys leave their defaults. Decoded buildings
		/// are added to realmBuildings rather than replacing it.
		/// </summary>
		void LoadFromData(IDictionary<string, object> data)
		{
			foreach (string key in data.Keys) 
			{
				if (key.Equals (KEY_ID))
				{
					id = int.Parse(DataAccessHelper.GetString(key, data));
				} 
				else if (key.Equals (KEY_NAME)) 
				{
                    name = DataAccessHelper.GetString(key, data);
				} 
				else if (key.Equals (KEY_BUILDINGS))
				{
                    DecodeRealmBuilderBuildings(DataAccessHelper.GetString(key, data));
				}
			}
		}
		
		/// <summary>
		/// Makes a deep copy by serializing to JSON and parsing it back, so the copy shares no
		/// building objects with this layout.
		/// </summary>
		public RealmBuilderLayout Clone()
		{
			string data = Json.Serialize (Encode ());
			IDictionary<string, object> dataJ = Json.Deserialize(data) as Dictionary<string, object>;
			return new RealmBuilderLayout(dataJ);
		}
		
		/// <summary>
		/// Empty segments are skipped, so an empty buildings string yields no buildings. A repeated
		/// ID makes Dictionary.Add throw.
		/// </summary>
		void DecodeRealmBuilderBuildings(string data)
		{
			string[] vals = data.Split ('|');
			for (int i = 0; i < vals.Length; i++) {
				if (string.IsNullOrEmpty (vals [i])) {
					continue;
				}
				var b = new RealmBuilderBuilding (vals [i]);
				realmBuildings.Add (b.mId, b);
			}
		}
		
		string CreateEncodedRealmBuilderBuildingString()
		{
			// Puts '|' before every entry except the first, in dictionary enumeration order,
			// giving for example "hut,4,-2,3|wall1+2,1,2,1".
			string data = string.Empty;
            int add = 0;
			foreach (string bId in realmBuildings.Keys) {
				var bLoc = realmBuildings[bId];
                if (add > 0)
                {
                    data = string.Format("{0}|", data);
                }
                add++;

				data = string.Format("{0}{1}",data, bLoc.CreateEncodedRealmBuilderBuilding());
			}
			return data;
		}
		
		public IDictionary<string, object> Encode ()
		{
			IDictionary<string, object> data = new Dictionary<string, object>();
			data[KEY_ID] = id;
			data[KEY_NAME] = name;
			data[KEY_BUILDINGS] = CreateEncodedRealmBuilderBuildingString();
			return data;
		}
		
		public string EncodeToString()
		{
			return Json.Serialize (Encode ());
		}
		
		/// <summary>
		/// Clears only the buildings; id and name keep their values.
		/// </summary>
		public void Clear()
		{
			realmBuildings.Clear ();
		}

	}
}
