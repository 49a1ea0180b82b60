/*
 * A candidate tile for attacking an entity, holding its distance and score and ordered by
 * CompareTo.
 */
using UnityEngine;

namespace GarleVel.Battle
{
    public class TargetTile : System.IComparable {
        public ICombatEntity targetEntity;
        public Vector2 tileLoc;
        public int distance;
        public int score;

        /// <summary>
        /// A higher score compares greater (10 vs 8 gives 2). At equal score the nearer tile
        /// compares greater (distance 3 vs 5 gives 2), then names are compared in reverse. A
        /// non-TargetTile argument throws.
        /// </summary>
        public int CompareTo(object obj) {
            if (obj is TargetTile) {
                TargetTile temp = (TargetTile)obj;

                if (temp.score == score) {
                    if (temp.distance == distance)
                        return temp.targetEntity.GetName().CompareTo(targetEntity.GetName());
                    else
                        return temp.distance - distance;
                }

                return score - temp.score;
            }

            throw new System.ArgumentException("Incorect type");
        }

        public string toString() {
            return targetEntity.GetName() + tileLoc;
        }
    }
}
