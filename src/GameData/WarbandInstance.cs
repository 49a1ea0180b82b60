/*
 * Models a warband as realm item data plus a set of unit ids, per-template unit counts, a
 * free-form stats dictionary, a name and an icon. The data constructor decodes these from a server
 * dictionary on top of the base fields. Encode writes the base fields back out, followed by
 * templates as {"tId","n"} entries, stats, name and icon. Unit ids are not written by Encode.
 * toJSONString serializes the result of Encode with MiniJSON.
 */
using System;
using System.Text;
using System.Collections.Generic;

using GarleVel.Realm;


using MiniJSON;
using GarleVel.Utils;

namespace GameData
{
	[Serializable]
	public class WarbandInstance : RealmItemInstance
	{
		/// <summary>
		/// These are key names for entries in the stats dictionary, which are read and written
		/// through GetStatistic and SetStatistic.
		/// </summary>
		public const string ATTACKER_VICTORIES = "victories";
		
		public const string BATTLES 		= "battles";

		public const string KILLS 			= "kills";
		public const string DEATHS 			= "deaths";

		public const string BUILDINGS_DESTROYED = "bk";
		public const string BUILDING_DAMAGE_DONE = "bd";
		public const string UNIT_DAMAGE_DONE 	= "ud";

		public const string DAMAGE_FROM_BUILDINGS = "db";
		public const string DAMAGE_FROM_UNITS 	= "du";

		/// <summary>
		/// Because this is a set, adding the same unit id twice keeps a single entry.
		/// </summary>
		private HashSet<string> mUnitIds = new HashSet<string>();
		/// <summary>
		/// Maps a template id to a unit count. The add and remove methods keep every count at 1 or
		/// more, removing an entry when it would drop to zero.
		/// </summary>
		private IDictionary<string, int> mUnitTemplates = new Dictionary<string, int>();
		/// <summary>
		/// Null until decoding or the first SetStatistic. After decoding it may be the input's own
		/// dictionary.
		/// </summary>
		private IDictionary<string, System.Object> mStats;

		private string mName = String.Empty;
		private string mIcon = String.Empty;

		private Team mTeam;
		private bool mGeneratedWarband;
		private bool mBastionWarband;
		private bool mBarracksWarband;

		/// <summary>
		/// Returns the live set, so changes made by callers change this warband.
		/// </summary>
		public HashSet<string> unitIds {
			get {
				return this.mUnitIds;
			}
		}

		public IDictionary<string, int> unitTemplates {
			get {
				return this.mUnitTemplates;
			}
		}

		public Team Team {
			get {
				return mTeam;
			}
			set {
				mTeam = value;
			}
		}
		
		public bool generatedWarband {
			get {
				return mGeneratedWarband;
			}
			set {
				mGeneratedWarband = value;
			}
		}

		public bool bastionWarband {
			get {
				return mBastionWarband;
			}
			set {
				mBastionWarband = value;
			}
		}

		public bool barracksWarband {
			get {
				return mBarracksWarband;
			}
			set {
				mBarracksWarband = value;
			}
		}
		public string name {
			get{return mName;}
			set{mName = value;}
		}

		public string icon {
			get{return mIcon;}
			set{mIcon = value;}
		}

		/// <summary>
		/// Looks up each stored unit id in the active realm's UnitManager. Ids it cannot find are
		/// skipped, and the rest are counted when their template id matches. The count comes from
		/// the id set, not from unitTemplates.
		/// </summary>
		public int GetUnitCount(UnitTemplate template)
		{
			Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			int count = 0;

			foreach(string id in this.mUnitIds)
			{
				Unit unit = null;
				if (unit == null) {
					UnitInstance inst = realm.UnitManager.LookupUnit (id);
					if (inst == null) {
						continue;
					}

					if(inst.template.id == template.id)
					{	
						count++;
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Produces a comma-joined list of ids in the set's enumeration order; ToString uses it.
		/// </summary>
		private string UnitsAsString()
		{
			string[] arrayFromList = new string[unitIds.Count];
			unitIds.CopyTo(arrayFromList);
			string joinedString = String.Join(",", arrayFromList);
			return joinedString;
		}

		/// <summary>
		/// Builds one fragment per entry, so two entries give {"a": 1},{"b": 2}.
		/// </summary>
		private string UnitTemplatesAsString()
		{
			string[] arrayFromList = new string[this.unitTemplates.Count];
			int count = 0;

			foreach (var kvp in this.unitTemplates)
			{
				arrayFromList[count++] = String.Format("{{\"{0}\": {1}}}", kvp.Key, kvp.Value);
			}

			string joinedString = String.Join(",", arrayFromList);
			return joinedString;
		}
		
		public void AddUnit(string unit)
		{
			this.mUnitIds.Add (unit);
		}
		
		public void RemoveUnit(string unit)
		{
			this.mUnitIds.Remove (unit);
		}

		/// <summary>
		/// A new template is inserted at 0 and then incremented, so the first call leaves it at 1.
		/// </summary>
		public void AddUnitTemplate(string unit)
		{
			if(!mUnitTemplates.ContainsKey(unit))
			{
				mUnitTemplates.Add (unit, 0);
			}

			mUnitTemplates[unit] += 1;
		}

		/// <summary>
		/// Decrements the count, and a count of 1 removes the entry entirely. An unknown template
		/// is a no-op.
		/// </summary>
		public void RemoveUnitTemplate(string unit)
		{
			if (mUnitTemplates.ContainsKey (unit)) 
			{
				int count = mUnitTemplates[unit] - 1;

				if(count < 1)
				{
					mUnitTemplates.Remove (unit);
				}
				else
				{
					mUnitTemplates[unit] = count;
				}
			}
		}

		/// <summary>
		/// Returns null both when no stats exist and when the name is absent.
		/// </summary>
		public System.Object GetStatistic(string name)
		{
			if (mStats != null && mStats.ContainsKey (name)) 
			{
				return mStats[name];
			}
			return null;
		}
		
		/// <summary>
		/// Returns default(T) when the stat is missing. Otherwise Convert.ChangeType converts the
		/// stored value, so a stored long 5 read as int gives 5. Values that cannot be converted
		/// make it throw.
		/// </summary>
		public T GetStatistic<T>(string name)
		{
			T ret = default(T);
			if (mStats != null && mStats.ContainsKey (name)) 
			{
				ret = (T)Convert.ChangeType(mStats[name], typeof(T));
			}
			return ret;
		}
		
		/// <summary>
		/// The dictionary is created on first use. If the current one is read-only, it is first
		/// replaced by a writable copy, and the value is then added or overwritten.
		/// </summary>
		public void SetStatistic(string name, System.Object val)
		{
			if (mStats == null)	mStats = new Dictionary<string, object>();
			else if (mStats.IsReadOnly) mStats = new Dictionary<string, object>(mStats);
			
			if (!mStats.ContainsKey (name)) 
				mStats.Add (name, val);
			else
				mStats[name] = val;
		}
		
		/// <summary>
		/// Same as the non-generic overload; val is boxed into the object dictionary.
		/// </summary>
		public void SetStatistic<T>(string name, T val)
		{
			if (mStats == null)	mStats = new Dictionary<string, object>();
			else if (mStats.IsReadOnly) mStats = new Dictionary<string, object>(mStats);
			
			if (!mStats.ContainsKey (name)) 
				mStats.Add (name, val);
			else
				mStats[name] = val;
		}

		/// <summary>
		/// Leaves the field initializers in place: an empty set and template map, null stats, and
		/// an empty name and icon.
		/// </summary>
		public WarbandInstance(){}
		
		public WarbandInstance(IDictionary<string, System.Object> data)
			:base(data)
		{
			// Makes sure both collections exist and are empty before decoding fills them.
			if(this.mUnitIds == null)
				this.mUnitIds = new HashSet<string>();
			else
				this.mUnitIds.Clear();

			if(this.mUnitTemplates == null)
				this.mUnitTemplates = new Dictionary<string, int>();
			else
				this.mUnitTemplates.Clear();

			if(data != null)
			{
				// The prefix checks run in order, so at most one of the barracks and bastion flags
				// is set here.
				if (id.StartsWith ("barracks_"))  this.mBarracksWarband = true;
				else if (id.StartsWith ("bastion_")) this.mBastionWarband = true;
				
				if(data.ContainsKey("units"))
				{
					// "units" is read as a list of strings. Repeated ids collapse in the set.
					foreach(string unit in (data["units"] as List<System.Object>))
					{
						this.mUnitIds.Add (unit);
					}
				}

				if(data.ContainsKey("templates"))
				{
					// The template id is read from "tid", falling back to "tId" (the key Encode
					// writes), and the count from "n" with a default of 0. Entries with an empty
					// id or a count of 0 or less are dropped, and repeats are summed:
					// [{tid:"a",n:2},{tId:"a",n:3}] gives a=5.
					foreach(IDictionary<string, System.Object> temp in (data["templates"] as List<System.Object>))
					{
						object tid;
						string	template = String.Empty;
						int 	count = DataAccessHelper.GetInt("n", temp, 0);

						if(temp.TryGetValue("tid", out tid))
							template = tid.ToString ();

						else if(temp.TryGetValue("tId", out tid))
							template = tid.ToString ();

						if(!String.IsNullOrEmpty(template) && count > 0)
						{
							if(!mUnitTemplates.ContainsKey(template))
							{
								mUnitTemplates.Add(template, 0);
							}

							mUnitTemplates[template] += count;
						}
					}
				}

				// Keeps the decoded dictionary itself, or null if it is not a dictionary.
				// SetStatistic replaces it with a copy only when it is read-only.
				if(data.ContainsKey("stats"))
					this.mStats = data["stats"] as IDictionary<string, System.Object>;

				this.mName = DataAccessHelper.GetString("name", data, String.Empty);
				this.mIcon = DataAccessHelper.GetString("icon", data, String.Empty);
			}
			else
			{
				this.mName = String.Empty;
				this.mIcon = String.Empty;
			}
		}
		
		/// <summary>
		/// Appends to the base encoding. stats may be written as null when none were set or
		/// decoded.
		/// </summary>
		public override IDictionary<string, System.Object> Encode()
		{
			IDictionary<string, System.Object> encoded = base.Encode ();
			object[] t;
			if (this.mUnitTemplates != null) 
			{
				t = new object[this.mUnitTemplates.Count];
				int count = 0;

				foreach (var temp in this.mUnitTemplates) 
				{
					IDictionary<string, System.Object> d = new Dictionary<string, object>();
					d.Add("tId", temp.Key);
					d.Add ("n", temp.Value);

					t[count++] = d;
				}

			} 
			else 
			{
				t = new object[0];
			}

			encoded.Add ("templates", t);
			encoded.Add("stats", this.mStats);
			encoded.Add("name", this.mName);
			encoded.Add ("icon", this.icon);
			
			return encoded;
		}
		
		public string toJSONString()
		{
			return Json.Serialize(this.Encode());
		}
		
		/// <summary>
		/// Produces text such as "w1/Raiders/gen?=False/[u1,u2]".
		/// </summary>
		public override string ToString()
		{
			return id + "/" + name + "/gen?=" + generatedWarband + "/[" + UnitsAsString() + "]";
		}
	}

}
