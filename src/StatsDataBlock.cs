/*
 * Defines a row of two labels with raw and localizing setters, and a block that indexes a list of
 * such rows and can hide them all.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatDataLine : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel nameLabel;
	public ELNERO_UILabel dataLabel;

	/// <summary>
	/// Writes both labels directly, without localization or null checks.
	/// </summary>
	public void Set(string name, string data)
	{
		nameLabel.text = name;
		dataLabel.text = data;
	}

	public void Set(string name, string value, bool localize)
	{
		SetName(name, localize);
		SetData(value, localize);
	}

	/// <summary>
	/// Names are localized by default and data is not. A missing label logs a warning instead of
	/// throwing.
	/// </summary>
	public void SetName(string name, bool localize = true)
	{
		string finalString = name;
		if (localize)
		{
			finalString = LanguageManager.TryAndGetLocString(name);
		}

		if (nameLabel != null)
		{
			nameLabel.text = finalString;
		}
		else
		{
			Debug.LogWarning("nameLabel not set");
		}
	}

	public void SetData(string data, bool localize = false)
	{
		string finalString = data;
		if (localize)
		{
			finalString = LanguageManager.TryAndGetLocString(data);
		}

		if (dataLabel != null)
		{
			dataLabel.text = finalString;
		}
		else
		{
			Debug.LogWarning("dataLabel not set");
		}
	}
}

public class StatsDataBlock : ELNERO_MonoBehaviour
{
	public List<StatDataLine> data;

	public StatDataLine this[int index]
	{
		get { return data[index]; }
	}

	/// <summary>
	/// Deactivates every row's GameObject; the indexer above throws on an out-of-range index, as
	/// List does.
	/// </summary>
	public void HideAll()
	{
		for (int i = 0, count = data.Count; i < count; ++i)
		{
			data[i].gameObject.SetActive( false );
		}
	}
}
