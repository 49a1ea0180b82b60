/*
 * Lets a developer click the screen to spawn a unit and watch the building on the same object turn
 * and attack it. On each left click, the mouse position becomes a tile, and a unit made from the
 * first unit of the active realm is placed there. The animator's facing is set from the building's
 * rotation type, and then the attack animation plays. The animator trigger registered in Start
 * then calls Building.Attack on the most recently spawned unit.
 */
using UnityEngine;
using GarleVel.Battle;

public class DebugProjectileTester : ELNERO_MonoBehaviour 
{
	private Building entity = null;
	private Unit unit = null;
	private BuildingAnimator sanim = null;
	
	void Start() 
	{
		Debug.LogError("This code should never be in a production build. What are you doing. Staaaahhp");
		entity = base.GetComponent<Building>();

		if (entity == null) 
		{
			Debug.LogError("Could not find entity");
		}

		// Both Building and BuildingAnimator must be on this GameObject; the trigger callback is
		// what makes the animation deal the attack.
		sanim = base.GetComponent<BuildingAnimator>();
		sanim.listenForTrigger(this.OnEventTrigger);
	}
	
	void Update() 
	{
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 hit = Singleton<ELNERO_TileMapCamera>.Instance.MainUnityCamera.ScreenToWorldPoint(Input.mousePosition);
			Vector3 tileXY = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(hit);
			var realm = PlayerDataManager.Instance.GetActiveRealm();
			unit = Singleton<GameDataLoader>.Instance.MyUnitFactory.CreateUnit(realm.UnitManager.GetAllUnits()[0], GameData.Team.Player);
			Singleton<TileMap>.Instance.SetTileItemLocation(unit, (int)tileXY.x, (int)tileXY.y);
			// Shifts the building's base location back by half its footprint, e.g. base (10,10)
			// with size 4x2 gives (8,9) as the origin for direction checks.
			Vector2 entityTileLoc = entity.TileMapBaseLoc - (new Vector2(entity.TileBaseSizeX, entity.TileBaseSizeY) / 2f);			
			Vector2 tapLoc = tileXY;
			GarleVel.Utils.Facing direction = Singleton<TileMap>.Instance.GetDirection16Ways(entityTileLoc, tapLoc);
			
			switch (entity.RotationType)
			{
			case Building.RotateType.None:
			// Any rotation type not listed below is treated like None and always faces east.
			default:
				direction = GarleVel.Utils.Facing.EAST;
				break;

			case Building.RotateType.FourWay:
				direction = Singleton<TileMap>.Instance.GetDirection4Ways(entityTileLoc, tapLoc);
				break;

			case Building.RotateType.SixWay:
				direction = Singleton<TileMap>.Instance.GetDirection6Ways(entityTileLoc, tapLoc);
				break;
				
			case Building.RotateType.EightWay:
				direction = Singleton<TileMap>.Instance.GetDirection8Ways(entityTileLoc, tapLoc);
				break;

			case Building.RotateType.SixteenWay:
				direction = Singleton<TileMap>.Instance.GetDirection16Ways(entityTileLoc, tapLoc);
				break;
			}

			sanim.Facing = direction;

			sanim.PlayAttack();
		}
	}
	
	void OnEventTrigger(string animName, string eventString, int eventInt, float eventFloat)
	{
		entity.Attack(unit);
	}
}
