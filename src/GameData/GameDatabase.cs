/*
 * Holds lookup helpers for game data: equality comparers for several enum-like key types, an
 * in-memory store of realm data that hands out realms marked as fake, and a singleton that finds
 * the building and unit factories among its own components. The realm store is filled through
 * AddRealmData and read through LookupRealm. GameDataLoader finds its factories once in Start, and
 * its properties let other code read or replace them afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;
using GarleVel.Realm;

namespace GameData
{
	/// <summary>
	/// Compares values with == and hashes them by their integer value; the static Comparer instance
	/// can be passed to any dictionary or set keyed by this type, and the four classes below follow
	/// the same pattern.
	/// </summary>
	internal class TeamComparer : IEqualityComparer<Team>
	{
		public static readonly TeamComparer Comparer = new TeamComparer();
		public bool Equals(Team t1, Team t2) { return t1 == t2; }
		public int GetHashCode(Team t) { return (int)t; }
	}

	internal class ResourceCurrencyComparer : IEqualityComparer<ResourceCurrency>
	{
		public static readonly ResourceCurrencyComparer Comparer = new ResourceCurrencyComparer();
		public bool Equals(ResourceCurrency t1, ResourceCurrency t2) { return t1 == t2; }
		public int GetHashCode(ResourceCurrency t) { return (int)t; }
	}

	internal class ShopComparer : IEqualityComparer<Shop>
	{
		public static readonly ShopComparer Comparer = new ShopComparer();
		public bool Equals(Shop t1, Shop t2) { return t1 == t2; }
		public int GetHashCode(Shop t) { return (int)t; }
	}

	internal class FactionComparer : IEqualityComparer<Faction>
	{
		public static readonly FactionComparer Comparer = new FactionComparer();
		public bool Equals(Faction t1, Faction t2) { return t1 == t2; }
		public int GetHashCode(Faction t) { return (int)t; }
	}

	internal class StatTypeComparer : IEqualityComparer<StatType>
	{
		public static readonly StatTypeComparer Comparer = new StatTypeComparer();
		public bool Equals(StatType t1, StatType t2) { return t1 == t2; }
		public int GetHashCode(StatType t) { return (int)t; }
	}

	/// <summary>
	/// This database holds realm data and returns realms flagged as fake realms
	/// </summary>
	public class FUXRealmDatabase
	{
		/// <summary>
		/// Keyed by RealmInstance.id, and AddRealmData keeps those ids unique.
		/// </summary>
		private IDictionary<string, RealmInstance> realms = new Dictionary<string, RealmInstance>();

		public FUXRealmDatabase()
		{			
		}

		/// <summary>
		/// Throws ArgumentException for a null or empty id and returns null for an unknown id;
		/// otherwise each call initializes a new Realm from the stored instance and sets
		/// IsFUXFakeRealm, so two lookups of the same id give two separate objects.
		/// </summary>
		public GarleVel.Realm.Realm LookupRealm(string realmId)
		{
			if (string.IsNullOrEmpty(realmId))
			{
				throw new ArgumentException("Realm ID provided is null or empty", "realmId");
			}
			if (!realms.ContainsKey(realmId))
			{
				return null;
			}
			RealmInstance realmInstance = realms[realmId];
			GarleVel.Realm.Realm realm = new GarleVel.Realm.Realm();
			realm.initialize(realmInstance);
			realm.IsFUXFakeRealm = true;
			return realm;
		}

		/// <summary>
		/// Any failure, including the duplicate-id check below, is rethrown as an ArgumentException
		/// with the original exception as its inner exception, and in that case nothing is stored.
		/// </summary>
		public void AddRealmData(IDictionary<string, object> data)
		{
			try
			{
				RealmInstance realmInstance = new RealmInstance(data, true);
				if (realms.ContainsKey(realmInstance.id))
				{
					throw new ArgumentException("Duplicate Realm Id detected: " + realmInstance.id);
				}
				realms[realmInstance.id] = realmInstance;
			}
			catch (Exception e)
			{
				throw new ArgumentException("Failed to create realm from data", e);
			}
		}

		public void Clear()
		{
			if (realms != null)
			{
				realms.Clear();
			}
			// After Clear, realms is empty, so the database can be reused.
			realms = new Dictionary<string, RealmInstance>();
		}

	}
}

public class GameDataLoader : Singleton<GameDataLoader>
{
    public bool resetSocialRealmsOnStateChange = false;
    private IDictionary<string, tk2dSpriteCollectionData> basemapSpriteCollectionDataMap;

    //Add you Factories here and override their prime methods
    private GameData.BuildingFactory myBuildingFactory;
    private GameData.UnitFactory myUnitFactory;

    /// <summary>
    /// Holds no shop data of its own and reads through to ResourceManager.Instance on every access.
    /// </summary>
    public GameData.ShopDatabase ShopDatabase
    {
        get { return ResourceManager.Instance.ShopDatabase; }
    }

    #region Database Attribute Get Methods

    public GameData.BuildingFactory MyBuildingFactory
    {
        get { return myBuildingFactory; }
        set { myBuildingFactory = value; }
    }

    public GameData.UnitFactory MyUnitFactory
    {
        get { return myUnitFactory; }
        set { myUnitFactory = value; }
    }

    #endregion

    // Use this for initialization
    public void Start()
    {
        FindGameFactories();
    }

    /// <summary>
    /// Scans this object and its children; if several factories of one kind are found, the last one
    /// in the array wins, and a factory of neither kind is ignored.
    /// </summary>
    private void FindGameFactories()
    {
        GameData.GameItemFactory[] gameItemFactoryArray = gameObject.GetComponentsInChildren<GameData.GameItemFactory>();
        for (int i = 0; i < gameItemFactoryArray.Length; i++)
        {
            if (gameItemFactoryArray[i] != null)
            {
                if (gameItemFactoryArray[i] is GameData.BuildingFactory)
                {
                    myBuildingFactory = (GameData.BuildingFactory)gameItemFactoryArray[i];
                }
                else if (gameItemFactoryArray[i] is GameData.UnitFactory)
                {
                    myUnitFactory = (GameData.UnitFactory)gameItemFactoryArray[i];
                }
            }
        }
    }
}
