using System;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

/**
 * An instance of a battlegrounds tile (i.e. an individual hex)
 **/
namespace GameData
{
	/// <summary>
	/// One hex of the battlegrounds map. Terrain, owner and special round-trip through a
	/// 4-character code; position, region, zone and metadata are held only in memory.
	/// </summary>
	public class BattlegroundsTileInstance
	{
		/// <summary>
		/// One character for terrain, one for owner faction, two for the special tile.
		/// </summary>
		public const int ENCODED_LENGTH = 4;

		public enum TileColourSource
		{
			None = 0,
			Terrain,
			Owner,
			Special,
			Region,
			Zone
		}

		private Dictionary<string, object> mMetaData;
		private string mId;
		private AxialHexCoord mHexCoord;
		private DateTime mSpecialExpiryTime = DateTime.MinValue;
		private BattlegroundsTerrain mTerrain;
		private Faction mOwner;
		private BattlegroundsSpecialTile mSpecial;
		private WorldMapLocation mLocation = new WorldMapLocation();
		private HexSpriteBase mSprite;
		
		/// Returns an instance that's populated with empty data
		public BattlegroundsTileInstance(int tileQ, int tileR)
		{
			// The id is "q,r", for example "3,-2". Voting data keys its tile dictionaries by this
			// exact string.
			mId = tileQ.ToString() + "," + tileR.ToString();
			mHexCoord = new AxialHexCoord(tileQ, tileR);
			// Reset only leaves the tile empty. The location object it creates replaces the one
			// from the field initializer.
			Reset();
		}

		/// Returns an instance that is populated with existing data read from the "tileData"
		public BattlegroundsTileInstance(int tileQ, int tileR, string tileData) : this(tileQ, tileR)
		{			
			// A code of the wrong length is logged and ignored, so the tile stays in its reset,
			// empty state.
			if (tileData.Length != ENCODED_LENGTH)
			{
				Debug.LogError(string.Format("Data must be {0} characters long. Given: {1}", ENCODED_LENGTH, tileData));
			}
			else
			{
				char terrainChar = tileData[0];
				char factionChar = tileData[1];
				string specialString = tileData.Substring(2, 2);
				
				mTerrain = BattlegroundsHelper.TerrainFromChar(terrainChar);
		
				mOwner = BattlegroundsHelper.FactionFromChar(factionChar);

				mSpecial = BattlegroundsHelper.SpecialTileFromString(specialString);
		
				// PLAYABLE and UNPLAYABLE should not come out of decoding terrain. The decoded
				// value is still kept after the error is logged.
				if (mTerrain == BattlegroundsTerrain.UNPLAYABLE ||
                    mTerrain == BattlegroundsTerrain.PLAYABLE)
				{
					Debug.LogError("Terrain shouldn't be parsed as PLAYABLE or UNPLAYABLE");
				}
				// Undefined, impassable and water tiles can't be owned, so any owner that was
				// decoded for them is discarded.
				switch(mTerrain)
				{
					case BattlegroundsTerrain.UNDEFINED:
					case BattlegroundsTerrain.IMPASSABLE:
                    case BattlegroundsTerrain.WATER:
						mOwner = Faction.NONE;
						break;
				}
			}
		}
		
		public HexSpriteBase sprite {
			get { return mSprite; }
			// Each setter that changes something drawn also refreshes the attached sprite, if one
			// is set.
			set { mSprite = value; RefreshSprite(); }
		}
		
		public string id {
			get { return mId;}
		}
		public BattlegroundsTerrain terrain {
			get { return mTerrain;}
			set { mTerrain = value; RefreshSprite();}
		}
		public Faction owner {
			get { return mOwner;}
			set { mOwner = value; RefreshSprite();}
		}
		public BattlegroundsSpecialTile special {
			get { return mSpecial;}
			set { mSpecial = value; RefreshSprite();}
		}
		public DateTime specialExpiry {
			get { return mSpecialExpiryTime;}
			set { mSpecialExpiryTime = value;}
		}
		/// <summary>
		/// Whole seconds left until a loot special expires, rounded up, so 0.2s left reads as 1.
		/// Once the time has passed the value is 0 or negative. It is -1 when the tile has no loot
		/// special or no expiry is set.
		/// </summary>
		public int specialExpiryTimeInSeconds {
			get {
				if (IsSpecial(BattlegroundsSpecialTile.LOOT) &&
				    mSpecialExpiryTime != DateTime.MinValue) {
					int diffInSeconds = (int)Math.Ceiling((mSpecialExpiryTime - DateTime.UtcNow).TotalSeconds);
					return diffInSeconds;
				}
				return -1;
			}
		}
		public WorldMapLocation location {
			get { return mLocation;}
			set { mLocation = value; RefreshSprite();}
		}
		public WorldMapRegions region {
			get { return mLocation.region;}
			set { mLocation.region = value; RefreshSprite();}
		}
		public Dictionary<string, object> metadata {
			get { return mMetaData; }
			set { mMetaData = value; }
		}
		public WorldMapZones zone {
			get { return mLocation.zone;}
			set { mLocation.zone = value; RefreshSprite();}
		}
		public AxialHexCoord hexGridPos { get { return mHexCoord;} }

		public object GetMetaData(string key)
		{
			if(mMetaData == null || !mMetaData.ContainsKey(key))
			{
				return null;
			}
			return mMetaData[key];
		}

		public bool IsInvolvedInEvent(BattlegroundsEventType evnt)
		{
			return (CurrentEvent == evnt);
		}
		public bool IsInvolvedInEvent()
		{
			return (CurrentEvent != BattlegroundsEventType.NONE);
		}
		/// <summary>
		/// Read from the "event" metadata key. It is NONE when there is no metadata or no such key.
		/// </summary>
		public BattlegroundsEventType CurrentEvent
		{
			get
			{
				if(metadata == null)
				{
					return BattlegroundsEventType.NONE;
				}
				var hexEvent = DataAccessHelper.GetEnum<BattlegroundsEventType>("event", metadata, BattlegroundsEventType.NONE);
				return hexEvent;
			}
		}
		public float ConquerorBonus
		{
			get
			{
				if(metadata == null)
				{
					return 0;
				}
				float conqBonus = DataAccessHelper.GetFloat("conqBonus", metadata, 0f);
				return conqBonus;
			}
		}
		/// <summary>
		/// Time left on the conqueror bonus. It is negative once the bonus has expired, and Zero
		/// when there is no metadata.
		/// </summary>
		public TimeSpan ConquerorBonusExpiry
		{
			get
			{
				if(metadata == null)
				{
					return TimeSpan.Zero;
				}
				long conqBonusServerTS = DataAccessHelper.GetLong("conqBonusExpiry", metadata, 0L);
				var conqBonusExpiry = ServerTime.ParseServerTime(conqBonusServerTS);
				var timeLeft = conqBonusExpiry - ServerTime.ServerNow;

				return timeLeft;
			}
		}

		/// Checks if this tile is a valid entry in terms of logic. It doesn't guarantee that the tile will work
		/// in a game however, as it can't guarantee the configuration of neighbouring tiles (which is highly ambiguous)
		public bool isValid (out string reason)
		{
			reason = "Tile OK";

			bool hasOwner = BattlegroundsHelper.IsBattlegroundsFaction(owner);
			bool hasTerrain = BattlegroundsHelper.IsTerrainFightable(terrain);
			bool hasSpecial = (special != BattlegroundsSpecialTile.NONE);
			
			// A fightable terrain needs a battlegrounds owner, and an owner needs fightable
			// terrain. Empty tiles with neither one pass this check.
			if (hasTerrain && !hasOwner)
			{
				reason = id + " has terrain but no owner";
				return false;
			}
			
			if (!hasTerrain)
			{
				if (hasOwner)
				{
					reason = id + " has owner but no terrain";
					return false;
				}
			}
			
			if (hasSpecial && !hasTerrain)
			{
				reason = id + " has special but no terrain";
				return false;
			}
			
			// Zone and region are always required, even on empty tiles, because Encode does not
			// store them and they must be set separately.
			if (zone == WorldMapZones.UNDEFINED)
			{
				reason = id + " has no zone set";
				return false;
			}
			if (region == WorldMapRegions.UNDEFINED)
			{
				reason = id + " has no region set";
				return false;
			}
			return true;
		}

		/**
		 * Is the current tile special one? It may have any special but you have to be aware that BattlegroundsSpecial is a flag, therefore
		 * it caninclude multiple specials and this function will return true as long as there is at least one special you're passing it as an argument
		 **/
		public bool IsSpecial(BattlegroundsSpecialTile special)
		{
			// The special is a flag set, so passing several flags ORed together matches when any
			// one of them is present.
			return ((this.special & special) != 0);
		}
		/**
		 * This tile may be a multiple terrain type if multiple flags are specified
		 **/
		public bool IsTerrain(BattlegroundsTerrain terrain)
		{
			return ((this.terrain & terrain) != 0);
		}

		/**
		 * Converts the object into it's encoded string form. Doesn't store any information on hexGridPos, region or zone
		 **/
		public string Encode()
		{
			// The result is 4 characters only if the helper's special string is 2 characters,
			// which the decoding constructor requires.
			string encoded = string.Format("{0}{1}{2}",
				BattlegroundsHelper.CharFromTerrain(mTerrain),
				BattlegroundsHelper.CharFromFaction(mOwner),
				BattlegroundsHelper.StringFromSpecialTile(mSpecial));
			return encoded;
		}

		/**
		 * Reverts to empty state
		 **/
		public void Reset()
		{
			mTerrain = BattlegroundsTerrain.UNDEFINED;
			mOwner = Faction.NONE;
			mSpecial = BattlegroundsSpecialTile.NONE;
			mLocation = new WorldMapLocation();
		
			RefreshSprite();
		}

		private void RefreshSprite()
		{
			if (mSprite != null)
			{
				mSprite.Refresh();
			}
		}
		
		public override String ToString()
		{
			string info = string.Format("{0}: terrain={1}, owner={2}, special={3}\nregion={4}, zone={5}, conqBonus={6}, conqBonusExpiry={7}", 
				id, terrain, owner, special, region, zone, ConquerorBonus, ConquerorBonusExpiry.ToString());

			if (IsInvolvedInEvent())
			{
				info += string.Format("\nevent={0}", CurrentEvent);
			}

			return info;
		}
		
		public bool NeedsHexFillSprite
		{
			get
			{
				//don't override the hex sprite with a fill one in editor mode
				if (Application.isEditor && !Application.isPlaying)
				{
					return true;
				}


				// Summon gates, outposts and faction homes at every level are drawn with a fill
				// sprite.
				bool result = IsSpecial(BattlegroundsSpecialTile.SUMMON_GATE |
				                        BattlegroundsSpecialTile.GOLD_OUTPOST_1 | BattlegroundsSpecialTile.GOLD_OUTPOST_2 |
				                        BattlegroundsSpecialTile.GOLD_OUTPOST_3 |
				                        BattlegroundsSpecialTile.IRONITE_OUTPOST_1 | BattlegroundsSpecialTile.IRONITE_OUTPOST_2 |
				                        BattlegroundsSpecialTile.IRONITE_OUTPOST_3 |
				                        BattlegroundsSpecialTile.DWARF_HOME_1 | BattlegroundsSpecialTile.DWARF_HOME_2 |
				                        BattlegroundsSpecialTile.DWARF_HOME_3 |
				                        BattlegroundsSpecialTile.HUMAN_HOME_1 | BattlegroundsSpecialTile.HUMAN_HOME_2 |
				                        BattlegroundsSpecialTile.HUMAN_HOME_3 |
				                        BattlegroundsSpecialTile.TEGU_HOME_1 | BattlegroundsSpecialTile.TEGU_HOME_2 |
				                        BattlegroundsSpecialTile.TEGU_HOME_3);
				return result;
			}
		}
		
		public bool NeedsSimpleTerrainSprite
		{
			get
			{
				return BattlegroundsHelper.ShouldShowTerrainIcon(this);
			}
		}
	}
}
