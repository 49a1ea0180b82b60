/*
 * Starts attacks on, and views of, other players' realms, each as a coroutine run on a
 * caller-supplied MonoBehaviour. Each path sends a server request and polls it once per frame,
 * showing a progress dialog only if the wait passes delayBeforeShowSearching. A loaded realm then
 * either opens a battle or the other-player view scene, and a failed lookup shows a failure
 * dialog. On the attack path, cost taken before the lookup is handed back whenever the attack is
 * rejected or the lookup fails. GetAttackAvailablity is the shared rule that decides whether a
 * looked-up realm may be attacked.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using GameData;

using UnityEngine;

using GarleVel.Realm;

public static class Matchmaking
{
	/// <summary>
	/// Seconds, compared against Time.time, that a request may run before the in-progress dialog
	/// appears.
	/// </summary>
	public const float delayBeforeShowSearching = 2.0f;
	
	/// <summary>
	/// Only OK lets an attack go on to battle; each other value maps to its own acknowledgement
	/// dialog.
	/// </summary>
	public enum AttackAvailability
	{
		OK,
		Restricted,
		DefenderLocked,
		DefenderShielded,
		DefenderActive
	}
	
	/// <summary>
	/// Runs on owner, so the attack flow stops if Unity stops owner's coroutines. Control returns
	/// to the caller at once, and the outcome shows up only as a scene change or a dialog.
	/// </summary>
	public static void AttackRealm(string victimRealmId, string victimPlayerName, UIButton attackBtn, ELNERO_MonoBehaviour owner, bool isRevenge = false, bool isFromLeaderboard = false, bool doShieldTest = true, bool hideTooltip = false)
	{
		owner.StartCoroutine(TryAttackRealm(victimRealmId, victimPlayerName, attackBtn, owner, isRevenge, isFromLeaderboard, doShieldTest));
	}
	
	/// <summary>
	/// The attack cost is spent before the lookup is sent. Every outcome other than a battle aborts
	/// the attack through the same spend object.
	/// </summary>
	private static IEnumerator TryAttackRealm(string defenderRealmId, string defenderPlayerName, UIButton attackBtn, ELNERO_MonoBehaviour owner, bool isRevenge = false, bool isFromLeaderboard = false, bool doShieldTest = true)
	{
		Realm playerRealm = null;
		IList<UnitInstance> unitsToReturn = null;
		bool removeShield = false;
		bool spent = false;
		
		try
		{
			playerRealm = SceneManager.Instance.MyRealm;

			// make sure active in case something disabled it
			if ( attackBtn != null )
			{
				// Both the component and NGUI's isEnabled flag are set, because the slow-lookup
				// branch clears isEnabled alone.
				attackBtn.enabled = true;
				attackBtn.isEnabled = true;
			}

            // StartAttack fills this spend object, and it is kept so that AbortAttack can hand the
            // same cost back on any failure path.
            var spend = new CurrencySpend();
			RealmController.Instance.StartAttack( spend );
			spent = true;

			// spend resources
			spend.Spend();
			
			// attempt realm lookup
			float startedTime = Time.time;
		
			// The using block disposes the request once the coroutine leaves it, including after
			// the dialog waits below.
			using ( RealmLookupRequest realmLookup = new RealmLookupRequest( defenderRealmId, true ) )
			{
				realmLookup.SendToServer();

				bool switched = false;
				
				// The request is checked once per frame. Example: if it completes after 1.5 s, no
				// dialog is ever shown; if it takes 3 s, the dialog appears on the first frame
				// past 2.0 s and the button is greyed out.
				while( !realmLookup.IsComplete )
				{
					yield return null;
					
					if ( !switched && Time.time >= (startedTime + delayBeforeShowSearching) ) // Show progress popup
					{
			            if (attackBtn !=  null)
			            {
			                attackBtn.isEnabled = false;
			            }
						ErrorSystemManager.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.attack.inprogress.title"), LanguageManager.TryAndGetLocString("errdialog.attack.inprogress.msg"), false);
						switched = true;
					}
				}
	
				// The dialog is hidden only when this coroutine showed it.
				if ( switched )
					ErrorSystemManager.Instance.HideInProgressDialog();
				// A success flag without a realm still counts as failure, so the branch below can
				// use response.realm without a null check.
				bool success = (realmLookup.response != null && realmLookup.response.success && realmLookup.response.realm != null);
			
				// When the forceRealmLoadError tweakable is set, even a good lookup takes the
				// failure branch.
				if (success && Singleton<Tweakables>.Instance.Errors.forceRealmLoadError == false) // can attack this realm now
				{
					Realm defenderRealm = realmLookup.response.realm;
					// The caller's display name replaces whatever name the lookup returned.
					defenderRealm.data.playerName = defenderPlayerName;
					
					AttackAvailability attackAvailablity = GetAttackAvailablity( realmLookup.response, isRevenge, isFromLeaderboard, doShieldTest );
					
					if ( attackAvailablity == AttackAvailability.Restricted )
					{
						var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(
							Localization.Get("errdialog.attack.restricted.title"),
							Localization.Get("errdialog.attack.restricted.msg"),
							Localization.Get("errdialog.attack.restricted.button"));
		                // The refund below runs right after the dialog starts, so resources come
		                // back before the user dismisses it. The coroutine then waits for the
		                // dismissal.
		                var userActionResult = ErrorSystemManager.Instance.StartCoroutine<bool>(ackDialog);
						// Unspend the resources
						RealmController.Instance.AbortAttack( spend, returnActor: true );
		                yield return userActionResult.coroutine;
					}
					else if ( attackAvailablity == AttackAvailability.DefenderLocked )
					{
						var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(
							Localization.Get("errdialog.attack.locked.title"),
							Localization.Get("errdialog.attack.locked.msg"),
							Localization.Get("errdialog.attack.locked.button"));
		                var userActionResult = ErrorSystemManager.Instance.StartCoroutine<bool>(ackDialog);
						// Unspend the resources
						RealmController.Instance.AbortAttack( spend, returnActor: true );
		                yield return userActionResult.coroutine;
					}
					else if ( attackAvailablity == AttackAvailability.DefenderShielded )
					{
						var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(
							Localization.Get("errdialog.attack.shield.title"),
							Localization.Get("errdialog.attack.shield.msg"),
							Localization.Get("errdialog.attack.shield.button"));
		                var userActionResult = ErrorSystemManager.Instance.StartCoroutine<bool>(ackDialog);
						// Unspend the resources
						RealmController.Instance.AbortAttack( spend, returnActor: true );
		                yield return userActionResult.coroutine;
					}
					else if ( attackAvailablity == AttackAvailability.DefenderActive )
					{
						var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(
							Localization.Get("errdialog.attack.unavailable.title"),
							Localization.Get("errdialog.attack.unavailable.msg"),
							Localization.Get("errdialog.attack.unavailable.button"));
		                var userActionResult = ErrorSystemManager.Instance.StartCoroutine<bool>(ackDialog);
						// Unspend the resources
						RealmController.Instance.AbortAttack( spend, returnActor: true );
		                yield return userActionResult.coroutine;
					}
					else
					{
						// setup battle
						BattleTrigger trigger = BattleTrigger.Match;
						
						// Leaderboard wins over revenge, which wins over a plain match, when both
						// flags are set.
						if ( isFromLeaderboard )
							trigger = BattleTrigger.Leaderboard;
						else if ( isRevenge )
							trigger = BattleTrigger.Revenge;
			
						SceneManager.Instance.TransitionToBattle(defenderRealm, trigger);
					}
				}
				else
				{
					// Hidden again regardless of switched, so no progress dialog is left up behind
					// the failure dialog.
					Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

					Debug.LogError("Failed to lookup realm: " + realmLookup.GetErrorMessage());
					
		            var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(LanguageManager.TryAndGetLocString("errdialog.attack.fail.title"), LanguageManager.TryAndGetLocString("errdialog.attack.fail.msg"), LanguageManager.TryAndGetLocString("errdialog.attack.fail.button"), true);
	                // This dialog runs on owner, unlike the availability dialogs, which run on
	                // ErrorSystemManager.
	                var userActionResult = owner.StartCoroutine<bool>(ackDialog);
					
					// Unspend the resources
					RealmController.Instance.AbortAttack( spend, returnActor: true );
                    yield return userActionResult.coroutine;
				}
			}
		}
		finally
		{
			// re-enable control
			if ( attackBtn != null )
			{
				// Runs when the coroutine ends normally or by an exception, so the button is
				// re-enabled even after the progress dialog disabled it.
				attackBtn.enabled = true;
				attackBtn.isEnabled = true;
			}
		}
	}
	
	/// <summary>
	/// Same lookup-and-check flow as TryAttackRealm, but it refunds the caller-supplied refund list
	/// through AddResources instead of aborting a CurrencySpend. On a successful attack it can also
	/// clear the attacker's own shield.
	/// </summary>
	private static IEnumerator TryAttackRealm2( Realm playerRealm, string defenderRealmId, string defenderPlayerName, UIButton attackBtn, ELNERO_MonoBehaviour owner, bool removeShield, IList<ResourceCost> refund, bool isRevenge = false, bool isFromLeaderboard = false )
	{
		float startedTime = Time.time;
		
		using ( RealmLookupRequest realmLookup = new RealmLookupRequest( defenderRealmId, true ) )
		{
			realmLookup.SendToServer();
			
			bool switched = false;
			
			while( !realmLookup.IsComplete )
			{
				yield return null;
				
				if ( !switched && Time.time >= (startedTime + delayBeforeShowSearching) ) // Show progress popup
				{
					if ( attackBtn != null )
						attackBtn.isEnabled = false;
					
					ErrorSystemManager.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.attack.inprogress.title"), LanguageManager.TryAndGetLocString("errdialog.attack.inprogress.msg"), false);
					switched = true;
				}
			}
			
			if ( switched )
				ErrorSystemManager.Instance.HideInProgressDialog();
			
			bool success = (realmLookup.response != null && realmLookup.response.success && realmLookup.response.realm != null);
			
			if ( success && !Singleton<Tweakables>.Instance.Errors.forceRealmLoadError )
			{
				Realm defenderRealm = realmLookup.response.realm;
				defenderRealm.data.playerName = defenderPlayerName;
				
				// doShieldTest is left at its default, so a shielded defender always blocks this
				// path.
				AttackAvailability availability = GetAttackAvailablity( realmLookup.response, isRevenge, isFromLeaderboard );
				
				// pick the dialog explaining why the attack can't go ahead, if any
				string dialogKey = null;
				if ( availability == AttackAvailability.Restricted )
					dialogKey = "errdialog.attack.restricted";
				else if ( availability == AttackAvailability.DefenderLocked )
					dialogKey = "errdialog.attack.locked";
				else if ( availability == AttackAvailability.DefenderShielded )
					dialogKey = "errdialog.attack.shield";
				else if ( availability == AttackAvailability.DefenderActive )
					dialogKey = "errdialog.attack.unavailable";
				
				// The dialog key is a prefix; ".title", ".msg" and ".button" are appended to it.
				// For example, DefenderLocked reads "errdialog.attack.locked.title".
				if ( dialogKey != null )
				{
					var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(
						Localization.Get(dialogKey + ".title"),
						Localization.Get(dialogKey + ".msg"),
						Localization.Get(dialogKey + ".button"),
						false);
					var userActionResult = ErrorSystemManager.Instance.StartCoroutine<bool>(ackDialog);
					// Give back what the attack cost
					playerRealm.data.AddResources( refund, null );
					yield return userActionResult.coroutine;
				}
				else
				{
					// attacking drops the attacker's own shield
					if ( removeShield )
					{
						// DateTime.MinValue is earlier than any server time, so the shield counts
						// as expired from now on.
						playerRealm.data.shieldExpiry = DateTime.MinValue;
						// Marks the attacker's realm changed, at low priority, before the battle
						// transition.
						playerRealm.MarkDirty( owner, RealmChangedEventArgs.Priority.Low );
					}
					
					BattleTrigger trigger = BattleTrigger.Match;
					
					if ( isFromLeaderboard )
						trigger = BattleTrigger.Leaderboard;
					else if ( isRevenge )
						trigger = BattleTrigger.Revenge;
					
					SceneManager.Instance.TransitionToBattle(defenderRealm, trigger, null);
				}
			}
			else
			{
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
				
				Debug.LogError("Failed to lookup realm: " + realmLookup.GetErrorMessage());
				
				var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(LanguageManager.TryAndGetLocString("errdialog.attack.fail.title"), LanguageManager.TryAndGetLocString("errdialog.attack.fail.msg"), LanguageManager.TryAndGetLocString("errdialog.attack.fail.button"), true);
				var userActionResult = owner.StartCoroutine<bool>(ackDialog);
				
				// Give back what the attack cost
				playerRealm.data.AddResources( refund, null );
				yield return userActionResult.coroutine;
			}
		}
	}
	
	/// <summary>
	/// Read-only view: canAttack is false and the trigger is Undefined.
	/// </summary>
	public static void ViewNPCRealm( string realmId, string playerName, ELNERO_MonoBehaviour owner )
	{
		Matchmaking.ViewNPCRealm( realmId, playerName, false, owner );	
	}
	
	/// <summary>
	/// With canAttack true, the view itself decides whether attacking is allowed, because the
	/// trigger passed on is Undefined.
	/// </summary>
	public static void ViewNPCRealm( string realmId, string playerName, bool canAttack, ELNERO_MonoBehaviour owner )
	{
		owner.StartCoroutine( TryViewNPCRealm( realmId, playerName, canAttack, BattleTrigger.Undefined, owner ) );
	}
	
	/// <summary>
	/// A trigger other than Undefined means canAttack is used as given, without an availability
	/// check.
	/// </summary>
	public static void ViewNPCRealm( string realmId, string playerName, bool canAttack, BattleTrigger trigger, ELNERO_MonoBehaviour owner )
	{
		owner.StartCoroutine( TryViewNPCRealm( realmId, playerName, canAttack, trigger, owner ) );
	}
	
	/// <summary>
	/// The realm comes from a stored battle replay's snapshot rather than a live lookup.
	/// </summary>
	public static void ViewNPCRealmFromReplay( string replayId, string playerName, BattleTrigger trigger, ELNERO_MonoBehaviour owner )
	{
		owner.StartCoroutine( TryViewNPCRealmFromReplay( replayId, playerName, trigger, owner ) );
	}
	
	/// <summary>
	/// The lookup result is handed to SceneManager through TargetBattleRealm, canAttackTargetRealm
	/// and BattleTrigger before the scene change, and the view scene reads it from there.
	/// </summary>
	private static IEnumerator TryViewNPCRealm( string realmId, string playerName, bool canAttack, BattleTrigger trigger, ELNERO_MonoBehaviour owner )
	{
		float startedTime = Time.time;
		
		using ( RealmLookupRequest request = new RealmLookupRequest( realmId, false ) )
		{
			request.SendToServer();
		
			bool switched = false;
			
			while( !request.IsComplete )
			{
				yield return null;
				
				if ( !switched && Time.time >= (startedTime + delayBeforeShowSearching) ) // Show progress popup
				{
					ErrorSystemManager.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.realmview.inprogress.title"), LanguageManager.TryAndGetLocString("errdialog.realmview.inprogress.msg"), false);
					switched = true;
				}
			}
	
			if ( switched )
				ErrorSystemManager.Instance.HideInProgressDialog();
			
			bool success = (request.response != null && request.response.success && request.response.realm != null);
			
			if ( success )
			{
				Realm realm = request.response.realm;
				realm.data.playerName = playerName;
				
				SceneManager.Instance.TargetBattleRealm = realm;
				
				// Only an open-ended request (canAttack with an Undefined trigger) is re-checked.
				// It uses the plain-match rules, and the trigger becomes ViewRealm.
				if ( canAttack && trigger == BattleTrigger.Undefined )
				{
					canAttack = GetAttackAvailablity(request.response, false, false) == AttackAvailability.OK;
					trigger = BattleTrigger.ViewRealm;
				}
				
				SceneManager.Instance.canAttackTargetRealm = canAttack;
				SceneManager.Instance.BattleTrigger = trigger;
				// The target realm and flags are already set, so the view scene finds them when it
				// loads.
				SceneManager.Instance.TransitionToScene(GameScene.OtherPlayerRealmView);
			}
			else
			{
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

				Debug.LogError("Failed to lookup realm: " + request.GetErrorMessage());
				
	            var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(LanguageManager.TryAndGetLocString("errdialog.realmview.fail.title"), LanguageManager.TryAndGetLocString("errdialog.realmview.fail.msg"), LanguageManager.TryAndGetLocString("errdialog.realmview.fail.button"), true);
                var userActionResult = owner.StartCoroutine<bool>(ackDialog);
                yield return userActionResult.coroutine;
			}
		}
	}
	
	private static IEnumerator TryViewNPCRealmFromReplay( string replayId, string playerName, BattleTrigger trigger, ELNERO_MonoBehaviour owner )
	{
		float startedTime = Time.time;
		
		using ( BattleReplayRequest request = new BattleReplayRequest( replayId ) )
		{
			request.SendToServer();
			
			bool switched = false;
			
			while( !request.IsComplete )
			{
				yield return null;
				
				if ( !switched && Time.time >= (startedTime + delayBeforeShowSearching) ) // Show progress popup
				{
					ErrorSystemManager.Instance.ShowInProgressDialog(LanguageManager.TryAndGetLocString("errdialog.realmview.inprogress.title"), LanguageManager.TryAndGetLocString("errdialog.realmview.inprogress.msg"), false);
					switched = true;
				}
			}
	
			if ( switched )
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

			// Unlike a realm lookup, success here does not also require a realm in the response.
			bool success = (request.response != null && request.response.success);
			
			if ( success )
			{
				Realm realm = request.response.RealmSnapshot;
				realm.data.playerName = playerName;
				
				SceneManager.Instance.TargetBattleRealm = realm;
				
				// An Undefined trigger becomes ViewRealm; any other trigger is passed through
				// unchanged.
				if ( trigger == BattleTrigger.Undefined )
					trigger = BattleTrigger.ViewRealm;
				
				// A replay snapshot is view-only, whatever the trigger.
				SceneManager.Instance.canAttackTargetRealm = false;
				SceneManager.Instance.BattleTrigger = trigger;
				SceneManager.Instance.TransitionToScene(GameScene.OtherPlayerRealmView);
			}
			else
			{
				Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();

				Debug.LogError("Failed to lookup realm: " + request.GetErrorMessage());
				
	            var ackDialog = ErrorSystemManager.Instance.ShowAcknowledgementDialog(LanguageManager.TryAndGetLocString("errdialog.realmview.fail.title"), LanguageManager.TryAndGetLocString("errdialog.realmview.fail.msg"), LanguageManager.TryAndGetLocString("errdialog.realmview.fail.button"), true);
	            var userActionResult = owner.StartCoroutine<bool>(ackDialog);
	            yield return userActionResult.coroutine;
			}
		}
	}
	
	/// <summary>
	/// Restricted is only a provisional result, because lock, shield and player activity are
	/// checked afterwards and return at once. Example: a revenge attack on a realm that is not
	/// attackable, not locked, not shielded and whose player is inactive returns OK. The same realm
	/// from a plain match returns Restricted.
	/// </summary>
	private static AttackAvailability GetAttackAvailablity( RealmDataEventArgs args, bool isRevenge, bool isFromLeaderboard, bool doShieldTest = true )
	{
		Realm realm = args.realm;
		
		AttackAvailability availability = AttackAvailability.OK;
		
		// Leaderboard and revenge attacks skip the attackable flag; neither one skips the checks
		// below.
		if ( !isFromLeaderboard )
		{
			if ( !isRevenge && !args.realmIsAttackable )
			{
				availability = AttackAvailability.Restricted;
			}
		}

		// Lock, shield and activity take precedence over the restriction
        if ( realm.data.lockExpiry > ServerTime.ServerNow )
		{
			return AttackAvailability.DefenderLocked;
		}
		
		// With doShieldTest false, an active shield does not block the attack.
		if ( doShieldTest && realm.data.shieldExpiry > ServerTime.ServerNow )
		{
			return AttackAvailability.DefenderShielded;	
		}
		
		if ( args.playerIsActive )
		{
			return AttackAvailability.DefenderActive;		
		}	

		return availability;
	}
}
