/*
 * Fills a scrolling grid with one card per unit type stationed at a building, each card showing
 * how many of that type are there. The cards go back to their pool when the box is deactivated.
 * PopulateUnits builds the cards from the active realm. A card's info icon swaps the HUD's info
 * panel for the troop-upgrade dialog, aimed at that unit type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BarracksDescription : DescriptionBox {

  
    UIGrid  unitGrid;
    UIScrollView    scrollView;
  GarleVel.Realm.Realm currentRealm;
  RealmViewHUDManager HUDManager;
  
  public int scrollCardWidth = 118;
  public int scrollCardHeight= 140;
 

  /// <summary>
  /// The grid and scroll view are looked up among children only if not already set; the HUD manager
  /// from the parents is what the info handler drives.
  /// </summary>
  protected override void Awake() {
    base.Awake();

    if (unitGrid == null)  unitGrid = gameObject.GetComponentInChildren<UIGrid>();
    if (scrollView == null) scrollView = gameObject.GetComponentInChildren<UIScrollView>();
    HUDManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
  }

   

    /// <summary>
    /// Clears each card and hands it back through GUIUnitCard.Release; runs on deactivation, so
    /// cards made by PopulateUnits stay until then.
    /// </summary>
    void ReturnCards() {
        if (unitGrid != null) {
            GUIUnitCard[]    cards   = unitGrid.GetComponentsInChildren<GUIUnitCard>();
            for (int i = 0; i < cards.Length; i++) {
                cards[i].Reset();
                GUIUnitCard.Release(cards[i]);
            }
        }
  }

    private class UnitInstanceComparer : IComparer<GameData.UnitInstance>
        {
            public int Compare(GameData.UnitInstance a, GameData.UnitInstance b)
            {

                return (int)a.template.displayOrder.CompareTo(b.template.displayOrder);
            }

        }
  public void PopulateUnits(string buildingId)
  {
      GarleVel.Realm.Realm territory = PlayerDataManager.Instance.GetActiveRealm();
      IList<GameData.UnitInstance> unitData = territory.UnitManager.FindUnitsByLocation(buildingId);
      // Groups instances by template: templates A, A, B end as A→2 and B→1, so the loop below
      // makes one card per template.
      Dictionary<GameData.UnitTemplate, int> unitCount = new Dictionary<GameData.UnitTemplate, int>();
      for (int i = 0; i < unitData.Count; i++)
      {
          if (unitCount.ContainsKey(unitData[i].template))
          {
              unitCount[unitData[i].template]++;
          }
          else
          {
              unitCount[unitData[i].template] = 1;
          }
      }

      float nextLocalX = unitGrid.cellWidth;
      foreach (var kvp in unitCount)
      {
          GameData.UnitTemplate t = kvp.Key;
          GUIUnitCard card                = GUIUnitCard.Create(unitGrid.transform, "UnitCardPrototype");
          card.UserData                   = t;
          card.SetIcon(t, true);
          card.IsButton                   = false;

          card.ShowInfoIcon               = true;
          card.InfoButtonClicked +=  HandleInfoButtonClicked;

          // A level badge appears only for units the realm can train.
          if (territory.TechnologyManager.CanTrainUnit(t)) {
              card.Level = territory.TechnologyManager.GetUnitLevel(t);
              card.ShowLevel = true;
          }
          nextLocalX = scrollCardWidth + 10;

          card.SetSize(scrollCardWidth, scrollCardHeight);

          int count = kvp.Value;
          // Each key was counted at least once, so every card gets its counter.
          if (count > 0)
          {
              card.UnitCount         = count;
              card.ShowUnitCounter   = true;
          }  
      }

      // Each pass set nextLocalX to the card width plus a 10-unit gap, so with 118 the cell width
      // becomes 128; with no units the grid keeps its current value.
      unitGrid.cellWidth      = nextLocalX;
      unitGrid.repositionNow  = true;
      scrollView.ResetPosition();
  }

    /// <summary>
    /// Acts only when the sender is a GUIUnitCard whose UserData holds a UnitTemplate, as
    /// PopulateUnits sets. The back button is pointed at the info panel before the swap.
    /// </summary>
    void HandleInfoButtonClicked(object sender, System.EventArgs e) {
        GUIUnitCard card = sender as GUIUnitCard;
        if (card != null && card.UserData != null)
        {
            GameData.UnitTemplate unitTemplate = card.UserData as GameData.UnitTemplate;
            if (unitTemplate != null) {
                HUDManager.UnitInfoAndUpgradeDialog.UnitTemplate = unitTemplate;
                HUDManager.UnitInfoAndUpgradeDialog.IsInUpgradeMode = false;
                HUDManager.UnitInfoAndUpgradeDialog.SetBackButtonTarget(RealmViewHUDManager.Panels.Info);
                HUDManager.SwapWithNoEffects(RealmViewHUDManager.Panels.Info, RealmViewHUDManager.Panels.UpgradeTroopsDialog);
            }
        }
    }
  public override void OnDeactivated() {  
    ReturnCards();
    base.OnDeactivated();
  }

}
