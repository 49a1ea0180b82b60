/*
 * Builds a lookup of plain item templates, keyed like the entries of the incoming dictionary, then
 * answers lookups by id and lists all keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameData;

namespace GameData
{
    public class SCTemplateDatabase
    {
        IDictionary<string, RealmItemTemplate> templateMap;

        public SCTemplateDatabase(IDictionary<string, object> initialData)
        {
            this.templateMap = new Dictionary<string, RealmItemTemplate>();
            // Each value is cast to Dictionary before construction; keys cannot repeat because the
            // source is itself a dictionary.
            foreach (KeyValuePair<string, object> entry in initialData)
            {
                RealmItemTemplate valCopy = createFromObject(entry.Value as Dictionary<string, object>);
                this.templateMap.Add(entry.Key, valCopy);
            }
        }

        RealmItemTemplate createFromObject(Dictionary<string, object> data)
        {
            RealmItemTemplate template = new RealmItemTemplate(data);
            return template;
        }

        /// <summary>
        /// Returns null rather than throwing when the id is unknown.
        /// </summary>
        public RealmItemTemplate LookupSCTemplateByID(string id)
        {
            if (this.templateMap.ContainsKey(id))
            {
                return this.templateMap[id];
            }
            return null;
        }

        /// <summary>
        /// The returned collection is the map's live key view.
        /// </summary>
        public ICollection<string> GetAllSCKeys()
        {
            return this.templateMap.Keys;
        }
    }
}
