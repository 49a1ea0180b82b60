/*
 * Fills the end-of-replay summary. It picks a victory or defeat title from the viewer's side and
 * the star count, swaps which objects are visible and moves the info panels into their slots. It
 * then builds one unit card per dead unit template for each side, showing the count and that
 * side's level for the template. Replay sends the player back into the replay scene.
 */
using UnityEngine;

using System.Collections.Generic;
using GarleVel.Realm;


public class ReplayEndHUD : ELNERO_MonoBehaviour
{
	public GameObject[] EnableThese;
	public GameObject[] DisableThese;
	public ELNERO_UILabel VictoryLabel;
	public GameObject AttackerInfoPosition;
	public GameObject AttackerInfoDisplay;
	public GameObject DefenderInfoPosition;
	public GameObject DefenderInfoDisplay;
	public GameObject DamageInfoPosition;
	public GameObject DamageInfoDisplay;
	public UIGrid DeadAttackerUnitsGrid;
	public UIGrid DeadDefenderUnitsGrid;
	
	public void Show(IList<Unit> units, int stars,Realm attacker, Realm defender)
	{
		// The viewer counts as the attacker when the account id matches the attacker realm's
		// player id.
		bool isAttacker = PlayerDataManager.Instance.GetAccount().id == attacker.data.playerId;
		
		// Example: an attacker with 2 stars, or a defender when stars is 0, sees victory; an
		// attacker with 0 stars, or a defender against any stars, sees defeat.
		if ((!isAttacker && stars == 0) || (isAttacker && stars > 0))
		{
			VictoryLabel.text = Localization.Get("battlesummary.victory");
		} else {
			VictoryLabel.text = Localization.Get("battlesummary.defeat");
		}
		
		for (int i = 0; i < EnableThese.Length; ++i)
			EnableThese[i].gameObject.SetActive(true);
		for (int i = 0; i < DisableThese.Length; ++i)
			DisableThese[i].gameObject.SetActive(false);

		// Reparenting and then zeroing localPosition places each display at its slot's origin.
		AttackerInfoDisplay.transform.parent = AttackerInfoPosition.transform;
		AttackerInfoDisplay.transform.localPosition = Vector3.zero;
		DefenderInfoDisplay.transform.parent = DefenderInfoPosition.transform;
		DefenderInfoDisplay.transform.localPosition = Vector3.zero;
		DamageInfoDisplay.transform.parent = DamageInfoPosition.transform;
		DamageInfoDisplay.transform.localPosition = Vector3.zero;


		Dictionary<GameData.UnitTemplate,int> attackerUnits = new Dictionary<GameData.UnitTemplate, int>();
		Dictionary<GameData.UnitTemplate,int> defenderUnits = new Dictionary<GameData.UnitTemplate, int>();

		// Dead units are tallied per template: the Player team goes to the attacker tally and any
		// other team to the defender's. Example: three dead Player units of one template give one
		// attacker entry with value 3.
		for (int i = 0; i < units.Count; i++)
		{
			if (!units[i].IsAlive())
			{
				int unitCount;
				if (units[i].GetTeam() == GameData.Team.Player)
				{
					if (attackerUnits.TryGetValue(units[i].Data.template, out unitCount))
					{
						attackerUnits[units[i].Data.template] = attackerUnits[units[i].Data.template] + 1;
					}
					else
					{
						attackerUnits[units[i].Data.template] = 1;
					}
				}
				else
				{
					if (defenderUnits.TryGetValue(units[i].Data.template, out unitCount))
					{
						defenderUnits[units[i].Data.template] = defenderUnits[units[i].Data.template] + 1;
					}
					else
					{
						defenderUnits[units[i].Data.template] = 1;
					}
				}
			}
		}

		// Each tallied template becomes one card under the grid; the level shown comes from the
		// attacker realm's technology, not from the unit's own data.
		Dictionary<GameData.UnitTemplate,int>.Enumerator each = attackerUnits.GetEnumerator();
		while (each.MoveNext())
		{
			GUIUnitCard unitCard =GUIUnitCard.Create(DeadAttackerUnitsGrid.transform,"UnitCardPrototype") ;
			unitCard.SetSize(80,90);
			unitCard.UnitCount = each.Current.Value;
			unitCard.ShowUnitCounter = true;
			unitCard.UnitCountPos =GUIUnitCard.UnitCountPosition.TopRight;
			unitCard.SetIcon(each.Current.Key);
			unitCard.ShowLevel = true;
			unitCard.Level = attacker.TechnologyManager.GetUnitLevel(each.Current.Key);
			unitCard.LevelScale = new Vector3(0.7f,0.7f);
			unitCard.LevelHeight = GUIUnitCard.LevelPosition.MediumCardLow;
		}

		// Reuses the same enumerator variable for the defender tally, with levels taken from the
		// defender realm's technology.
		each =  defenderUnits.GetEnumerator();
		while (each.MoveNext())
		{
			GUIUnitCard unitCard =GUIUnitCard.Create(DeadDefenderUnitsGrid.transform,"UnitCardPrototype") ;
			unitCard.SetSize(80,90);
			unitCard.UnitCount = each.Current.Value;
			unitCard.ShowUnitCounter = true;
			unitCard.UnitCountPos =GUIUnitCard.UnitCountPosition.TopRight;
			unitCard.SetIcon(each.Current.Key);
			unitCard.ShowLevel = true;
			unitCard.Level = defender.TechnologyManager.GetUnitLevel(each.Current.Key);
			unitCard.LevelScale = new Vector3(0.7f,0.7f);
			unitCard.LevelHeight = GUIUnitCard.LevelPosition.MediumCardLow;
		}
	}

	public void Replay()
	{
		SceneManager.Instance.TransitionToScene(GameScene.ReplayView);
	}
	
}
