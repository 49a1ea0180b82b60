/*
 * Shows a warband's units grouped by template as small cards, and slides in and out through
 * Tweener. ShowWarbandContents removes the old cards, then adds up a count and a level total for
 * each templateId. It then adds one card per group showing the average level, and hides the level
 * for heroes. Show and Hide restart the tween in their direction and update IsShowing.
 */
using UnityEngine;

using System.Collections.Generic;

[RequireComponent (typeof(UIGrid))]
public class GUIWarbandContentsBar : ELNERO_MonoBehaviour
{
	/// <summary>
	/// These totals are built per template so the average level can be found once all members are
	/// counted.
	/// </summary>
	private struct Info
	{
		public int totalLevel;
		public int count;
		public GameData.UnitTemplate template;
		public bool hero;
	};

	public GUIUnitCard ContentsPrefab;
	public UITweener Tweener;
	public bool IsShowing{ get; private set; }

	public int cardWidth = 56;
	public int cardHeight = 65;
	
	// Use this for initialization
	void Start ()
	{
		IsShowing = false;
	}
	
	public void ShowWarbandContents( GarleVel.Battle.Warband warband )
	{
		// Old cards are cleared first so a rebuild never mixes in another warband's units.
		foreach (var card in GetComponentsInChildren<GUIUnitCard>())
		{
			NGUITools.Destroy( card.gameObject );
		}
		
		var warbandContents = new Dictionary<string, Info>();
		foreach (var unit in warband.members)
		{
			string id = unit.Data.templateId;
			if(warbandContents.ContainsKey(id))
			{
				Info temp = warbandContents[id];
				temp.totalLevel += unit.Data.level;
				temp.count++;
				warbandContents[id]= temp;
			}
			else
			{
				warbandContents[id] = new Info()
				{
					totalLevel = unit.Data.level,
					count = 1,
					template = unit.Data.template,
					hero = unit.HasTag("hero")
				};
			}
		}

		foreach (var item in warbandContents.Values)
		{
			GameObject cardGo = NGUITools.AddChild(this.gameObject, ContentsPrefab.gameObject);
			// Example: levels 3, 4 and 4 give 11 / 3 = 3.67, which rounds to 4.
			int avgLevel = Mathf.RoundToInt(((float) item.totalLevel)/item.count);
			GUIUnitCard card = cardGo.GetComponent<GUIUnitCard>();
			card.SetIcon(item.template);
			card.ShowUnitCounter = true;
			card.UnitCount = item.count;
			card.ShowLevel = !item.hero;
			card.Level = item.hero? -1 : avgLevel;
			card.SetSize(cardWidth, cardHeight);
		}

		GetComponent<UIGrid>().Reposition();
	}
	
	public void Show()
	{
		// Playing, resetting and playing again restarts the tween from its start, whatever state
		// it was in.
		Tweener.PlayForward();
		Tweener.ResetToBeginning();
		Tweener.PlayForward();
		
		IsShowing = true;
	}
	
	public void Hide()
	{
		Tweener.PlayReverse();
		Tweener.ResetToBeginning();
		Tweener.PlayReverse();
		
		IsShowing = false;
	}
}
