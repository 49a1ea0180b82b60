/*
 * Scores how attractive a target is to an attacker from targeting-rule matches, recent aggression,
 * distance, range and whether both sides are units.
 */
using System;
using UnityEngine;

namespace GarleVel.Battle
{
    public class TargetingSystem
    {
        /// <summary>
        /// Example: 2 of 3 rules matched gives 66.67, and unit against unit adds 100 for 166.67,
        /// ceiled to 167. Distance 10 within range 12 gives 90 + 25 = 115, for a total of 282. With
        /// no rules the division is skipped.
        /// </summary>
        public static int ScoreTarget(ICombatEntity attacker, ICombatEntity targetCandidate, float attackRange, int distance)
        {
            
            int assetScore = 0;
            float priorityScore = 0;
            GameData.TargetingRules priorities = attacker.GetTargetingRules();

            if (priorities.GetNumPriorities() > 0)
            {
                int matchCount = priorities.CountMatches(targetCandidate);
                float perCent = 100f / priorities.GetNumPriorities();
                priorityScore = matchCount * perCent;
            }

            if (attacker.IsRecentAggressor(targetCandidate))
            {
                priorityScore += 25;
            }

            //the less distance, the higher score
            assetScore = 100 - distance;
            if (assetScore < 0)
            {
                assetScore = 0;
            }

            if (attackRange >= distance)
            {
                assetScore += 25;
            }

            if (attacker is Unit && targetCandidate is Unit)
            {
                priorityScore += 100f;
            }

            return assetScore + (int)Math.Ceiling(priorityScore);
        }
    }
}
