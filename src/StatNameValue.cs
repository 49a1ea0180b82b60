/*
 * Writes a stat's name and value into two labels, optionally treating each string as a
 * localization key.
 */
using UnityEngine;

public class StatNameValue : MonoBehaviour
{
	public ELNERO_UILabel statName;
	public ELNERO_UILabel statValue;

	public void SetNameValue(string name, string value, bool localize)
	{
		SetName(name, localize);
		SetValue(value, localize);
	}

	/// <summary>
	/// When localize is true, the text is looked up through LanguageManager.TryAndGetLocString. An
	/// unassigned label is skipped silently.
	/// </summary>
	public void SetName(string name, bool localize)
	{
		string finalString = name;
		if (localize)
		{
			finalString = LanguageManager.TryAndGetLocString(name);
		}

		if (statName != null)
		{
			statName.text = finalString;
		}
	}

	public void SetValue(string value, bool localize)
	{
		string finalString = value;
		if (localize)
		{
			finalString = LanguageManager.TryAndGetLocString(value);
		}

		if (statValue != null)
		{
			statValue.text = finalString;
		}
	}
}
