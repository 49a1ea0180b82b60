/*
 * Stores and reads taunt data on taunt buildings through string-keyed entries in each building's
 * Attributes, and chooses the building that a new taunt goes on. The two setters write the
 * taunter's realm id, the name and a server-time timestamp, plus either a custom text or a
 * localization key, blanking the other field. The getters read those entries back.
 * CreateTauntBuildingOrGetOldest reuses the oldest taunt building once a realm holds the cap;
 * otherwise it makes one from an unused template and places it by spiralling out from the
 * stronghold. ShowTauntMessage opens the receive dialog in the base-building state and can remove
 * the building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using GarleVel.Realm;

namespace GameData
{
    public class TauntMessageHelper
    {
        /// <summary>
        /// Cap checked by CanFitTauntBuilding: with 3 taunt buildings a new one fits, with 4 it
        /// does not.
        /// </summary>
        private const int MAX_TAUNT_BUILDINGS = 4;

        /// <summary>
        /// Attribute keys shared by the setters and getters; changing one makes earlier stored
        /// values unreadable under the new key.
        /// </summary>
        private const string TAUNTER_REALM_ID = "tntRId";
        private const string TAUNTER_NAME = "tntName";
        private const string TIMESTAMP = "tntTime";
        private const string LOC_KEY = "tntLocKey";
        private const string CUSTOM_MESSAGE = "tntMsg";

        private const string TAUNT_BUILDING_TAG = "taunt_building";
        private const string STRONGHOLD_TAG = "stronghold";

        /// <summary>
        /// On a building without the taunt tag it only logs and writes nothing. The timestamp is
        /// the current UTC time converted to server milliseconds, which GetTauntTime reads back.
        /// </summary>
        public static void SetCustomTauntMessage(BuildingInstance building, string taunterPlayerName, string taunterRealmId, string customMessage)
        {
            if (!building.template.HasTag(TAUNT_BUILDING_TAG))
            {
                Debug.Log("Not a Taunt Building.");
                return;
            }

            building.Attributes[TAUNTER_REALM_ID] = taunterRealmId;
            building.Attributes[TAUNTER_NAME] = taunterPlayerName;
            building.Attributes[TIMESTAMP] = ServerTime.LocalTimeToServerMs(System.DateTime.UtcNow);
            building.Attributes[CUSTOM_MESSAGE] = customMessage;
            building.Attributes[LOC_KEY] = string.Empty;
        }

        public static void SetPredefinedTauntMessage(BuildingInstance building, string taunterPlayerName, string taunterRealmId, string localizationKey)
        {
            if (!building.template.HasTag(TAUNT_BUILDING_TAG))
            {
                Debug.Log("Not a Taunt Building.");
                return;
            }

            building.Attributes[TAUNTER_REALM_ID] = taunterRealmId;
            building.Attributes[TAUNTER_NAME] = taunterPlayerName;
            building.Attributes[TIMESTAMP] = ServerTime.LocalTimeToServerMs(System.DateTime.UtcNow);
            building.Attributes[LOC_KEY] = localizationKey;
            // Blanking the custom text is required because GetTauntMessage returns any non-empty
            // custom message before it looks at the key.
            building.Attributes[CUSTOM_MESSAGE] = string.Empty;
        }

        /// <summary>
        /// Getters only warn on an untagged building and still read its attributes. Order: custom
        /// text, then the localized key, then the first predefined key from Tweakables.
        /// </summary>
        public static string GetTauntMessage(BuildingInstance building)
        {
            if (!building.template.HasTag(TAUNT_BUILDING_TAG))
                Debug.LogWarning("Not a Taunt Building.");

            string message = building.Attributes.GetString(CUSTOM_MESSAGE, string.Empty);
            
            if (!string.IsNullOrEmpty(message))
            {
                return message;
            }

            string locKey = building.Attributes.GetString(LOC_KEY, string.Empty);
            if (!string.IsNullOrEmpty(locKey))
            {
                message = LanguageManager.TryAndGetLocString(locKey);

                // A lookup that returns the key itself is treated as a missing translation, so the
                // fallback below is used.
                if (!string.IsNullOrEmpty(message) && !message.Equals(locKey))
                {
                    return message;
                }
            }

            // For safety, if a realm tries to set a custom, nonexistent message, give them a different one
            Debug.LogWarning("No taunt message available. Using default predefined message.");
            // Falls back to index 0 of the predefined keys, so that list needs at least one entry.
            locKey = Singleton<Tweakables>.Instance.Taunts.predefinedMessageLocalizationKeys[0];
            return LanguageManager.TryAndGetLocString(locKey);
        }

        public static System.DateTime GetTauntTime(BuildingInstance building)
        {
            if (!building.template.HasTag(TAUNT_BUILDING_TAG))
                Debug.LogWarning("Not a Taunt Building.");
            
            // -1 marks a missing timestamp; callers then get DateTime.MinValue.
            long tauntTimeMs = building.Attributes.GetLong(TIMESTAMP, -1);

            if (tauntTimeMs == -1)
            {
                Debug.LogError("Could not get timestamp");
                return System.DateTime.MinValue;
            }

            return ServerTime.ParseServerTime(tauntTimeMs);
        }

        public static string GetTaunterName(BuildingInstance building)
        {
            if (!building.template.HasTag(TAUNT_BUILDING_TAG))
                Debug.LogWarning("Not a Taunt Building.");

            // On a missing entry it logs an error and returns the empty string rather than null.
            string name = building.Attributes.GetString(TAUNTER_NAME, string.Empty);

            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("Could not get taunter's name");
            }

            return name;
        }

        public static string GetTaunterRealmId(BuildingInstance building)
        {
            if (!building.template.HasTag(TAUNT_BUILDING_TAG))
                Debug.LogWarning("Not a Taunt Building.");

            string id = building.Attributes.GetString(TAUNTER_REALM_ID, string.Empty);

            if (string.IsNullOrEmpty(id))
            {
                Debug.LogError("Could not get taunter's Realm ID");
            }

            return id;
        }

        public static bool CanFitTauntBuilding(Realm realm)
        {
            List<BuildingInstance> allTauntBuildings = realm.BuildingManager.FindAllBuildingsByTag(TAUNT_BUILDING_TAG);
            return allTauntBuildings.Count < MAX_TAUNT_BUILDINGS;
        }

        public static bool ContainsTauntBuilding(Realm realm)
        {
            List<BuildingInstance> allTauntBuildings = realm.BuildingManager.FindAllBuildingsByTag(TAUNT_BUILDING_TAG);
            return allTauntBuildings.Count > 0;
        }

        /// <summary>
        /// Reached cap means reuse, not create. With 4 taunt buildings, canFit is false, so the
        /// oldest is returned. With 2, a new instance is built and positioned, and the existing
        /// ones are left untouched.
        /// </summary>
        public static BuildingInstance CreateTauntBuildingOrGetOldest(Realm realm)
        {
            bool canFit = CanFitTauntBuilding(realm);
            bool hasTaunt = ContainsTauntBuilding(realm);

            if (!canFit && !hasTaunt)
            {
                Debug.LogError("No room for new taunt building, and no existing taunt buildings available. ");
                return null;
            }

            List<BuildingInstance> allTauntBuildings = realm.BuildingManager.FindAllBuildingsByTag(TAUNT_BUILDING_TAG);

            // Get Oldest
            if (allTauntBuildings.Count > 0 && !canFit)
            {
                // Ascending sort by taunt time puts the earliest taunt at index 0.
                allTauntBuildings.Sort((a, b) => a.GetTauntTime().CompareTo(b.GetTauntTime()));

                return allTauntBuildings[0];
            }

            // Create New
            List<BuildingTemplate> availableTemplates = ResourceManager.Instance.TemplateDatabase.LookupAllBuildings(realm.faction, new string[] { TAUNT_BUILDING_TAG });
            // Drops templates already used by this realm's taunt buildings but stops when one is
            // left. With 3 templates and 3 buildings using them, 1 template stays in the list.
            for (int i = 0; i < allTauntBuildings.Count; i++)
            {
                if (availableTemplates.Count <= 1)
                    break;

                availableTemplates.Remove(allTauntBuildings[i].template);
            }

            // Unity's integer Random.Range excludes the upper bound, so every remaining template
            // can be picked.
            BuildingTemplate template = availableTemplates[UnityEngine.Random.Range(0, availableTemplates.Count)];
            BuildingInstance building = new BuildingInstance(template, 1);
            SetPositionNearestToStronghold(realm, building);

            return building;
        }

        /// <summary>
        /// Casting truncates the float coordinates toward zero.
        /// </summary>
        private static void PutBuildingAtPosition(BuildingInstance b, Vector2 pos)
        {
            b.mapTilePosX = (int)pos.x;
            b.mapTilePosY = (int)pos.y;
        }

        /// <summary>
        /// Rejects anchors outside 0 to tileNumber minus 6 on either axis. The footprint then runs
        /// left and down from the anchor, widened by padding on both sides. With x=10, width=3 and
        /// padding=1, columns 11 down to 7 are checked. Any cell outside the deployment mask or
        /// holding a building fails the test.
        /// </summary>
        private static bool PositionAvailable(Vector2 pos, int width, int height, int padding = 0)
        {
            int x = (int)pos.x;
            int y = (int)pos.y;

            if (x < 0 || y < 0 || x > TileMap.Instance.tileNumberX - 6 || y > TileMap.Instance.tileNumberY - 6)
            {
                return false;
            }

            for (int i = x + padding; i >= x - (width - 1) - padding; i--)
            {
                for (int j = y + padding; j >= y - (height - 1) - padding; j--)
                {
                    if (
                        !TileMap.Instance.DeploymentMask.IsInBounds(i, j)
                        || TileMap.Instance.DeploymentMask.ContainsBuilding(i, j)
                        )
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Walks a square spiral in steps of 2 tiles from the stronghold's TileMapTempLoc. Ring n
        /// moves n steps along x, then n steps along y, and the directions flip each ring. Ring 1
        /// goes +2 x and -2 y. Ring 2 goes -2 x twice and +2 y twice. The first free anchor wins;
        /// after 45 rings it returns false without placing.
        /// </summary>
        private static bool SetPositionNearestToStronghold(Realm realm, BuildingInstance buildingInst)
        {
            BuildingInstance stronghold = realm.BuildingManager.FindFirstBuildingByTag(STRONGHOLD_TAG);

            Vector2 pos = new Vector2(stronghold.buildingTile.TileMapTempLoc.x,
                stronghold.buildingTile.TileMapTempLoc.y);

            // Tweakables sizes are in building-grid cells; multiplying by the snap size gives tile
            // counts for PositionAvailable.
            int buildingTileSizeX = Singleton<Tweakables>.Instance.Taunts.tauntBuildingTileSizeX * TileMap.Instance.buildingGridSnapSize;
            int buildingTileSizeY = Singleton<Tweakables>.Instance.Taunts.tauntBuildingTileSizeY * TileMap.Instance.buildingGridSnapSize;
            int tilePadding = Singleton<Tweakables>.Instance.Taunts.tauntBuildingTilePadding * TileMap.Instance.buildingGridSnapSize;

            int MAX_SPIRAL = 46;
            bool current = true;

            for (int spiral = 1; spiral < MAX_SPIRAL; spiral++)
            {
                float delta = current ? 2 : -2;

                for (int i = 0; i < spiral; i++)
                {
                    pos.x += delta;

                    Vector2 tilePos = TileMap.Instance.GetBuildingTileLocationFromWorldPos(TileMap.Instance.GetWorldPosFromTileLoc(pos));
                    // Converts to a building-grid cell: with tilePos.x 9 and snap size 2, (9-1)/2
                    // gives column 4.
                    int x = (int)((tilePos.x - 1) / TileMap.Instance.buildingGridSnapSize);
                    int y = (int)((tilePos.y - 1) / TileMap.Instance.buildingGridSnapSize);
                    tilePos = new Vector2(x, y);

                    // Availability is tested at the tile anchor pos, while the building is stored
                    // at the converted grid cell.
                    if (PositionAvailable(pos, buildingTileSizeX, buildingTileSizeY, tilePadding))
                    {
                        PutBuildingAtPosition(buildingInst, tilePos);
                        return true;
                    }
                }

                delta = current ? -2 : 2;

                for (int i = 0; i < spiral; i++)
                {
                    // Same conversion and test as the x leg, moving along y in the direction
                    // opposite to this ring's x direction.
                    pos.y += delta;

                    Vector2 tilePos = TileMap.Instance.GetBuildingTileLocationFromWorldPos(TileMap.Instance.GetWorldPosFromTileLoc(pos));
                    int x = (int)((tilePos.x - 1) / TileMap.Instance.buildingGridSnapSize);
                    int y = (int)((tilePos.y - 1) / TileMap.Instance.buildingGridSnapSize);
                    tilePos = new Vector2(x, y);

                    if (PositionAvailable(pos, buildingTileSizeX, buildingTileSizeY, tilePadding))
                    {
                        PutBuildingAtPosition(buildingInst, tilePos);
                        return true;
                    }
                }

                current = !current;
            }

            return false;
        }

        /// <summary>
        /// Outside the tilemap_base_building state it returns before anything else, so the building
        /// is not removed there either.
        /// </summary>
        public static void ShowTauntMessage(BuildingInstance building, bool removeBuilding)
        {
            if (Singleton<GameManager>.Instance.CurrentState != GameStates.tilemap_base_building)
            {
                return;
            }

            RealmViewHUDManager HUDMgr = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();

            // Setup runs only when the panel transition reports success. Removal below does not
            // depend on the dialog having opened.
            if (HUDMgr.Transition(RealmViewHUDManager.Panels.ReceiveTauntDialog, RealmViewHUDManager.PanelActions.Show, true))
            {
                TauntReceiveDialog dialog = (TauntReceiveDialog)HUDMgr.GetPanel(RealmViewHUDManager.Panels.ReceiveTauntDialog);
                dialog.Setup(building);
            }

            if (removeBuilding)
            {
                building.buildingTile.RemoveBuilding();
            }
        }
    }
}
