/*
 * Stores one faction's battleground combat standing: the faction, points, frenzy points, wins and
 * losses. The values come either from a keyed data dictionary or from direct arguments, are set
 * only in the constructors, and are exposed through read-only properties.
 */
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Utils;

namespace GameData {
    public class BattlegroundsCombatFactionData {
        private Faction faction;
        private long points;
        private int frenzyPoints;
        private int wins;
        private int losses;

        /// <summary>
        /// Reads each field by key from the dictionary and falls back to Faction.NONE or -1 when a
        /// key is absent. A -1 here therefore means "not supplied", which is different from a real
        /// zero.
        /// </summary>
        public BattlegroundsCombatFactionData(Dictionary<string, object> data) {
            faction = DataAccessHelper.GetEnum<Faction>("faction", data, Faction.NONE);
            points = DataAccessHelper.GetLong("points", data, -1);
            frenzyPoints = DataAccessHelper.GetInt("frenzyPoints", data, -1);
            wins = DataAccessHelper.GetInt("wins", data, -1);
            losses = DataAccessHelper.GetInt("losses", data, -1);
        }

        /// <summary>
        /// Points arrive as an int and are widened into the long field, so this constructor cannot
        /// carry totals beyond int range.
        /// </summary>
        public BattlegroundsCombatFactionData(Faction f, int pts, int frenzyPts, int w, int l) {
            faction = f;
            points = pts;
            frenzyPoints = frenzyPts;
            wins = w;
            losses = l;
        }

        public Faction Faction {
            get { return faction; }
        }

        public long Points {
            get { return points; }
        }

        public int FrenzyPoints {
            get { return frenzyPoints; }
        }

        public int Wins {
            get { return wins; }
        }

        public int Losses {
            get { return losses; }
        }
    }
}
