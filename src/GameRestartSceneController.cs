/*
 * Restarts the game by clearing the asset manager, recording the restart with the BI manager if
 * one exists, and destroying scene objects. Every GameObject is destroyed except a fixed set of
 * plugin and manager objects, this controller and the restart UI. It then resets the dispatcher,
 * forces a garbage collection, waits 1.5 seconds and reloads scene index 0.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class GameRestartSceneController : MonoBehaviour
{
	public bool detailedLogging = false;
	
	private WaitForSeconds waitForAnnihilateSecs = new WaitForSeconds(1.5f);
	
	private void Start()
    {
		StartCoroutine(AnnihilateTheGameWorld());
    }

	private IEnumerator AnnihilateTheGameWorld()
	{
		CleanupAssetManagerAndBundles();
		
        if (Singleton<BIManager>.Exists())
        {
            Singleton<BIManager>.Instance.RecordGameRestart();
        }
		
        GameObject[] allObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
        int destroyCount = 0;
        foreach (GameObject go in allObjects )
        {
            // Objects with these names, and direct children of the UnityFacebookSDKPlugin object,
            // are skipped and so survive the reload.
            if (go.name.Equals("prime[31]") ||
                go.name.Equals("GameCenterManager") ||
                go.name.Equals("StoreKitManager") ||
                go.name.Equals("EtceteraManager") ||
                go.name.Equals("HTTP Update Delegator") ||
                go.name.Equals("UnityFacebookSDKPlugin") ||
                (go.transform.parent != null && go.transform.parent.gameObject.name.Equals("UnityFacebookSDKPlugin")))
            {
                continue;
            }

            // This controller's own object must survive, because destroying it would stop this
            // coroutine before the reload. The two restart UI objects are kept so the restart
            // screen stays up.
            if ( go != this.gameObject && !go.name.Equals("RestartUIRoot") && !go.name.Equals("RestartUIBlackout") ) 
			{
				if (detailedLogging)
				{
					Debug.Log( string.Format( "Destroying {0}", go.name ) );
				}
                GameObject.Destroy( go );
                ++destroyCount;
            }
            
        }
        Dispatcher.Reset();
        GC.Collect();
        
		// Unity defers Destroy to the end of the frame, so this wait lets the destructions finish
		// before scene 0 loads.
		yield return waitForAnnihilateSecs;
		
		Application.LoadLevel(0);
	}
	
	private void CleanupAssetManagerAndBundles()
	{
		AssetManager.Instance.Clear();
	}
}
