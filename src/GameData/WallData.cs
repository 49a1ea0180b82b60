/*
 * Stores the realm's wall buildings and converts them to and from a nested dictionary. Each
 * template name maps to level strings, and each level string maps to '|'-joined "x,y" entries,
 * where a trailing ",d" marks a heavily damaged wall. Walls come either from decoded data or from
 * LoadWithWallInstances filtering a building list. Encode regroups the held instances by template
 * and level.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

namespace GameData {
    public class WallData : DictionaryEncodable {
        private IList<BuildingInstance> wallInstances = new ELNERO_List<BuildingInstance>();
        /// <summary>
        /// Counter for the IDs given to decoded walls ("wall1", "wall2" and so on), counted per
        /// WallData object in load order.
        /// </summary>
        private int wallIdSequence = 1;

        public WallData() {
        }

        /// <summary>
        /// Templates the database cannot find are logged and skipped. Level keys must parse as
        /// integers, and empty entries between '|' are ignored.
        /// </summary>
        public WallData(IDictionary<string, object> data) {
            foreach (string templateName in data.Keys) {
                BuildingTemplate template = ResourceManager.Instance.TemplateDatabase.LookupBuilding(templateName);
                if (template == null) {
                    Debug.Log("Unknown building template found in wall data: " + templateName);
                    continue;
                }
                IDictionary<string, object> dLevel = data[templateName] as IDictionary<string, object>;
                foreach (string level in dLevel.Keys) {
                    int l = int.Parse(level);
                    string liData = (string)dLevel[level];
                    string[] li = liData.Split('|');

                    for (int i = 0; i < li.Length; ++i) {
                        if (string.IsNullOrEmpty(li[i])) {
                            continue;
                        }
                        BuildingInstance wall = CreateWallFromString(template, l, li[i]);
                        wallInstances.Add(wall);
                    }
                }
            }
        }

        string CreateEncodedWallString(BuildingInstance bi) {
            // Marks a wall as damaged only when damage exceeds half its max HP rounded up. With
            // 101 max HP the threshold is 51, so 52 damage writes "d" and 51 does not.
            if (bi.damageTaken > Mathf.CeilToInt(bi.CurrentMaxHP() * 0.5f)) {
                return string.Format("{0},{1},{2}", bi.mapTilePosX, bi.mapTilePosY, "d");
            }
            return string.Format("{0},{1}", bi.mapTilePosX, bi.mapTilePosY);
        }

        BuildingInstance CreateWallFromString(BuildingTemplate template, int level, string data) {
            BuildingInstance bi = new BuildingInstance(template, level);
            bi.id = string.Format("wall{0}", wallIdSequence++);
            string[] vals = data.Split(',');
            bi.mapTilePosX = int.Parse(vals[0]);
            bi.mapTilePosY = int.Parse(vals[1]);
            // The exact damage is not kept: a "d" wall comes back with damage equal to its full
            // max HP.
            if (vals.Length > 2 && vals[2].Equals("d")) {
                bi.damageTaken = bi.CurrentMaxHP();
            }
            return bi;
        }

        public IDictionary<string, object> Encode() {
            IDictionary<string, object> data = new Dictionary<string, object>();
            for (int i = 0; i < wallInstances.Count; ++i) {
                BuildingInstance bi = wallInstances[i];
                IDictionary<string, string> dLevel = null;
                // The stored values are Dictionary<string,string>, so the as-cast for later walls
                // of the same template finds the same map.
                if (!data.ContainsKey(bi.templateId)) {
                    dLevel = new Dictionary<string, string>();
                    data[bi.templateId] = dLevel;
                } else {
                    dLevel = data[bi.templateId] as Dictionary<string, string>;
                }
                string result = bi.level.ToString();
                string encodedLocationString;
                if (!dLevel.TryGetValue(result, out encodedLocationString)) {
                    encodedLocationString = CreateEncodedWallString(bi);
                } else {
                    // Walls with the same template and level are appended in list order, giving
                    // for example "2,3|4,3,d".
                    encodedLocationString = string.Format("{0}|{1}", encodedLocationString, CreateEncodedWallString(bi));
                }
                dLevel[result] = encodedLocationString;
            }
            return data;
        }

        /// <summary>
        /// Adds to the walls already held; call Clear first to replace them instead of adding.
        /// </summary>
        public void LoadWithWallInstances(IList<BuildingInstance> buildings) {
            for (int i = 0; i < buildings.Count; ++i) {
                if (buildings[i].IsWall()) {
                    wallInstances.Add(buildings[i]);
                }
            }
        }

        /// <summary>
        /// Returns the held list itself, so any change the caller makes also changes this WallData.
        /// </summary>
        public IList<BuildingInstance> GetWallInstances() {
            return wallInstances;
        }

        public void Clear() {
            wallInstances.Clear();
        }
    }
}
