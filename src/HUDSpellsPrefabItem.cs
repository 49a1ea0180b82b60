using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using GameData;

public class HUDSpellsPrefabItem : HUDPrefabItem
{
	public GUISpellCard spellCardPrototype;

	public int cacheSize = 15;

	public UIScrollView scrollView;
	public UIGrid spellsGrid;
	public ELNERO_UILabel spellsTitle;
	public GUISpellSlot[] slots;

	SpellUpgradeController upgradeController;
	GarleVel.Realm.Realm realm;
	GameData.BuildingInstance building;
	
	ELNERO_List<GUISpellCard> spellCards;

	bool canBuySpells;

	public bool CanBuySpells
	{
		get { return canBuySpells; }
	}

	protected override void Awake()
	{
		base.Awake();

		NGUITools.SetActive(spellCardPrototype.gameObject, false);
	}

	/// <summary>
	/// Without a selected building the panel is neither set up nor shown; only the first selected
	/// building is used.
	/// </summary>
	public override void Show()
	{
		// Don't setup the panel if we don't know about the realm or a building
		realm = PlayerDataManager.Instance.GetActiveRealm();
		upgradeController = Singleton<BaseBuildingManager>.Instance.spellUpgrade;

		if ( Singleton<BaseBuildingManager>.Instance.AreBuildingsSelected )
		{
			List<GameData.BuildingInstance> buildings = Singleton<BaseBuildingManager>.Instance.selectedBuildings;
			building = buildings[0];
		}
		else
		{
			return;
		}

		SetupPanel();
		base.Show();
	}

	// Make a research request to buy this spell.
	public void BuySpell(SpellTemplate template) 
	{	
		Singleton<BaseBuildingManager>.Instance.StartCoroutine(TryBuySpell(template));
	}

	/// <summary>
	/// Costs come from the current research level; crystals were used if normal resources were
	/// short before spending.
	/// </summary>
	IEnumerator TryBuySpell(SpellTemplate template)
	{
		int level = realm.TechnologyManager.GetResearchLevel<SpellTemplate>(template);
		List<ResourceCost> costs = template.GetAttributesAtLevel(level).GetBuffedBuildCosts();
		
		bool hasResources = Singleton<BaseBuildingManager>.Instance.resources.HasResourcesAvailable(costs);
		CurrencySpend reason = new CurrencySpend(CurrencySpend.Reason.BuySpell);
		var result = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>(
			Singleton<BaseBuildingManager>.Instance.resources.TrySpendResources(costs, reason, false)
			);
		
		yield return result.coroutine;
		
		if (result.Value)
		{
			bool completedWithCrystals = !hasResources;
			
			// Let analytics know that the spell was purchased.
			Dispatcher.FireEvent(this, new SpellPurchasedEventArgs(template, level, completedWithCrystals));
			
			// Spell research is complete
			realm.SpellManager.AddSpell( template );
			
			SetupSlotsAndTitle();
		}
	}
	
	public void UpgradeSpell(SpellTemplate template)
	{
		// If the spell is already upgrading, try to speed it up
		if (upgradeController.CurrentUpgrade == template)
		{
			Singleton<BaseBuildingManager>.Instance.StartCoroutine(StartPayToComplete());
		}
		else
		{
			Singleton<BaseBuildingManager>.Instance.StartCoroutine( StartSpellUpgrade(template) );
		}
	}
	
	IEnumerator StartPayToComplete()
	{
		var success = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>( upgradeController.TryCompleteUpgrade() );
		yield return success.coroutine;
		if ( success.Value )
		{
			SetupPanel();
		}
	}

	IEnumerator StartSpellUpgrade(SpellTemplate template)
	{
		var success = Singleton<BaseBuildingManager>.Instance.StartCoroutine<bool>( upgradeController.RequestSpellUpgrade( template ) );
		yield return success.coroutine;
		if ( success.Value )
		{
			SetupPanel();
		}
	}

	void SetupSlotsAndTitle()
	{
		int availableSlots = building.template.GetAvailableSpellSlots(building.level);
		
		IList<SpellInstance> allSpells = realm.SpellManager.FindAllSpells();
		
		// Buying is allowed only while owned spells are fewer than the building's slots at its
		// level.
		canBuySpells = allSpells.Count < availableSlots;
		
		// Setup the title
		SetTitle(allSpells.Count, availableSlots);
		
		PopulateSlots(availableSlots, allSpells);
		
		UpdateBuyButtons();
	}
	
	void UpdateBuyButtons()
	{
		// Go through each card, and update their "Buy" Buttons based on if the 
		// user can buy spells or not
		if (spellCards != null)
		{
			for (int i=0, cnt=spellCards.Count; i<cnt; i++)
			{
				GUISpellCard card = spellCards[i];
				
				card.UpdateBuyButton(CanBuySpells);
			}
		}
	}
	void SetupPanel()
	{
		PopulateCards();
		
		// Setup slots and title
		SetupSlotsAndTitle();
	}

	void SetTitle(int numSpells, int numSlots)
	{
		// Update the title with the spell count.
		string title = LanguageManager.TryAndGetLocString("spellsHUD.title", "Spells {0}/{1}");
		spellsTitle.text = string.Format(title, numSpells, numSlots);
	}
	
	/// <summary>
	/// Reuses cached cards by index and creates new ones only when the faction has more spells than
	/// cards; surplus cards are left as they are.
	/// </summary>
	void PopulateCards()
	{
		IList<SpellTemplate> allSpells = ResourceManager.Instance.TemplateDatabase.LookupAllSpells( realm.faction );

		if (spellCards == null)
		{
			spellCards = new ELNERO_List<GUISpellCard>(allSpells.Count);
		}

		int cardCount = 0;

		for (int t = 0, tt = allSpells.Count; t < tt; ++t)
		{
			SpellTemplate spell = allSpells[t];

			GUISpellCard spellCard;

			// If we do not have enough cards in our cache, create a new one
			if (spellCards.Count <= cardCount)
			{
				spellCard = CreateNewItem(spellsGrid.transform, true);
			}
			else
			{
				spellCard = spellCards[cardCount];
			}

			SetupCard(spellCard, spell);

			cardCount++;
		}
	
		// You must wait until all the children have been positioned on their
		// init cycle before you can call this, so make use of the callback!
		spellsGrid.onReposition = delegate()
		{
			scrollView.ResetPosition();

			// Stop listening (one call per population of the grid)
			spellsGrid.onReposition = null;
		};

		// Do a "hard" grid reposition
		spellsGrid.repositionNow = true;
	}
	
	GUISpellCard CreateNewItem(Transform parent, bool active)
	{
		GameObject childGameObject = Instantiate(spellCardPrototype.gameObject) as GameObject;
		
		if (childGameObject != null)
		{
			GUISpellCard spellCard = childGameObject.GetComponent<GUISpellCard>();
			
			spellCard.Flipped += ItemFlipped;
			
			// Adding to spellCards here is what lets PopulateCards reuse the card on the next
			// refresh.
			spellCards.Add(spellCard);
			
			spellCard.transform.parent = parent;
			spellCard.transform.LocalPRSReset();
			NGUITools.SetActive(childGameObject, active);
			
			return spellCard;
		}
		
		return null;
	}
	
	void ItemFlipped(object sender, FlippableCard.FlipEventArgs e)
	{
	}
	
	void SetupCard(GUISpellCard card, SpellTemplate template)
	{
		// Setup the card's data.
		card.SetSpellData(template, realm);
		
		// Make it easier to debug by changing the name of the card.
		card.gameObject.name = "Spell" + template.displayOrder;
	}

	void PopulateSlots(int numActiveSlots, IList<SpellInstance> allSpells)
	{
		for (int i = 0, cnt = slots.Length; i < cnt; i++)
		{
			// Slots from numActiveSlots onwards are locked; all icons are cleared before owned
			// spells fill the first slots.
			slots[i].IsLocked = i >= numActiveSlots;
			slots[i].SetIcon(null);
		}
		
		// Clamped so spells beyond the available slots are never shown, and never index past
		// numActiveSlots.
		int upperBound = Mathf.Clamp(allSpells.Count,0,numActiveSlots);
		for (int i = 0 ; i < upperBound ; ++i)
		{
			SpellInstance currentSpell = allSpells[i];
			slots[i].SetIcon(currentSpell.template);
		}
	}
}
