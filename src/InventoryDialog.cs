using System;
using System.Collections.Generic;
using UnityEngine;
using GameData;
using GarleVel.Realm;


/// <summary>
/// Lists the active realm's inventory as cards in a two-row grid. Cards are reused between loads
/// instead of being rebuilt.
/// </summary>
public class InventoryDialog : HUDPrefabItem
{
    public GUIInventoryItem inventoryItemPrototype;
    public UIScrollView scrollView;
    public UIGrid itemGrid;


    private List<GUIInventoryItem> itemCards = new List<GUIInventoryItem>(15);

	private bool isUpdatingItems;

	public override void OnShowFinished()
	{
		base.OnShowFinished();

        LoadInventory();
	}

    /**
     * Load items from the game data and populate the inventory scroll panel. 
     */
    public void LoadInventory()
    {
		// Don't allow multiple calls to this simultaneously
		if (isUpdatingItems) return;

		isUpdatingItems = true;
		
        Realm defaultRealm = PlayerDataManager.Instance.GetActiveRealm();
        ELNERO_List<RealmInventoryItem> items = defaultRealm.InventoryManager.GetItems();

        int numCards = items.Count;
        
        // This is half the item count, rounded up, so the grid comes out as two rows. For example,
        // 7 items give 4 per line.
        itemGrid.maxPerLine = (numCards / 2 + (numCards%2)); //Double stacked, ugh

        //if there are cards in dialog right now that "shouldn't be" - kill them
        for (int i = numCards; i < itemCards.Count; i++)
        {
            NGUITools.SetActive(itemCards[i].gameObject, false);
        }

        //if there are not enough cards in dialog right now that "should be" - load them up
        while (itemCards.Count < numCards)
        {
            // Create a new card but register as active so that we see it  
            // (we do this so that we get the full width of each card)
            CreateNewItemCard(itemGrid.transform, true);
        }
        
        // (init) cards now has at least items.Count cards, iterate thru items and populate the data.
        for (int c = 0; c < numCards; c++)
        {
            itemCards[c].SetItemData(items[c]);
            NGUITools.SetActive(itemCards[c].gameObject, true);
            
        }

        // Grid is set to center horizontally, we would like left-align so I have overridden this 
        LeftAlignGrid(itemGrid);

        // This event is used to prompt the PopupMessageController to check for any messages tied to this
        // screen, which may require we update the display. 
        Dispatcher.FireEvent(this, new ScreenDisplayedEventArg(ScreenNames.Inventory));
		// An exception before this line leaves the flag set, and every later call then returns
		// early.
		isUpdatingItems = false;
    }
    
    /**
     * Create a new GUIInventoryItem (card) and append it to our list, then parent it 
     */
    void CreateNewItemCard(Transform parent, bool active)
    {
        // A failed clone skips adding a card. The while loop calling this would then never finish.
        GameObject newItem = (GameObject)GameObject.Instantiate(inventoryItemPrototype.gameObject);

        if (newItem != null)
        {
            var newItemComponent = newItem.GetComponent<GUIInventoryItem>();
            itemCards.Add(newItemComponent);
            MoveItem(newItemComponent, parent, active);
        }
    }

    /**
     * Move the calling inventory item (card) to another parent 
     */
    void MoveItem(GUIInventoryItem item, Transform newParent, bool active)
    {
        if (item != null)
        {
            item.transform.parent = newParent;
            item.transform.localPosition = Vector3.zero;
            item.transform.localRotation = Quaternion.identity;
            item.transform.localScale = Vector3.one;

            item.gameObject.SetActive(active);
        }
    }

    /**
     * A Grid object can't be directly left-aligned, this is a way of simulating it 
     */
    void LeftAlignGrid(UIGrid grid)
    {
        // This callback removes itself after one run, so later repositions leave the scroll view
        // where it is.
        grid.onReposition = () =>
            {
                grid.gameObject.GetComponentInParents<UIScrollView>().ResetPosition();
                grid.onReposition = null;	// Be sure not to leave events attached
            };
        grid.repositionNow = true;
    }

}//end cls
