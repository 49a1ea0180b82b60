/*
 * Starts the Facebook, push notification and geolocation managers in that order, each by a direct
 * call, then completes within its first iteration; it waits until the network, version and session
 * are all ready.
 */
using System.Collections;
using UnityEngine;

public class SocialNetworkingInitStep : LoadStep
{
    protected override IEnumerator runInitialization() 
    {
        Debug.Log("Init Facebook SDK");
        FacebookManager.Instance.Init();
           
        Debug.Log("Init Push Notification manager");
        PushNotificationManager.Instance.Init();

        Debug.Log("Init GeoLocation Manager");
        GeoLocManager.Instance.Init();

        // Mark this step is complete
        Status = StepStatus.COMPLETE;   
        yield break;                 
    }

    public override bool IsReadyToStart()
    {
        return initializer.State.IsNetworkReady && initializer.State.IsVersionLoaded && initializer.State.IsSessionInitialized;
    }
}
