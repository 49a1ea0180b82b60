/*
 * Identifies a building by template id plus level, ordering keys by id and then by level, and
 * treating two keys as equal when both match, so a key works in both sorted and hashed
 * collections.
 */
using UnityEngine;
using System;
using GameData;

namespace GameData 
{
	public class BuildingManifestKey : IComparable<BuildingManifestKey> 
	{
		public BuildingTemplate  template;
		public int level;
		
		/// <summary>
		/// Example: with the same id, levels 2 and 3 give -1.
		/// </summary>
		public int CompareTo (BuildingManifestKey other)
		{
			if(this.template.id != other.template.id)
				return this.template.id.CompareTo(other.template.id);
			return this.level.CompareTo(other.level);
		}
		public override bool Equals(object obj)
		{
			if (!(obj is BuildingManifestKey))
				return false;
			
			BuildingManifestKey key = (BuildingManifestKey)obj;
			return (this.level == key.level && this.template.id == key.template.id)
				? true
				: false;
		}
		/// <summary>
		/// The hash uses the same two fields as Equals, so changing either field after insertion
		/// into a dictionary makes the key unfindable.
		/// </summary>
		public override int GetHashCode()
		{
			return this.template.id.GetHashCode() ^ this.level.GetHashCode();
		}
	}
}
