/*
 * Holds the realm's inventory items, which server responses replace as a whole, each replacement
 * announced with InventoryUpdatedEventArgs. Using an item runs as a coroutine: it sends
 * UseInventoryItemRequest, waits frame by frame for completion, and on success fires
 * InventoryItemUsedEventArgs before loading the inventory the server returned. Starting to use a
 * building item instead creates a building in Buying status and switches the game into building
 * placement.
 */
using System.Collections;
using System.Collections.Generic;
using GameData;
using GarleVel.Utils;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

namespace GarleVel.Realm
{
    public class InventoryManager
    {
        Realm realm;
        ELNERO_List<RealmInventoryItem> items = new ELNERO_List<RealmInventoryItem>();

        public InventoryManager(Realm realm)
        {
            this.realm = realm;
        }

        /// <summary>
        /// Sums quantities rather than counting entries, e.g. two entries holding 3 and 1 give 4.
        /// </summary>
        public int ItemCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < items.Count; i++)
                {
                    count += items[i].quantity;
                }
                return count;
            }
        }
        public void LoadInventory(ELNERO_List<RealmInventoryItem> items)
        {
            // Stores the caller's list itself, so later changes to it show through GetItems and
            // ItemCount.
            this.items = items;
            Dispatcher.FireEvent(this, new InventoryUpdatedEventArgs());
        }

        public ELNERO_List<RealmInventoryItem> GetItems()
        {
            // Returns the live list, not a copy.
            return items;
        }

        /// <summary>
        /// Yields one bool for the caller to read; only BUILDING items are handled, and any other
        /// type logs an error and yields false.
        /// </summary>
        public IEnumerator InitiateItemUsage(RealmInventoryItem item)
        {
            switch(item.type)
            {
                case InventoryItemType.BUILDING:
                    yield return InitiateBuildingItemUsage(item);
                    yield break;
            }

            Debug.LogError(item.type + " item not implemented");
            yield return false;

        }

        private bool InitiateBuildingItemUsage(RealmInventoryItem item)
        {
            bool good = false;
            BuildingFactory bf = Singleton<GameDataLoader>.Instance.MyBuildingFactory;
            // Without a building factory nothing is created and false is returned.
            if(bf != null)
            {
                BuildingTemplate bTmplt = ResourceManager.Instance.TemplateDatabase.LookupBuilding(item.TemplateID);
                int level = item.Level;
                // A level of zero or less falls back to 1 so the instance can still be built.
                if(level <= 0)
                {
                    level = 1;
                    Debug.LogError("Level is <= 0. Using level 1.");
                }
                BuildingInstance binst = new BuildingInstance(bTmplt, level);
                // Buying status marks the new instance as a purchase being placed rather than an
                // existing building.
                binst.status = BuildingInstance.Status.Buying;
                Building building = bf.CreateBuilding(binst);
                building.SetTeam(Team.Player);

                if(Singleton<BattleManager>.Exists())
                {
                    // The building is registered with the battle manager only when one exists and
                    // the game is in an attack or defend battle state.
                    if (Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_battle_attack ||
                    Singleton<GameManager>.Instance.CurrentState == GameStates.tilemap_battle_defend)
                    {
                        Singleton<BattleManager>.Instance.RegisterEntity(building);
                    }
                }
                // The placement controller receives the building and the item before the state
                // switch into placement.
                BaseInitialBuildingPlacementStateController.Instance.SetBuilding(building, true, item);
                Singleton<InputManager>.Instance.ChangeGameState(GameStates.tilemap_building_placement, false);
                good = true;
            }
            return good;
        }

        public IEnumerator UseItem(RealmInventoryItem item, int qty)
        {

            // Asking for more than the held quantity logs an error and yields false.
            if(item.quantity - qty < 0)
            {
                Debug.LogError("We require additional items");
                yield return false;
            }

            // The using block disposes the request when the block is left.
            using (UseInventoryItemRequest itemRequest = new UseInventoryItemRequest(item, qty, this.realm.id))
            {                
                itemRequest.SendToServer();

                while (itemRequest.IsComplete == false)
                {
                    // Yielding null waits one frame between completion checks.
                    yield return null;
                }

                // A missing response counts as failure just like an unsuccessful one.
                bool success = itemRequest.response != null && itemRequest.response.success;

                if (success == true)
                {
                    // The used-item event fires before LoadInventory replaces the list and fires
                    // its own update event.
                    Dispatcher.FireEvent(this, new InventoryItemUsedEventArgs(item, qty));


                    LoadInventory(itemRequest.response.inventory);
                    
                    yield return true;
                }
                else
                {
                    Debug.LogError("Could not use item: " + itemRequest.GetErrorMessage());
                    yield return false;
                }
            }

            yield return false;
        }
    }
}
