/*
 * Quest requirement met by realm XP: it reads the "xp" attribute, rejects negative values with
 * ArgumentException, and always reports type XP.
 */
using System;
using GarleVel.Utils;

namespace GameData
{
    public class RealmXPQuestRequirement : IQuestRequirement
    {
        private const string P_XP = "xp";

        private int _xpValue;

        /// <summary>
        /// Zero is accepted; only values below zero throw.
        /// </summary>
        public RealmXPQuestRequirement(AttributeMap attrs)
        {
            XP = attrs.GetInt(P_XP);

            //Validate the data being passed in.
            if (XP < 0)
            {
                throw new ArgumentException("Invalid data for quest requirement: " + XP); 
            }
        }

        public int XP { get { return _xpValue; } private set { _xpValue = value; } }

        public QuestRequirementType Type()
        {
            return QuestRequirementType.XP;
        }
    }
}
