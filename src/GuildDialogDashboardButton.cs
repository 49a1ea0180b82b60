/*
 * Sets the label from guild membership, showing the "My Guild" text for members and the "Guilds"
 * text otherwise. The label is set even when the base activation checks then reject the building.
 */
using UnityEngine;
public class GuildDialogDashboardButton : GUIDashboardButton
{
    public override bool ActivateForBuilding(GameData.BuildingInstance building)
    {
        if (PlayerDataManager.Instance.IsInGuild())
        {
            nameLabel.text = LanguageManager.TryAndGetLocString("guild.myGuild", "My Guild");
        }
        else
        {
            nameLabel.text = LanguageManager.TryAndGetLocString("guild.createJoin", "Guilds");
        }

        return base.ActivateForBuilding(building);
    }
}
