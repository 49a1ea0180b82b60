/*
 * Hides the button for players outside a guild; for members, the standard base activation rules
 * decide.
 */
using UnityEngine;

public class GuildUnitsDashboardButton : GUIDashboardButton
{
    public override bool ActivateForBuilding(GameData.BuildingInstance building)
    {
        if (!PlayerDataManager.Instance.IsInGuild())
        {
            return false;
        }
        return base.ActivateForBuilding(building);
    }
}
