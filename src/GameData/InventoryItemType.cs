/*
 * Inventory item kinds; BUILDING is the only one besides UNDEFINED at zero.
 */
namespace GameData
{
    public enum InventoryItemType
    {
        UNDEFINED,
        BUILDING
    }
}
