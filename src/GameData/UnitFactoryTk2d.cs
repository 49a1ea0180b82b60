/*
 * Creates unit game objects by instantiating a cached prefab per unit template, loading it from
 * Resources when none is cached. The two priming coroutines fill that cache ahead of time through
 * bundle loads whose completion callback is AddToPrototypes. CreateUnit then parents each clone by
 * elevation, names it, binds it to its instance, attaches an animator and fills its abilities from
 * the template data for the instance's level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GarleVel.Realm;
using UnityEngine;

namespace GameData
{
	public class UnitFactoryTk2d : UnitFactory
	{
		private int instanceCounter;

		/// <summary>
		/// Holds one loaded prefab per template, never instances. Entries come from successful
		/// Resources loads or bundle callbacks; failed loads are not cached, so they are tried
		/// again next time.
		/// </summary>
		private Dictionary<UnitTemplate, GameObject> prototypes = new Dictionary<UnitTemplate, GameObject>();

		/// <summary>
		/// Palette for debug paths; one entry is picked at random per unit when debugShowPath is
		/// set.
		/// </summary>
		private Color[] debugPathColours = new Color[7]
		{
			new Color(0f, 0f, 0f, 150f),
			new Color(240f, 14f, 75f, 255f),
			new Color(67f, 110f, 238f),
			new Color(238f, 238f, 0f),
			new Color(238f, 173f, 14f),
			new Color(255f, 69f, 0f),
			new Color(113f, 113f, 198f)
		};

		/// <summary>
		/// Supplies the name suffix for units, so the third unit created gets "0003".
		/// </summary>
		private string getInstanceID()
		{
			instanceCounter++;
			return instanceCounter.ToString().PadLeft(4, '0');
		}

		public override Unit CreateUnit(UnitInstance unitInstance, Team unitTeam)
		{
			Transform transform = null;
			Unit unit = null;
			string prefab = unitInstance.template.prefab;
			if (prefab == "EmptyUnit")
			{
				Debug.LogWarning(unitInstance.template.id + " does not have a prefab set.");
			}
			// A null object from CreateObject skips all setup, and the method returns null.
			GameObject gameObject = CreateObject(unitInstance.template);
			if (gameObject != null)
			{
				transform = gameObject.transform;
			}
			if (transform != null)
			{
				if (TileMap.Instance != null)
				{
					// Ground units go under the ground-unit parent and any other elevation under
					// the air-unit parent; isGroundItem follows the same test.
					if (unitInstance.moveElevation == CombatElevation.Ground)
					{
						transform.parent = TileMap.Instance.ParentGroundUnits;
					}
					else
					{
						transform.parent = TileMap.Instance.ParentAirUnits;
					}
					transform.localPosition = Vector3.zero;
				}
				transform.gameObject.SetActive(true);
				unit = transform.gameObject.GetComponent<Unit>();
				if (unit != null)
				{
					// Template id plus counter: "archer" on the 12th unit gives "archer0012".
					unit.gameObject.name = unitInstance.template.id + getInstanceID();
					unit.tileStartPosX = unitInstance.mapTilePosX;
					unit.tileStartPosY = unitInstance.mapTilePosY;
					unit.isGroundItem = unitInstance.moveElevation == CombatElevation.Ground;
					unit.Data = unitInstance;
					// The animator and debug path settings apply only when the unit has a
					// MySprite; each call adds a new UnitAnimator.
					if (unit.MySprite != null)
					{
						UnitAnimator unitAnimator = unit.gameObject.AddComponent<UnitAnimator>();
						unitAnimator.unitId = unitInstance.template.id;
						unitAnimator.animator = unit.MySprite.GetComponent<ELNERO_SpriteAnimator>();
						unit.debugShowPath = debugShowPath;
						if (unit.debugShowPath)
						{
							unit.debugPathColor = debugPathColours[UnityEngine.Random.Range(0, debugPathColours.Length)];
						}
					}
					unitInstance.tile = unit;
					unit.showDebugSightRadius = showDebugSightRadius;
					unit.SetTeam(unitTeam);
					unit.InitTile();
					// In attack or defend battle states, the pool for the unit's attack effect
					// gets a minimum size of 5; other states leave it alone.
					if (unit.AttackEffectName != string.Empty)
					{
						switch (GameManager.Instance.CurrentState)
						{
						case GameStates.tilemap_battle_attack:
						case GameStates.tilemap_battle_defend:
							ObjectManager.Instance.SetPoolMinimumSize(unit.AttackEffectName, 5);
							break;
						}
					}
				}
				unit.InitializeUnitHalo();
				// Each ability is matched by ID against the ability list for the instance's level;
				// an unmatched ID is logged and gets default data.
				for (int i = 0; i < unit.Abilities.Length; i++)
				{
					UnitAbilityTemplate unitAbilityTemplate = null;
					List<UnitAbilityTemplate> abilities = unitInstance.template.GetAttrsByLevel(unitInstance.level).abilities;
					for (int j = 0; j < abilities.Count; j++)
					{
						if (abilities[j].Id == unit.Abilities[i].ID)
						{
							unitAbilityTemplate = abilities[j];
							break;
						}
					}
					if (unitAbilityTemplate != null)
					{
						unit.Abilities[i].AssignData(unitAbilityTemplate);
					}
					else
					{
						Debug.LogError("Could not find data for ability: " + unit.Abilities[i].ID);
						unit.Abilities[i].AssignDefaultData();
					}
				}
			}
			return unit;
		}

		private GameObject CreateObject(UnitTemplate template)
		{
			GameObject gameObject = null;
			// A template already cached reuses its prefab; otherwise it is loaded from Resources
			// by prefab name.
			if (!prototypes.TryGetValue(template, out gameObject))
			{
				gameObject = Resources.Load(template.prefab) as GameObject;
				if (gameObject != null)
				{
					prototypes.Add(template, gameObject);
				}
				else
				{
					Debug.LogError("Failed to load " + template.prefab);
				}
			}
			if (gameObject != null)
			{
				return UnityEngine.Object.Instantiate(gameObject);
			}
			return null;
		}

		public override IEnumerator PrimeUnitFactoryForRealm(Realm realm)
		{
			// The download queue is cleared, labelled with the faction, and filled with the bundle
			// of each unit prefab that has a known bundle name before any loading starts.
			IList<UnitInstance> unitInstances = realm.UnitManager.GetAllUnits();
			AssetManager.Instance.ClearDownloadQueue();
			AssetManager.Instance.SetDownloadQueueMessage(string.Format(Localization.Get("loadscreen.msg.downloadunit"), LanguageManager.GetFactionString(realm.faction)));
			string value;
			for (int j = 0; j < unitInstances.Count; j++)
			{
				if (AssetManager.Instance.PrefabNameToBundleName.TryGetValue(unitInstances[j].template.prefab, out value))
				{
					AssetManager.Instance.AddToDownloadQueue(value);
				}
			}
			// The realm counts as the attacker when it is the player's active realm.
			bool attacker = realm == PlayerDataManager.Instance.GetActiveRealm();
			for (int i = 0; i < unitInstances.Count; i++)
			{
				if (!prototypes.ContainsKey(unitInstances[i].template))
				{
					// When realm units are hidden, the attacking realm skips units housed in
					// bastion or guild_hall buildings, and any other realm loads only those units.
					// A skipped template stays uncached and is considered again for each later
					// unit.
					if (!QualityManager.ShouldShowRealmUnits())
					{
						if (attacker && realm.BuildingManager.FindBuilding(unitInstances[i].location).template.HasAnyTag(new string[2] { "bastion", "guild_hall" }))
						{
							continue;
						}
						if (!attacker && !realm.BuildingManager.FindBuilding(unitInstances[i].location).template.HasAnyTag(new string[2] { "bastion", "guild_hall" }))
						{
							continue;
						}
					}
					// Each uncached template is loaded by bundle, with AddToPrototypes as callback
					// and the template as its state; the loader is stepped and yielded inline.
					Tuple<string, AssetManager.PrefabDownloadFinished, object> attributes = new Tuple<string, AssetManager.PrefabDownloadFinished, object>(unitInstances[i].template.prefab, AddToPrototypes, unitInstances[i].template);
					IEnumerator loader = AssetManager.Instance.LoadPrefabBundle(attributes);
					while (loader.MoveNext())
					{
						yield return loader.Current;
					}
				}
			}
			AssetManager.Instance.ClearDownloadQueue();
		}

		/// <summary>
		/// Loads an explicit template list the same way, skipping null entries and templates
		/// already cached.
		/// </summary>
		public override IEnumerator PrimeUnitFactory(IList<UnitTemplate> templates)
		{
			for (int i = 0; i < templates.Count; i++)
			{
				if (templates[i] != null && !prototypes.ContainsKey(templates[i]))
				{
					Tuple<string, AssetManager.PrefabDownloadFinished, object> attributes = new Tuple<string, AssetManager.PrefabDownloadFinished, object>(templates[i].prefab, AddToPrototypes, templates[i]);
					IEnumerator loader = AssetManager.Instance.LoadPrefabBundle(attributes);
					while (loader.MoveNext())
					{
						yield return loader.Current;
					}
				}
			}
		}

		/// <summary>
		/// When several callbacks arrive for one template, the first object is kept.
		/// </summary>
		private void AddToPrototypes(GameObject obj, object template)
		{
			if (!prototypes.ContainsKey(template as UnitTemplate))
			{
				prototypes.Add(template as UnitTemplate, obj);
			}
		}
	}
}
