/*
 * Represents one node on the quest map, built from a server dictionary. The constructor reads the
 * id, type and grid position, scales the position into a 10-unit local space, wraps the optional
 * attribute map and builds requirements through QuestRequirementsFactory. Then, depending on node
 * type, it creates either battle info or location info from a submap. NextNodes is filled from
 * outside and links this node to following nodes together with the requirement that joins them.
 * Localized title, description and intro dialog are resolved on demand from keys built from the
 * node id.
 */
using GarleVel.Utils;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace GameData
{
    
    public class QuestNodeTemplate
    {
        private const string P_ID = "id";
        private const string P_TYPE = "type";
        private const string P_X_POS = "x";
        private const string P_Y_POS = "y";
        private const string P_PLAYER_FACTION = "playerFaction";
        private const string P_ATTRIBUTES = "attrs";
        private const string P_REQUIREMENTS = "requirements";
        private const string P_BATTLEINFO = "battleInfo";
        private const string P_LOCATIONINFO = "locationInfo";

        /// <summary>
        /// Edge to a following node, paired with the completion requirement attached to it.
        /// </summary>
        public class QuestNodeLink
        {
            public QuestNodeTemplate node;
            public NodeCompleteQuestRequirement requirements;

            public QuestNodeLink(QuestNodeTemplate n, NodeCompleteQuestRequirement reqs)
            {
                node = n;
                requirements = reqs;
            }
        }

        private string id;
        private QuestNodeType type;
        private int x;
        private int y;
        private Faction playerFaction;
        private AttributeMap attrs;
        private IList<IQuestRequirement> requirements;
        private QuestBattleInfo battleInfo;
        private QuestLocationInfo locInfo;

        private Vector3 localPosition;
        private ELNERO_List<QuestNodeLink> nextNodes = new ELNERO_List<QuestNodeLink>(1);

        public QuestNodeTemplate()
        {

        }

        public QuestNodeTemplate(IDictionary<string, object> data)
        {
            id = DataAccessHelper.GetString(P_ID, data);
            type = DataAccessHelper.GetEnum<QuestNodeType>(P_TYPE, data);
            x = DataAccessHelper.GetInt(P_X_POS, data);
            y = DataAccessHelper.GetInt(P_Y_POS, data);

            // server just sends up 1024x1024 coordinates.  Map this to our 10x10 world space
            float xnorm = (x / 1024f) * 10.0f;
            // E.g. x = 512 gives (512 / 1024) * 10 = 5.0, so the range 0..1024 maps to 0..10.
            float ynorm = (y / 1024f) * 10.0f;

            localPosition.Set(xnorm, ynorm, 0);

            if (data.ContainsKey(P_ATTRIBUTES))
            {
                attrs = new AttributeMap(data[P_ATTRIBUTES] as IDictionary<string, object>);
            }
            else
            {
                // A missing attrs entry still yields an empty map, so the faction and submap reads
                // below run against it rather than against null.
                attrs = new AttributeMap();
            }
            
            // Nodes without an explicit player faction default to Faction.ALL.
            playerFaction = attrs.getEnum<Faction>(P_PLAYER_FACTION, Faction.ALL);

            if (data.ContainsKey(P_REQUIREMENTS))
            {
                requirements = QuestRequirementsFactory.CreateRequirements(data[P_REQUIREMENTS] as IList<object>);
            }
            else 
            {
                requirements = new ELNERO_List<IQuestRequirement>();
            }

            // Type reads the field parsed above, so this branch relies on the type having been
            // read first; other node types get neither battle nor location info, and both stay
            // null.
            if (Type == QuestNodeType.BATTLE || Type == QuestNodeType.SKIRMISH)
            {
                // Passes this node so that the battle info, and through it every dialog line, can
                // refer back to its owner.
                battleInfo = new QuestBattleInfo(id, attrs.GetSubMap(P_BATTLEINFO), this);
            }
            else if (Type == QuestNodeType.INFO)
            {
                locInfo = new QuestLocationInfo(id, attrs.GetSubMap(P_LOCATIONINFO));
            }
        }

        public string ID { get { return id; } }
        public QuestNodeType Type { get { return type; } }
        
        public int X { get { return x; } }
        public int Y { get { return y; } }
        public Faction PlayerFaction { get { return playerFaction; } }
        public AttributeMap Attributes { get { return attrs; } }
        public IList<IQuestRequirement> Requirements { get { return requirements; } }
        public QuestBattleInfo BattleInfo { get { return battleInfo; } }
        public QuestLocationInfo LocInfo { get { return locInfo; } }
        public Vector3 LocalPosition { get { return localPosition; } }
        public ELNERO_List<QuestNodeLink> NextNodes { get { return nextNodes; } set { nextNodes = value; } }

        public string LocalizedTitle
        {
            get
            {
                string t = "TITLE_UNDEFINED";
                // E.g. id "NODE.3" looks up "node.title.NODE.3".
                string key = string.Format("node.title.{0}", this.id);
                t = LanguageManager.TryAndGetLocString(key, "Quest");
                return t;
            }
        }

        public string LocalizedDescription 
        {
            get
            {                
                string description = "DESC_UNDEFINED";

                string key = string.Format("node.desc.{0}", id);
                description = LanguageManager.TryAndGetLocString(key);

                return description;
            }
        }


        /// <summary>
        /// Prefers the sprite of the first intro dialog line and otherwise uses the battle's
        /// character id, both mapped through IconMappings; it reads battleInfo, so it applies to
        /// battle and skirmish nodes.
        /// </summary>
        public string GetIntroCharacterSprite()
        {
            string id = string.Empty;
            
            if (battleInfo.QuestIntroDialog != null)
            {
                id = battleInfo.QuestIntroDialog.characterSpriteId;
                return IconMappings.CharacterIcon(id);
            }

            id = BattleInfo.CharacterId;
            return IconMappings.CharacterIcon(id);
        }

        /// <summary>
        /// New-style intro dialog lines take precedence; without one, the older per-faction key is
        /// used.
        /// </summary>
        public string GetLocalizedIntroDialog()
        {
            if (battleInfo.QuestIntroDialog != null)
            {
                return battleInfo.QuestIntroDialog.GetLocalizedText();
            }
            else
            {
                return GetLegacyLocalizedIntroDialog();
            }
        }

        private string GetLegacyLocalizedIntroDialog()
        {
            // Uses the active realm's faction at call time, not this node's PlayerFaction.
            Faction playerFaction = PlayerDataManager.Instance.GetActiveRealm().faction;

            string description = "DESC_UNDEFINED";

            string faction;
            switch (playerFaction)
            {
                case Faction.HUMANS:
                    faction = "human";
                    break;

                case Faction.DWARVES:
                    faction = "dwarf";
                    break;

                case Faction.TEGU:
                    faction = "tegu";
                    break;

                // Any faction outside these three logs an error and returns the "DESC_UNDEFINED"
                // placeholder.
                default:
                    Debug.LogError("Quest intro dialogue not available for playable faction: " + playerFaction);
                    return description;
            }
            
            // E.g. DWARVES and node "NODE.3" give "quest.dlg.intro.dwarf.NODE.3".
            string key = string.Format("quest.dlg.intro.{0}.{1}", faction, id);
            description = LanguageManager.TryAndGetLocString(key);


            return description;
        }        

        /// <summary>
        /// Builds one template per entry, keeping input order, with list capacity preset to the
        /// input length.
        /// </summary>
        public static IList<QuestNodeTemplate> CreateFromArray(IList<object> dataList)
        {
            IList<QuestNodeTemplate> nodeList = new ELNERO_List<QuestNodeTemplate>(dataList.Count);

            for (int i = 0; i < dataList.Count; i++)
            {
                nodeList.Add(new QuestNodeTemplate(dataList[i] as IDictionary<string, object> /* rely upon loading to throw */));
            }

            return nodeList;
        }
    }
}
