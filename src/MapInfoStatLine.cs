/*
 * One name and value row whose two labels are both overwritten by Set.
 */
using UnityEngine;

public class MapInfoStatLine : ELNERO_MonoBehaviour 
{
	public UILabel nameLabel;
	public UILabel dataLabel;
	
	public void Set(string name, string data)
	{
		this.nameLabel.text = name;
		this.dataLabel.text = data;
	}
}
