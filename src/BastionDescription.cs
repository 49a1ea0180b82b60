/*
 * Shows the units stationed at a building as a scrollable grid of cards, one card per unit
 * template and level, and opens the unit info dialog when a card's info icon is clicked. Awake
 * finds the grid and scroll view among the children. PopulateUnits fills that grid with cards and
 * hooks each card's info click. OnDeactivated gives every card back through ReturnCards, which
 * unhooks that click first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel;

public class BastionDescription : DescriptionBox
{
    private RealmViewHUDManager _hudmanager;
    /// <summary>
    /// Looked up among the parent objects on first use and cached, so the search runs only while
    /// the field is still null.
    /// </summary>
    private RealmViewHUDManager HUDManager
    {
        get
        {
            if (_hudmanager == null)
            {
                _hudmanager = gameObject.GetComponentInParents<RealmViewHUDManager>();
            }
            return _hudmanager;
        }
    }

    private UIGrid unitGrid;
    private UIScrollView scrollView;
    private GarleVel.Realm.Realm currentRealm;
    public int scrollCardWidth = 118;
    public int scrollCardHeight = 140;
    
    /// <summary>
    /// Orders unit instances by their template's display order, lowest first.
    /// </summary>
    private class UnitInstanceComparer : IComparer<UnitInstance>
    {
        public int Compare(UnitInstance a, UnitInstance b)
        {
            return a.template.displayOrder.CompareTo(b.template.displayOrder);
        }
    }
    
    protected override void Awake()
    {
        base.Awake();

        if (unitGrid == null)
        {
            unitGrid = gameObject.GetComponentInChildren<UIGrid>();
        }
        if (scrollView == null)
        {
            scrollView = gameObject.GetComponentInChildren<UIScrollView>();
        }
    }
    
    /// <summary>
    /// Each card is unhooked before it is reset and released, so a released card no longer calls
    /// this box's handler.
    /// </summary>
    private void ReturnCards()
    {
        if (unitGrid != null)
        {
            GUIUnitCard[] cards = unitGrid.GetComponentsInChildren<GUIUnitCard>();
            foreach (GUIUnitCard card in cards)
            {
                card.InfoButtonClicked -= HandleInfoButtonClicked;
                card.Reset();
                GUIUnitCard.Release(card);
            }
        }
    }
    
    public void PopulateUnits(string buildingId)
    {
        GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
        // The building id is used as the location to search in the active realm's unit manager.
        IList<UnitInstance> result = realm.UnitManager.FindUnitsByLocation(buildingId);
        PopulateUnits(result);
    }
    
    public void PopulateUnits(IList<UnitInstance> units)
    {
        // Each collated item carries a template, a level and a count, and one card is made per
        // item.
        IList<UnitTemplateByLevel> collatedUnits = UnitTemplateByLevel.Collate(units);
        float width = unitGrid.cellWidth;
        foreach (UnitTemplateByLevel item in collatedUnits)
        {
            GUIUnitCard card = GUIUnitCard.Create(unitGrid.transform, "UnitCardPrototype");
            card.IsButton = false;
            card.ShowLevel = true;
            card.Level = item.level;
            card.ShowUnitCounter = true;
            card.UnitCount = item.count;
            // With the default width of 118 each column becomes 128 wide, leaving a 10-unit gap;
            // with no units the grid keeps its existing cell width.
            width = scrollCardWidth + 10;
            card.SetSize(scrollCardWidth, scrollCardHeight);
            card.SetIcon(item.template, true);
            // The template is stored on the card so the info click handler can recover it.
            card.UserData = item.template;
            card.ShowInfoIcon = true;
            card.InfoButtonClicked += HandleInfoButtonClicked;
        }
        unitGrid.cellWidth = width;
        unitGrid.repositionNow = true;
        scrollView.ResetPosition();
    }
    
    public override void OnDeactivated()
    {
        ReturnCards();
        base.OnDeactivated();
    }
    
    private void HandleInfoButtonClicked(object sender, System.EventArgs e)
    {
        GUIUnitCard card = sender as GUIUnitCard;
        if (card != null && card.UserData != null)
        {
            UnitTemplate unitTemplate = card.UserData as UnitTemplate;
            if (unitTemplate != null)
            {
                HUDManager.UnitInfoAndUpgradeDialog.UnitTemplate = unitTemplate;
                // The dialog opens in view mode, not upgrade mode, at the level shown on the card,
                // and its back button returns to the Info panel that this swap hides.
                HUDManager.UnitInfoAndUpgradeDialog.UnitLevel = card.Level;
                HUDManager.UnitInfoAndUpgradeDialog.IsInUpgradeMode = false;
                HUDManager.UnitInfoAndUpgradeDialog.SetBackButtonTarget(RealmViewHUDManager.Panels.Info);
                HUDManager.SwapWithNoEffects(RealmViewHUDManager.Panels.Info, RealmViewHUDManager.Panels.UpgradeTroopsDialog);
            }
        }
    }
}
