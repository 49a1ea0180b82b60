/*
 * Builds building game objects from building instances, either by cloning a cached inactive
 * prototype or by fetching a prefab from ObjectManager, then sets up sprites, layers, animator,
 * abilities and tile data. PrimeFactoryForRealm fills the prototype cache from a realm's building
 * manifest. It also generates the sprite collections those prototypes need, swaps them in and
 * queues the matching bundles for download. CreateBuilding reads the shared isPriming flag, so
 * sprite collection refreshes are skipped while priming runs. ClearFactory destroys and forgets
 * every prototype; it must run before priming again, because the caches use Dictionary.Add, which
 * throws on a key already present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using GarleVel.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GameData
{
	public class BuildingFactoryTk2d : BuildingFactory
	{
		/// <summary>
		/// Counter behind getInstanceID; it only grows, so each returned ID differs for the
		/// lifetime of this component.
		/// </summary>
		private int instanceCounter;

		/// <summary>
		/// Per-phase times of CreateBuilding, recorded under objectMgr, setupTile, animator,
		/// basement, shadows and initTile. One stopwatch is restarted after each phase, so each
		/// label gets only its own span.
		/// </summary>
		public CodeTimingData TimingData = new CodeTimingData();

		/// <summary>
		/// Inactive prototype buildings keyed by template and level, filled by
		/// PrimeFactoryForRealm. On a hit, CreateBuilding clones from here and copies the
		/// prototype's default state.
		/// </summary>
		private Dictionary<BuildingManifestKey, Building> realmPrototypes = new Dictionary<BuildingManifestKey, Building>();

		/// <summary>
		/// Next-level prototypes, built only to collect the sprite names of upgrades; their objects
		/// are destroyed once those collections are generated.
		/// </summary>
		private Dictionary<BuildingManifestKey, Building> realmUpgradePrototypes = new Dictionary<BuildingManifestKey, Building>();

		/// <summary>
		/// True while PrimeFactoryForRealm runs. It tells CreateBuilding to skip
		/// RefreshSpriteCollections, because priming swaps in freshly built collections itself.
		/// </summary>
		private bool isPriming;

		/// <summary>
		/// Increments the counter and pads it to at least four digits: the 7th call gives "0007",
		/// and the 12345th gives "12345", since PadLeft never truncates.
		/// </summary>
		private string getInstanceID()
		{
			instanceCounter++;
			return instanceCounter.ToString().PadLeft(4, '0');
		}

		/// <summary>
		/// Returns null when the instance or its template is null; the animator check at the end
		/// is then skipped.
		/// </summary>
		public override Building CreateBuilding(BuildingInstance buildingInstance)
		{
			Transform transform = null;
			Building building = null;
			Building result = null;
			if (buildingInstance != null && buildingInstance.template != null)
			{
				// The key pairs template with level, so each level of a template has its own
				// prototype.
				BuildingManifestKey key = new BuildingManifestKey();
				key.template = buildingInstance.template;
				key.level = buildingInstance.level;
				Stopwatch stopwatch = Stopwatch.StartNew();
				// On a hit the prototype is cloned and activated, since prototypes are stored
				// inactive. The clone's default state is later copied from the prototype rather
				// than rebuilt.
				if (realmPrototypes.TryGetValue(key, out building))
				{
					transform = UnityEngine.Object.Instantiate(building.gameObject).transform;
					transform.gameObject.SetActive(true);
				}
				else
				{
					// Reached when no prototype exists for the key, which includes every call
					// PrimeFactoryForRealm makes while building the prototypes themselves.
					if (buildingInstance.template.prefab == "EmptyBuilding")
					{
						Debug.LogWarning(string.Format("{0} does not have a prefab set.", buildingInstance.template.id));
					}
					// A prefab that cannot be loaded is logged and replaced by the wall prefab, so
					// a building is still produced.
					GameObject @object = ObjectManager.Instance.GetObject(buildingInstance.template.prefab);
					if (@object == null)
					{
						Debug.LogError(string.Format("Could not load building {0}. Using wall prefab...", buildingInstance.template.id));
						@object = ObjectManager.Instance.GetObject("building_wall");
					}
					transform = @object.transform;
				}
				TimingData.recordAndRestartStopwatch("objectMgr", stopwatch);
				if (transform != null)
				{
					// Rotation and position are reset, then the object is reparented under the
					// tile map's building parent with a zero local position.
					transform.rotation = Quaternion.identity;
					transform.position = Vector3.zero;
					if (TileMap.Instance != null)
					{
						transform.parent = TileMap.Instance.ParentBuildings;
						transform.localPosition = Vector3.zero;
					}
					// Includes inactive children. For each AlternateAnimation whose state list
					// holds the current game state, its library replaces the sprite animator's;
					// the inner break stops at the first match.
					AlternateAnimation[] componentsInChildren = transform.GetComponentsInChildren<AlternateAnimation>(true);
					for (int i = 0; i < componentsInChildren.Length; i++)
					{
						for (int j = 0; j < componentsInChildren[i].States.Length; j++)
						{
							if (componentsInChildren[i].States[j] == GameManager.Instance.CurrentState)
							{
								componentsInChildren[i].GetComponent<tk2dSpriteAnimator>().Library = componentsInChildren[i].Anim;
								break;
							}
						}
					}
					result = transform.gameObject.GetComponent<Building>();
					if (result != null)
					{
						// Ids longer than eight characters are cut to their first and last four:
						// "abcdefghij" becomes "abcdghij", naming the object
						// "templateId.abcdghij". Shorter ids are used whole.
						string text = buildingInstance.id;
						if (text.Length > 8)
						{
							text = buildingInstance.id.Substring(0, 4);
							text += buildingInstance.id.Substring(buildingInstance.id.Length - 4);
						}
						result.gameObject.name = string.Format("{0}.{1}", buildingInstance.template.id, text);
						result.buildingTileStartPosX = buildingInstance.mapTilePosX;
						result.buildingTileStartPosY = buildingInstance.mapTilePosY;
						result.isGroundItem = true;
						result.Data = buildingInstance;
						// building is non-null only on a prototype hit, so clones copy its default
						// state while fresh objects compute their own.
						if (building != null)
						{
							result.CopyDefaultState(building);
						}
						else
						{
							result.SetDefaultState();
						}
						TimingData.recordAndRestartStopwatch("setupTile", stopwatch);
						// An existing BuildingAnimator is reused, as on a cloned prototype;
						// otherwise one is added. Without a MySprite none is added, and the check
						// at the end logs an error.
						if (result.MySprite != null)
						{
							tk2dSprite tk2dSprite = (tk2dSprite)result.MySprite.SpriteObj;
							tk2dSprite.SortingOrder = 0;
							BuildingAnimator buildingAnimator = result.GetComponent<BuildingAnimator>();
							if (buildingAnimator == null)
							{
								buildingAnimator = result.gameObject.AddComponent<BuildingAnimator>();
							}
							buildingAnimator.animator = result.MySprite.GetComponent<ELNERO_SpriteAnimator>();
							buildingAnimator.buildingId = result.Data.template.id;
						}
						TimingData.recordAndRestartStopwatch("animator", stopwatch);
						// The basement sprite goes on the basement layer. Unless its current
						// sprite name contains "empty", it is replaced by an extra base-map sprite
						// chosen by the building's tile size; a negative index means none is set.
						if (result.BasementSprite != null)
						{
							tk2dSprite tk2dSprite2 = (tk2dSprite)result.BasementSprite.SpriteObj;
							if (tk2dSprite2 != null)
							{
								tk2dSprite2.gameObject.layer = basementLayer;
								tk2dSprite2.SortingOrder = (int)DrawOrderings.BUILDING_BASEMENT;
								if (tk2dSprite2.CurrentSprite != null && !tk2dSprite2.CurrentSprite.name.Contains("empty") && TileMap.Exists())
								{
									BaseMap baseMap = TileMap.Instance.baseMap;
									if (baseMap != null)
									{
										int spriteForBasementTile = baseMap.data.GetSpriteForBasementTile(result.TileSizeX, result.TileSizeY);
										if (spriteForBasementTile >= 0)
										{
											tk2dSprite2.SetSprite(baseMap.data.extraSprites, spriteForBasementTile);
											// Extra sprite textures are reloaded once per base
											// map; the flag stops later buildings from repeating
											// it.
											if (!baseMap.extraSpriteTexturesReloaded)
											{
												tk2dSprite2.ReloadTextures();
												baseMap.extraSpriteTexturesReloaded = true;
											}
										}
									}
								}
							}
						}
						TimingData.recordAndRestartStopwatch("basement", stopwatch);
						// Shadow sprites share the basement layer but use the shadow draw order.
						if (result.ShadowSprite != null)
						{
							tk2dSprite tk2dSprite3 = (tk2dSprite)result.ShadowSprite.SpriteObj;
							if (tk2dSprite3 != null)
							{
								tk2dSprite3.gameObject.layer = basementLayer;
								tk2dSprite3.SortingOrder = (int)DrawOrderings.BUILDING_SHADOW;
							}
							ELNERO_Sprite[] componentsInChildren2 = tk2dSprite3.gameObject.GetComponentsInChildren<ELNERO_Sprite>();
							foreach (ELNERO_Sprite sprite in componentsInChildren2)
							{
								if (sprite != null)
								{
									tk2dSprite3 = (tk2dSprite)result.ShadowSprite.SpriteObj;
									if (tk2dSprite3 != null)
									{
										tk2dSprite3.gameObject.layer = basementLayer;
										tk2dSprite3.SortingOrder = (int)DrawOrderings.BUILDING_SHADOW;
									}
								}
							}
						}
						TimingData.recordAndRestartStopwatch("shadows", stopwatch);
						// The factory's debug flags are copied onto each building before InitTile
						// runs.
						result.showDebugFootprint = showDebugFootprint;
						result.showDebugPerimeter = showDebugPerimeter;
						result.InitTile();
						TimingData.recordAndRestartStopwatch("initTile", stopwatch);
						// Links the instance to its tile and copies the base size back onto the
						// instance after InitTile.
						buildingInstance.buildingTile = result;
						buildingInstance.TileBaseSizeX = result.TileBaseSizeX;
						buildingInstance.TileBaseSizeY = result.TileBaseSizeY;
						BuildingSpriteCollectionManager component = transform.GetComponent<BuildingSpriteCollectionManager>();
						// Skipped during priming, since PrimeFactoryForRealm swaps collections on
						// each prototype after building them.
						if (!isPriming && component != null)
						{
							component.RefreshSpriteCollections(false);
						}
					}
				}
				// Runs only when result is non-null. Each ability component is matched by ID to
				// the ability data for the instance's level; an unmatched ID is logged and given
				// default data.
				for (int l = 0; result != null && l < result.Abilities.Length; l++)
				{
					BuildingAbilityTemplate buildingAbilityTemplate = null;
					List<BuildingAbilityTemplate> abilities = buildingInstance.template.GetAttrsByLevel(buildingInstance.level).abilities;
					for (int n = 0; n < abilities.Count; n++)
					{
						if (abilities[n].Id == result.Abilities[l].ID)
						{
							buildingAbilityTemplate = abilities[n];
							break;
						}
					}
					if (buildingAbilityTemplate != null)
					{
						result.Abilities[l].AssignData(buildingAbilityTemplate);
					}
					else
					{
						Debug.LogError("Could not find data for ability: " + result.Abilities[l].ID);
						result.Abilities[l].AssignDefaultData();
					}
				}
			}
			// A building without a BuildingAnimator here is logged as an error but still returned.
			BuildingAnimator component2 = (result != null) ? result.GetComponent<BuildingAnimator>() : null;
			if (result != null && component2 == null)
			{
				Debug.LogError("BuildingFactoryTk2d.CreateBuilding: " + result.GetName() + " created with null animator");
			}
			return result;
		}

		public override IEnumerator PrimeFactoryForRealm(RealmInstance realm)
		{
			// Set for the whole coroutine so CreateBuilding skips sprite-collection refreshes; it
			// is cleared only if the coroutine runs to its end.
			isPriming = true;
			// Only the manifest keys are used; the int values are ignored. Each key gets one
			// prototype, which is deactivated, renamed with a suffix and parented under the
			// factory.
			Dictionary<BuildingManifestKey, int> manifest = realm.GetBuildingManifest();
			foreach (KeyValuePair<BuildingManifestKey, int> kvp in manifest)
			{
				BuildingInstance inst = new BuildingInstance(kvp.Key.template, kvp.Key.level);
				Building b = CreateBuilding(inst);
				b.gameObject.SetActive(false);
				b.gameObject.name += "Factory Prototype";
				b.transform.parent = base.transform;
				realmPrototypes.Add(kvp.Key, b);
				// On high quality in base-building state, a prototype one level up is also built
				// for buildings below max level, unless a base prototype already exists for that
				// level.
				if (QualityManager.Level == QualityManager.QualityLevel.High && GameManager.Instance.CurrentState == GameStates.tilemap_base_building && !inst.IsMaxLevel)
				{
					BuildingManifestKey upKey = new BuildingManifestKey();
					upKey.template = inst.template;
					upKey.level = inst.level + 1;
					if (!realmPrototypes.ContainsKey(upKey))
					{
						BuildingInstance upgradedInst = new BuildingInstance(upKey.template, upKey.level);
						Building upB = CreateBuilding(upgradedInst);
						upB.gameObject.SetActive(false);
						upB.gameObject.name += "Factory Prototype";
						upB.transform.parent = base.transform;
						realmUpgradePrototypes.Add(upKey, upB);
					}
				}
			}
			// Swappable sprite names from all base prototypes go into one set, so a sprite shared
			// by several buildings appears once.
			HashSet<string> spriteNames = new HashSet<string>();
			foreach (KeyValuePair<BuildingManifestKey, Building> proto in realmPrototypes)
			{
				BuildingSpriteCollectionManager manager = proto.Value.gameObject.GetComponent<BuildingSpriteCollectionManager>();
				if (manager != null)
				{
					spriteNames.UnionWith(manager.GetSwappableSprites());
				}
			}
			HashSet<string> upgradedSpriteNames = new HashSet<string>();
			foreach (KeyValuePair<BuildingManifestKey, Building> proto in realmUpgradePrototypes)
			{
				BuildingSpriteCollectionManager manager = proto.Value.gameObject.GetComponent<BuildingSpriteCollectionManager>();
				if (manager != null)
				{
					upgradedSpriteNames.UnionWith(manager.GetSwappableSprites());
				}
			}
			// Leaves only upgrade-only names: a name used at both levels is dropped here and
			// loaded with the base set.
			upgradedSpriteNames.ExceptWith(spriteNames);
			ELNERO_SpriteInfo[] infos = new ELNERO_SpriteInfo[spriteNames.Count];
			int num = 0;
			foreach (string name in spriteNames)
			{
				infos[num++] = new ELNERO_SpriteInfo(name);
			}
			// Bundles are queued for the base builder's sprites and for the collection behind each
			// upgrade-only name. DemodifySpriteName splits a name into collection and sprite, and
			// names without a known bundle are skipped.
			AssetManager.Instance.SetDownloadQueueMessage(Localization.Get("loadscreen.msg.downloadbldg"));
			ELNERO_SpriteCollectionBuilder builder = ELNERO_SpriteCollectionBuilder.CreateBuilder(infos, null);
			IEnumerator builderAsync = builder.GenerateCollectionsAsync();
			for (int j = 0; j < builder.sprites.Length; j++)
			{
				AssetManager.Instance.AddToDownloadQueue(builder.sprites[j].bundleName);
			}
			using (HashSet<string>.Enumerator upgradedEnumerator = upgradedSpriteNames.GetEnumerator())
			{
				while (upgradedEnumerator.MoveNext())
				{
					string collectionName;
					string spriteName;
					AssetManager.DemodifySpriteName(upgradedEnumerator.Current, out collectionName, out spriteName);
					string value;
					if (AssetManager.CollectionToBundleName.TryGetValue(collectionName, out value))
					{
						AssetManager.Instance.AddToDownloadQueue(value);
					}
				}
			}
			// The builder coroutine is stepped here and each step is yielded, so the caller waits
			// on it frame by frame.
			while (builderAsync.MoveNext())
			{
				yield return builderAsync.Current;
			}
			tk2dSpriteCollectionData[] collections = builder.collections;
			// Each prototype gets the new collections and then has its default state reset, so
			// later clones copy the swapped sprites.
			foreach (KeyValuePair<BuildingManifestKey, Building> proto in realmPrototypes)
			{
				BuildingSpriteCollectionManager manager = proto.Value.gameObject.GetComponent<BuildingSpriteCollectionManager>();
				if (manager != null)
				{
					manager.SwapSpritesUsingCollections(collections);
				}
				proto.Value.SetDefaultState();
			}
			builder.Kill();
			// Collections for upgrade-only sprites are generated next. The upgrade prototypes
			// served only to gather those names and are destroyed here, while their dictionary
			// entries stay until ClearFactory.
			if (upgradedSpriteNames.Count > 0)
			{
				infos = new ELNERO_SpriteInfo[upgradedSpriteNames.Count];
				num = 0;
				foreach (string name in upgradedSpriteNames)
				{
					infos[num++] = new ELNERO_SpriteInfo(name);
				}
				builder = ELNERO_SpriteCollectionBuilder.CreateBuilder(infos, null);
				builderAsync = builder.GenerateCollectionsAsync();
				while (builderAsync.MoveNext())
				{
					yield return builderAsync.Current;
				}
				foreach (KeyValuePair<BuildingManifestKey, Building> proto in realmUpgradePrototypes)
				{
					UnityEngine.Object.Destroy(proto.Value.gameObject);
				}
				builder.Kill();
			}
			// In base-building state, the faction's base bundles are loaded before the queue is
			// cleared.
			if (GameManager.Instance.CurrentState == GameStates.tilemap_base_building)
			{
				IEnumerator baseLoader = AssetManager.Instance.LoadBaseBundlesForFaction(realm.faction);
				while (baseLoader.MoveNext())
				{
					yield return baseLoader.Current;
				}
			}
			AssetManager.Instance.ClearDownloadQueue();
			isPriming = false;
		}

		public override void ClearFactory()
		{
			// Destroys each prototype object still alive, then empties the dictionary, and does
			// the same for upgrade prototypes. Destroyed Unity objects compare equal to null, so
			// already destroyed entries are skipped.
			Dictionary<BuildingManifestKey, Building>.Enumerator enumerator = realmPrototypes.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<BuildingManifestKey, Building> current = enumerator.Current;
				if (current.Value != null)
				{
					KeyValuePair<BuildingManifestKey, Building> checkedEntry = enumerator.Current;
					if (checkedEntry.Value.gameObject != null)
					{
						KeyValuePair<BuildingManifestKey, Building> destroyedEntry = enumerator.Current;
						UnityEngine.Object.Destroy(destroyedEntry.Value.gameObject);
					}
				}
			}
			realmPrototypes.Clear();
			enumerator = realmUpgradePrototypes.GetEnumerator();
			while (enumerator.MoveNext())
			{
				KeyValuePair<BuildingManifestKey, Building> current = enumerator.Current;
				if (current.Value != null)
				{
					KeyValuePair<BuildingManifestKey, Building> checkedEntry = enumerator.Current;
					if (checkedEntry.Value.gameObject != null)
					{
						UnityEngine.Object.Destroy(enumerator.Current.Value.gameObject);
					}
				}
			}
			realmUpgradePrototypes.Clear();
		}

		/// <summary>
		/// Reloads textures on every sprite under the given transform, inactive children included.
		/// </summary>
		public void DirtyDirtyDirtyTouching(Transform building)
		{
			tk2dSprite[] componentsInChildren = building.gameObject.GetComponentsInChildren<tk2dSprite>(true);
			foreach (tk2dSprite tk2dSprite in componentsInChildren)
			{
				tk2dSprite.ReloadTextures();
			}
		}
	}
}
