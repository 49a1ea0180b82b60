/*
 * Fills a scrolling grid of cards showing what the next level of a building unlocks: extra
 * building slots for the stronghold, units for barracks, or spells for the magic academy. Each
 * Populate method picks the templates for the active realm's faction whose requirement matches the
 * building's current level plus one. It then creates the cards under the grid, flags the grid for
 * repositioning, resets the scroll view and sets the description text. Awake must find the child
 * grid and scroll view before any Populate call. When the box is deactivated, the cards are handed
 * back to their pools.
 */
using UnityEngine;
using System.Collections.Generic;
using GarleVel.Realm;

public class UnlocksDescription : DescriptionBox 
{
	public UISprite unitListBackground;

	private UIGrid itemGrid;
	private UIScrollView scrollView;

	public int scrollCardWidth = 128;
	public int scrollCardHeight = 150;

	protected override void Awake ()
	{
		base.Awake();
		if (this.itemGrid == null) {
			this.itemGrid = this.gameObject.GetComponentInChildren<UIGrid>();
		}
		if (this.scrollView == null) {
			this.scrollView = this.gameObject.GetComponentInChildren<UIScrollView>();
		}
	}

	/// <summary>
	/// Unit cards are reset and released through GUIUnitCard, and building cards go back to
	/// ObjectManager. A missing grid leaves nothing to return.
	/// </summary>
	private void ReturnCards()
	{
		if (this.itemGrid != null) {
			foreach (GUIUnitCard card in this.itemGrid.GetComponentsInChildren<GUIUnitCard>()) {
				card.Reset();
				GUIUnitCard.Release(card);
			}
			foreach (GUIBuildingCard card in this.itemGrid.GetComponentsInChildren<GUIBuildingCard>()) {
				ObjectManager.Instance.ReturnObject(card.gameObject);
			}
		}
	}

	private void PopulateBuildingCards(List<Tuple<GameData.BuildingTemplate, int>> unlockables) 
	{
		for (int i = 0, ii = unlockables.Count; i < ii; ++i) {
			GUIBuildingCard card = GUIBuildingCard.Create(this.itemGrid.transform);
			card.SetScrollView(this.scrollView);
			card.SetIcon(unlockables[i].First);
			
			// A build limit of zero or less leaves the counter hidden.
			int buildLimit = unlockables[i].Second;
			if (buildLimit > 0) {
				card.BuildingCount = buildLimit;
				card.ShowBuildingCounter = true;
			}
			// Cards are named index.item.count, so the first entry with a count of 2 is named
			// 0.<ItemName>.2.
			card.name = string.Format("{0}.{1}.{2}", i, unlockables[i].First.ItemName, unlockables[i].Second);
			
			card.gameObject.SetActive(true);
		}
	}

	private void PopulateUnitCards(List<GameData.UnitTemplate> unlockables) 
	{
		// The cell width stays as configured when the list is empty. Otherwise it becomes
		// scrollCardWidth plus 10, which is 138 with the defaults.
		float newCellWidth = this.itemGrid.cellWidth;
		for (int i = 0, ii = unlockables.Count; i < ii; ++i) {
			GUIUnitCard card = GUIUnitCard.Create(this.itemGrid.transform, "UnitCardPrototype");
			card.SetIcon(unlockables[i], true);
			card.IsButton = false;
			newCellWidth = this.scrollCardWidth + 10;
			card.SetSize(scrollCardWidth, scrollCardHeight);
		}
		this.itemGrid.cellWidth = newCellWidth;
	}

	private void PopulateSpellCards(List<GameData.SpellTemplate> unlockables) 
	{
		float newCellWidth = this.itemGrid.cellWidth;
		for (int i = 0, ii = unlockables.Count; i < ii; ++i) {
			GUIUnitCard card = GUIUnitCard.Create(this.itemGrid.transform, "UnitCardPrototype");
			card.SetIcon(GameData.IconMappings.SpellIcon(unlockables[i]));
			card.IsButton = false;
			newCellWidth = this.scrollCardWidth + 10;
			// Spell cards are square, with scrollCardWidth on both sides.
			card.SetSize(scrollCardWidth, scrollCardWidth);
		}
		this.itemGrid.cellWidth = newCellWidth;
	}
	
	public void PopulateStrongholdUnlockables (GameData.BuildingInstance stronghold, System.Comparison<GameData.BuildingTemplate> sorter = null)
	{
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
		int curLevel = stronghold.level;
		
		List<Tuple<GameData.BuildingTemplate, int>> unlockables = new List<Tuple<GameData.BuildingTemplate, int>>();
		List<GameData.BuildingTemplate> possibleBuildings = ResourceManager.Instance.TemplateDatabase.LookupAllBuildings (realm.faction);
		if (sorter != null) {
			possibleBuildings.Sort(sorter);
		}
		
		for (int i = 0, ii = possibleBuildings.Count; i < ii; ++i) {
			GameData.BuildingTemplate building = possibleBuildings[i];
			// The unlock count is the rise in build limit from this level to the next; a limit of
			// 2 now and 4 next gives 2. Buildings with no rise, ignored ones and ones with no shop
			// are left out.
			int unlockCount = building.GetBuildLimit(curLevel + 1) - building.GetBuildLimit(curLevel);
			if(unlockCount > 0 && !building.ShouldIgnore && building.shop != GameData.Shop.NONE) {
				Tuple<GameData.BuildingTemplate, int> element = new Tuple<GameData.BuildingTemplate, int>(building, unlockCount);
				unlockables.Add(element);
			}
		}
		
		PopulateBuildingCards(unlockables);
		this.itemGrid.repositionNow = true;
		this.scrollView.ResetPosition();
		this.description.text = string.Format(Localization.Get("upgradeDialog.label.unlock.multiple"), stronghold.template.name);
		
		// The list background shows only for two or more cards. The barracks and academy views
		// already show it for one.
		bool showList = unlockables.Count > 1;
		this.unitListBackground.gameObject.SetActive(showList);
		
	}
	
	public void PopulateBarracksUnlockables (GameData.BuildingInstance barracks)
	{
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();

		List<GameData.UnitTemplate> unlockables = new List<GameData.UnitTemplate>();
		List<GameData.UnitTemplate> possibleUnits = ResourceManager.Instance.TemplateDatabase.LookupAllUnits (realm.faction);
		foreach (GameData.UnitTemplate unit in possibleUnits) {
			// Only units that first become available at the next barracks level count, and a
			// bastion skips units tagged no_bastion.
			if (unit.GetRequiredBarracksLevel() == barracks.level + 1) {
				if (barracks.template.HasTag("bastion") && unit.HasTag("no_bastion")) {
					continue;
				}
				
				unlockables.Add(unit);
			}
		}

		PopulateUnitCards(unlockables);
		this.itemGrid.repositionNow = true;
		this.scrollView.ResetPosition();
		int numberOfUnlockables = unlockables.Count;
		
		this.ResetHeight();
		
		if(numberOfUnlockables > 1) {
			this.description.text = string.Format(Localization.Get("upgradeDialog.label.unlock.multiple.units"), barracks.template.name);
			this.unitListBackground.gameObject.SetActive(true);
		} else if (numberOfUnlockables == 1) {
			this.description.text = string.Format(Localization.Get("upgradeDialog.label.unlock.unit"), barracks.template.name);
			this.unitListBackground.gameObject.SetActive(true);
		} else {
			// With nothing to unlock, the label is doubled in height after ResetHeight to hold the
			// building's own description, and the list background is hidden.
			this.description.height *= 2;
			this.description.text = barracks.template.description;
			
			this.unitListBackground.gameObject.SetActive(false);
		}
	}

	public void PopulateMagicAcademyUnlockables (GameData.BuildingInstance academy)
	{
		GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();

		List<GameData.SpellTemplate> unlockables = new List<GameData.SpellTemplate>();
		IList<GameData.SpellTemplate> possibleSpells = ResourceManager.Instance.TemplateDatabase.LookupAllSpells (realm.faction);
		foreach (GameData.SpellTemplate spell in possibleSpells) {
			// Uses the same match as for units: spells whose required academy level equals the
			// next level.
			if (spell.GetRequiredAcademyLevel() == academy.level + 1) {
				unlockables.Add(spell);
			}
		}

		PopulateSpellCards(unlockables);
		this.itemGrid.repositionNow = true;
		this.scrollView.ResetPosition();
		int numberOfUnlockables = unlockables.Count;
		
		this.ResetHeight();
		
		if (numberOfUnlockables > 1) {
			this.description.text = string.Format(Localization.Get("upgradeDialog.label.unlock.multiple.spells"), academy.template.name);
			this.unitListBackground.gameObject.SetActive(true);
		} else if (numberOfUnlockables == 1) {
			this.description.text = string.Format(Localization.Get("upgradeDialog.label.unlock.spell"), academy.template.name);
			this.unitListBackground.gameObject.SetActive(true);
		} else {
			this.description.height *= 2;
			this.description.text = academy.template.description;
			
			this.unitListBackground.gameObject.SetActive(false);
		}
	}

	public override void OnDeactivated ()
	{
		// Cards are returned before the base deactivation runs.
		this.ReturnCards();
		base.OnDeactivated ();
	}
}
