/*
 * Draws one battlegrounds hex tile by switching its child sprites on and off. Reset hides every
 * part, including the background. Setup(special) shows at most one outpost or summon-gate sprite.
 * Setup(terrain, faction) shows the terrain base and the faction emblem, and tints the terrain
 * icon with the faction colour. A caller can layer both Setup calls by passing reset false to the
 * terrain call.
 */
using UnityEngine;
using GameData;


public class GUIBGHexSprite : ELNERO_MonoBehaviour
{
	public GameObject background;

	public UISprite dwarfSprite;
	public UISprite humanSprite;
	public UISprite teguSprite;

	public UISprite plainsBase;
	public UISprite forestsBase;
	public UISprite mountainsBase;
	public UISprite swampBase;
	public UISprite urbanBase;

	public UISprite plainsIcon;
	public UISprite forestsIcon;
	public UISprite mountainsIcon;
	public UISprite swampIcon;
	public UISprite urbanIcon;

	public UISprite gold1;
	public UISprite gold2;
	public UISprite gold3;
	public UISprite ironite1;
	public UISprite ironite2;
	public UISprite ironite3;
	public UISprite summonGate;

	public Color dwarfTint;
	public Color humanTint;
	public Color teguTint;
	public Color neutralTint;

	public bool ShowBackground
	{
		// activeInHierarchy is false while any parent is inactive, so reading this can give false
		// right after setting it to true.
		get { return this.background.activeInHierarchy; }
		set { this.background.SetActive(value); }
	}

	/// <summary>
	/// Reset runs first. A special tile with no case here, such as NONE, leaves every special
	/// sprite hidden.
	/// </summary>
	public void Setup(BattlegroundsSpecialTile special)
	{
		Reset();
		UISprite s = null;
		switch (special)
		{
			case BattlegroundsSpecialTile.SUMMON_GATE:
				s = this.summonGate;
				break;
			case BattlegroundsSpecialTile.GOLD_OUTPOST_1:
				s = this.gold1;
				break;
			case BattlegroundsSpecialTile.GOLD_OUTPOST_2:
				s = this.gold2;
				break;
			case BattlegroundsSpecialTile.GOLD_OUTPOST_3:
				s = this.gold3;
				break;
			case BattlegroundsSpecialTile.IRONITE_OUTPOST_1:
				s = this.ironite1;
				break;
			case BattlegroundsSpecialTile.IRONITE_OUTPOST_2:
				s = this.ironite2;
				break;
			case BattlegroundsSpecialTile.IRONITE_OUTPOST_3:
				s = this.ironite3;
				break;
		}
		if (s != null) s.gameObject.SetActive(true);
	}

	public void Setup(BattlegroundsTerrain terrain, Faction faction, bool showIcon = true, bool reset = true)
	{
		if (reset)
		{
			Reset();
		}

		UISprite s = null;
		UISprite i = null;
		Color c;
		// For an unknown terrain, only a warning is logged. The faction emblem and tint below are
		// still applied, but no base or icon is shown.
		switch (terrain)
		{
			case BattlegroundsTerrain.FOREST:
				s = this.forestsBase;
				i = this.forestsIcon;
				break;
			case BattlegroundsTerrain.PLAINS:
				s = this.plainsBase;
				i = this.plainsIcon;
				break;
			case BattlegroundsTerrain.MOUNTAINS:
				s = this.mountainsBase;
				i = this.mountainsIcon;
				break;
			case BattlegroundsTerrain.SWAMP:
				s = this.swampBase;
				i = this.swampIcon;
				break;
			case BattlegroundsTerrain.URBAN:
				s = this.urbanBase;
				i = this.urbanIcon;
				break;
			default:
				Debug.LogWarning("Terrain icon for " + terrain + " not available");
				break;
		}

		// Each branch below overwrites this value. A faction without a case gets neutralTint and
		// no emblem.
		c = Color.clear;
		switch (faction)
		{
			case Faction.DWARVES:
				this.dwarfSprite.gameObject.SetActive(true);
				c = this.dwarfTint;
				break;
			case Faction.HUMANS:
				this.humanSprite.gameObject.SetActive(true);
				c = this.humanTint;
				break;
			case Faction.TEGU:
				this.teguSprite.gameObject.SetActive(true);
				c = this.teguTint;
				break;
			default:
				c = this.neutralTint;
				break;
		}

		if (s != null)
		{
			s.gameObject.SetActive(true);
		}

		// The icon is shown, and tinted with the faction colour, only when showIcon is true. With
		// showIcon false the icon keeps the state it already had.
		if (i != null)
		{
			if (showIcon)
			{
				i.gameObject.SetActive(true);
				i.color = c;
			}
		}
	}

	public void Reset()
	{
		this.background.gameObject.SetActive(false);

		this.dwarfSprite.gameObject.SetActive(false);
		this.humanSprite.gameObject.SetActive(false);
		this.teguSprite.gameObject.SetActive(false);

		this.plainsBase.gameObject.SetActive(false);
		this.forestsBase.gameObject.SetActive(false);
		this.mountainsBase.gameObject.SetActive(false);
		this.swampBase.gameObject.SetActive(false);
		this.urbanBase.gameObject.SetActive(false);

		this.plainsIcon.gameObject.SetActive(false);
		this.forestsIcon.gameObject.SetActive(false);
		this.mountainsIcon.gameObject.SetActive(false);
		this.swampIcon.gameObject.SetActive(false);
		this.urbanIcon.gameObject.SetActive(false);

		this.gold1.gameObject.SetActive(false);
		this.gold2.gameObject.SetActive(false);
		this.gold3.gameObject.SetActive(false);
		this.ironite1.gameObject.SetActive(false);
		this.ironite2.gameObject.SetActive(false);
		this.ironite3.gameObject.SetActive(false);
		this.summonGate.gameObject.SetActive(false);
	}

}
