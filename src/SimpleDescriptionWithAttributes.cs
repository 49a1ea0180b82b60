/*
 * Extends a description box with a list of name/value rows that are filled by index and hidden on
 * reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleDescriptionWithAttributes : DescriptionBox
{
	[System.Serializable]
	public class InfoBar
	{
		public GameObject gameObject;
		public ELNERO_UILabel name;
		public ELNERO_UILabel value;
	
		public void Reset()
		{
			gameObject.SetActive(false);
			name.text = string.Empty;
			value.text = string.Empty;
		}
	}
	
	public List<InfoBar> infoBars;

	[HideInInspector]
	public GameData.BuildingInstance building = null;

	/// <summary>
	/// Clears the attached building and hides and empties every row.
	/// </summary>
	public void Reset()
	{
		building = null;
		for (int i = 0; i < infoBars.Count; i++)
		{
			infoBars[i].Reset();
		}
	}

	/// <summary>
	/// An index outside 0..Count-1 logs an error and changes nothing; a valid index writes both
	/// labels and shows the row.
	/// </summary>
	public void SetInfo(int infoBarIndex, string name, string value)
	{
		if (infoBarIndex >= infoBars.Count || infoBarIndex < 0)
		{
			Debug.LogError("index out of range");
			return;
		}

		infoBars[infoBarIndex].name.text = name;
		infoBars[infoBarIndex].value.text = value;
		infoBars[infoBarIndex].gameObject.SetActive(true);
	}
}
