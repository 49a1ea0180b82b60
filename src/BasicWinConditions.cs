/*
 * Counts the enemy's destructible buildings and strongholds when the battle starts, registers for
 * their deaths, and recomputes the battle's star rating on each qualifying death. Initialize must
 * run before any deaths arrive, because it both sets the totals and makes this object a listener
 * on each building; deaths of buildings it never registered with are not reported here.
 */
using UnityEngine;

public class BasicWinConditions : WinConditions
{
    int buildingDeathRemaining;
    int totalBuildingCount;
    int strongholdsLeft;
    int totalStrongholdCount;
    int bastionsDestroyed;

    public BasicWinConditions()
    {
        
    }

    public override void Initialize ()
    {
        base.Initialize();

        BattleManager battleMgr = BattleManager.Exists() ? BattleManager.Instance : null;
        if(battleMgr != null)
        {
            ELNERO_List<GarleVel.Battle.ICombatEntity> entityList = battleMgr.GetEntitiesForTeam(GameData.Team.Enemy);
            for (int itor = 0, n = entityList.Count; itor < n; itor++)
            {
                Building building = entityList[itor] as Building;
                // Walls, decorations and indestructible buildings are never counted or listened
                // to, so they cannot affect the stars.
                if (building && !building.IsWall && !building.HasTag("decoration") && !building.HasTag("indestructible"))
                {
                    building.RegisterListener(this);
                    totalBuildingCount++;
                    // Remaining starts equal to the total and is only decremented by OnDeath.
                    buildingDeathRemaining = totalBuildingCount;

                    if (building.HasTag("stronghold"))
                    {
                        strongholdsLeft++;
                        totalStrongholdCount++;
                    }
                }
            }
        }
    }

    public override void OnDeath (GarleVel.Battle.ICombatEntity entity)
    {
        base.OnDeath (entity);

        if(entity as Building != null && !(entity as Building).IsWall && !entity.HasTag("decoration"))
        {
            buildingDeathRemaining--;
            // Example: with 10 counted buildings and 4 remaining, completion is 1 - 4/10 = 0.6.
            float completedPercentage = 1.0f - (float)buildingDeathRemaining / (float)totalBuildingCount;

            if (entity.HasTag("stronghold"))
            {
                strongholdsLeft--;
            }
            else if (entity.HasTag("bastion"))
            {
                bastionsDestroyed++;
            }

            // Three stars when every counted building is gone; otherwise one star for at least 50%
            // destroyed plus one when no strongholds remain. With 10 buildings and 1 stronghold,
            // destroying 5 buildings including the stronghold gives 2 stars. A map with no
            // strongholds starts strongholdsLeft at zero, so that star is earned on the first
            // death.
            int earnedStarCount = 0;
            if (buildingDeathRemaining == 0)
            {
                earnedStarCount = 3;
            }
            else
            {
                if (completedPercentage >= .5f)
                {
                    earnedStarCount++;
                }
                
                if(strongholdsLeft == 0)
                {
                    earnedStarCount++;
                }
            }

            // BattleStarCount is only assigned when the value changes.
            if (BattleStarCount != earnedStarCount)
            {
                BattleStarCount = earnedStarCount;
            }
        }
    }
}
