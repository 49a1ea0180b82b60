/*
 * Parses a use-item reply into a list of realm inventory items. The list stays empty when the data
 * has no inventory key.
 */
using System.Collections.Generic;
using GarleVel.Utils;
using GameData;

public class UseItemEventArgs : ServerEventArgs
{
    public ELNERO_List<RealmInventoryItem> inventory = new ELNERO_List<RealmInventoryItem>();

    public UseItemEventArgs() : base()
    {

    }

    public UseItemEventArgs(int statusCode, Dictionary<string, object> data)
        : base(statusCode, data)
    {
        if (data.ContainsKey("inventory"))
        {
            IList<object> inventoryData = DataAccessHelper.GetList("inventory", data);
            for (int i = 0; i < inventoryData.Count; i++)
            {
                // An entry that is not a dictionary is passed on as null to RealmInventoryItem.
                inventory.Add(new RealmInventoryItem(inventoryData[i] as IDictionary<string, object>));
            }
        }
    }
    
}
