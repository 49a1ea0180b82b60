/*
 * Keeps one component that lives across scene loads and, when app tracking is enabled in the game
 * config, subscribes five handlers to Dispatcher events: purchase, realm level-up, FUX step,
 * invite and rating. It unsubscribes all five when destroyed. The Instance getter creates the
 * component lazily, and Init must then be called on it for any subscription to happen.
 */
using UnityEngine;
using System;

public class AttributionTrackingManager : ELNERO_MonoBehaviour
{
  private static AttributionTrackingManager instance = null;
  public static AttributionTrackingManager Instance
  {
    get
    {
      if (instance == null)
      {
        // Created on first access so callers need no scene object; DontDestroyOnLoad keeps it, and
        // its subscriptions, alive through scene changes.
        GameObject route = new GameObject("_AttributionTrackingManager");
        GameObject.DontDestroyOnLoad(route);
        instance = route.AddComponent<AttributionTrackingManager>();
      }
      return instance;
    }
  }

  void OnDestroy()
  {
    Dispatcher.Unsubscribe<InAppPurchaseEvent>(OnInAppPurchase);
    Dispatcher.Unsubscribe<RealmLevelUpEventArgs>(OnRealmLevelUp);
    Dispatcher.Unsubscribe<FUXStepCompleteEventArgs>(OnFuxStepComplete);
    Dispatcher.Unsubscribe<InviteSentEventArgs>(OnInviteSent);
    Dispatcher.Unsubscribe<GameRatedEventArgs>(OnGameRated);

    // Clearing the static lets the next Instance access build a new object instead of returning a
    // destroyed one.
    instance = null;
  }

  public void Init()
  {
    if (GameConfig.IsAppTrackingEnabled())
    {
      Dispatcher.Subscribe<InAppPurchaseEvent>(OnInAppPurchase);
      Dispatcher.Subscribe<RealmLevelUpEventArgs>(OnRealmLevelUp);
      Dispatcher.Subscribe<FUXStepCompleteEventArgs>(OnFuxStepComplete);
      Dispatcher.Subscribe<InviteSentEventArgs>(OnInviteSent);
      Dispatcher.Subscribe<GameRatedEventArgs>(OnGameRated);
    }
  }

  public void StartSession()
  {
  }

  private void SetUserCredsForEvent()
  {
  }

  private void OnInAppPurchase(object sender, InAppPurchaseEvent ev)
  { 
  }

  private void OnRealmLevelUp(object sender, RealmLevelUpEventArgs ev)
  {
  }

  private void OnFuxStepComplete(object sender, FUXStepCompleteEventArgs ev)
  {
  }

  private void OnInviteSent(object sender, InviteSentEventArgs ev)
  {
  }

  private void OnGameRated(object sender, GameRatedEventArgs ev)
  {
  }
}
