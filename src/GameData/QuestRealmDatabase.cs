/*
 * Turns quest realm ids into live Realm objects. On the first request for an id it loads the
 * realm's JSON from Unity Resources, then caches the parsed RealmInstance for later calls. It also
 * derives a sequence id from the same id-to-filename table. Callers must fill
 * realmIdToFilenameMappings before any lookup; an id missing from it yields null from LookupRealm
 * and "undefined" from GetQuestRealmSequenceId.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;

using UnityEngine;

namespace GameData
{
    //Database for quest realms.
    public class QuestRealmDatabase
    {
        public IDictionary<string, string> realmIdToFilenameMappings = new Dictionary<string, string>();
        private IDictionary<string, RealmInstance> realms = new Dictionary<string, RealmInstance>();

        public QuestRealmDatabase()
        {

        }

        public GarleVel.Realm.Realm LookupRealm(string questRealmId, bool clone=true)
        {
            if (string.IsNullOrEmpty(questRealmId)) {
                return null;
            }

            //Load the realm if it isn't already loaded
            if (!realms.ContainsKey(questRealmId)) {
                //Look up json path string
                string path = null;
                if (!realmIdToFilenameMappings.TryGetValue(questRealmId, out path)) {
                    return null;
                }

                //Instantiate the realm
                var realmJsonFile = UnityEngine.Resources.Load<UnityEngine.TextAsset>(Path.GetFileNameWithoutExtension(path));
                if (realmJsonFile == null) {
                    return null;
                }

                var realmJson = Json.Deserialize(realmJsonFile.text) as IDictionary<string,object>;
                if (realmJson == null) {
                    return null;
                }

                var newRealm = new RealmInstance( realmJson, true );

                // The cache is keyed by the id parsed from the JSON, while the read below uses
                // questRealmId, so the two must match for the lookup to find the entry.
                realms[newRealm.id] = newRealm;
            }

            // Each call wraps the data in a new Realm: a Clone() of the cached data, or, with
            // clone false, the cached RealmInstance itself.
            var realmData = clone ? realms[questRealmId].Clone() : realms[questRealmId];
            var realm = new GarleVel.Realm.Realm();
            realm.initialize(realmData);

            return realm;
        }

        /// <summary>
        /// Splits the raw mapped path on '_'. "q12_a_dwa" gives "DWARVES_q12", an unknown third
        /// part gives "NONE_q12", two or four parts give "q12", and a path with no '_' is returned
        /// unchanged. The extension is not stripped here, so "q12_a_dwa.json" has the third part
        /// "dwa.json" and gives "NONE_q12".
        /// </summary>
        public string GetQuestRealmSequenceId(string questRealmId)
        {
            string path = null;
            if (realmIdToFilenameMappings.TryGetValue(questRealmId, out path)) {
                if (path.Contains("_")) {
                    string[] parts = path.Split ('_');
                    if(parts.Length==3) {
                        Faction faction = Faction.NONE;
                        if( parts[2].Equals("dwa", StringComparison.OrdinalIgnoreCase)) { faction = Faction.DWARVES; }
                        else if( parts[2].Equals("hum", StringComparison.OrdinalIgnoreCase)) { faction = Faction.HUMANS; }
                        else if( parts[2].Equals("teg", StringComparison.OrdinalIgnoreCase)) { faction = Faction.TEGU;}
                        return faction.ToString()+"_"+parts[0];
                    }
                    else {
                        return parts[0];
                    }
                }

                return path;
            }
            return "undefined";
        }
    }
}
