/*
 * Turns a server list of requirement entries into requirement objects, choosing the class from
 * each entry's type field and passing its attrs map to that class's constructor. A null list
 * yields an empty result. Entries that are not dictionaries, or whose type has no case here, are
 * dropped.
 */
using System.Collections.Generic;
using GarleVel.Utils;

namespace GameData
{
    internal static class QuestRequirementsFactory
    {
        private const string P_TYPE = "type";
        private const string P_ATTRS = "attrs";

        public static IList<IQuestRequirement> CreateRequirements(IList<object> data)
        {
            IList<IQuestRequirement> result = new ELNERO_List<IQuestRequirement>();

            if (data == null)
                return result;

            for (int i = 0; i < data.Count; i++)
            {
                IDictionary<string, object> dataItem = data[i] as IDictionary<string, object>;
                if (dataItem != null)
                {
                    QuestRequirementType type = DataAccessHelper.GetEnum<QuestRequirementType>(P_TYPE, dataItem);
                    AttributeMap attrs = new AttributeMap(dataItem[P_ATTRS] as IDictionary<string, object>);                    

                    IQuestRequirement req = null;

                    // Only Battle, Reputation and XP map to classes; an exception from
                    // ReputationQuestRequirement's constructor on invalid data is not caught here
                    // and escapes the whole call.
                    switch (type)
                    {
                        case QuestRequirementType.Battle:
                            req = new NodeCompleteQuestRequirement(attrs);
                            break;
                        case QuestRequirementType.Reputation:
                            req = new ReputationQuestRequirement(attrs);
                            break;
                        case QuestRequirementType.XP:
                            req = new RealmXPQuestRequirement(attrs);
                            break;
                    }

                    if (req != null)
                    {
                        result.Add(req);
                    }
                }
            }

            return result;
        }
    }
}
