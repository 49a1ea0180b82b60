using System.Collections;
using GameData;
using GarleVel.Realm;
using UnityEngine;

/// <summary>
/// Loads the inbox, store, achievements, tournaments, inventory and guild from one server request
/// once the session exists.
/// </summary>
public class SecondaryPlayerDataLoadStep : LoadStep
{
    protected override IEnumerator runInitialization()
    {
        using (SecondaryPlayerDataLoadRequest request = new SecondaryPlayerDataLoadRequest())
        {
            request.SendToServer();
            // Polls once per frame until the request finishes, so a request that never completes
            // keeps this step running.
            while (request.IsComplete == false)
            {
                yield return null;
            }

            
            // A missing response and a response flagged unsuccessful are both treated as failure.
            bool success = (request.response != null && request.response.success == true); 

            if (success)
            {
                // Process the inbox data
                PlayerDataManager.Instance.UpdateInboxMessages(request.response.inboxData);

                // update the Virtual Goods the player can purchase in their store
                GameData.StoreDefinition storeDef = request.response.activeStore;
                if (storeDef != null)
                {
                    debug("Updating Virtual Good Store with " + storeDef.inventory.Count + " items");
                    ResourceManager.Instance.LoadStoreDefinition(storeDef);
                }
                else // this shouldn't happen, but lets handle it gracefully if it does
                {
                    Debug.LogError("No store data detected in response from the server");
                    Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
                }

                // Call to create the achievement system initially.
                if (!PlayerDataManager.Instance.IsFreshPlayer())
                {
                    Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
                      
                    
                    // Achievement stats are seeded from the realm before evaluation, so awards are
                    // judged against the current realm state.
                    PlayerDataManager.Instance.AchievementProcessor.SetupInitialAchievementStatsForRealm(activeRealm);

                    // Evaluate awards of new achievement entries against the initial stat sweep
                    PlayerDataManager.Instance.AchievementProcessor.EvaluateAchievements();
                    
                }

                //----------- TOURNAMENTS UPDATE -----------	
                debug("Init Tournaments manager and update tournament data");
                TournamentsManager.Instance.Init();
                TournamentsManager.Instance.UpdateTournamentsData(request.response.tournamentsData);

                // ----------- INVENTORY UPDATE ----------- //
                // We need to load the realm inventory table since it decides whether or not
                // the player is allowed to build a building, cast a spell, create a unit, etc. 				
                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                // An empty inventory list leaves any inventory the realm already holds unchanged.
                if (realm != null && request.response.inventory.Count > 0)
                {
                    debug("Load Realm inventory data");
                    realm.InventoryManager.LoadInventory(request.response.inventory);
                }
                
                // Server response does not have a guild if the player is not a member of guild
                if (request.response.guild != null)
                {
                    PlayerDataManager.Instance.UpdateGuild(request.response.guild);	
                }
            }
            else
            {                
                Debug.LogError("Failed to retrieve secondary data for player : " + request.GetErrorMessage());
                Singleton<ErrorSystemManager>.Instance.ShowConnectionErrorDialog();
            }
        }

        // The step is marked COMPLETE even after a failed request or a missing store, so loading
        // goes on behind the error dialog.
        Status = StepStatus.COMPLETE;
    }

    /// <summary>
    /// Waits for the session, because the request needs it.
    /// </summary>
    public override bool IsReadyToStart()
    {
        return GameInitializer.Instance.State.IsSessionInitialized;
    }
}
