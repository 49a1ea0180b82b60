/*
 * Holds inspector-set labels for a title and two faction name and value pairs.
 */
using UnityEngine;

public class BattlegroundsFactionArea : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel title;

	public ELNERO_UILabel faction1Label;
	public ELNERO_UILabel faction1Value;

	public ELNERO_UILabel faction2Label;
	public ELNERO_UILabel faction2Value;

}
