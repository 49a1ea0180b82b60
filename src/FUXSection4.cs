/*
 * Defines the four steps of a tutorial section on home realm protection, along with the handlers
 * they run. PreloadAndVerifyFUXStages builds the stage list. The first stage is an intro dialog
 * that places the skip button, and the second grants a shield and lifts the protection button
 * above the full-screen mask with an arrow pointing at it. The third is a farewell dialog that
 * disables that button, and the fourth ends the tutorial. The protection stage hooks click
 * replacers on the shared event listener and the dialog manager, and its completion handler
 * removes them and lowers the depth again, so the two must run as a pair.
 */
using System;
using System.Collections;
using UnityEngine;

public class FUXSection4 : FUXSection
{
	private void OnShieldDialogClicked(object sender, EventArgs args)
	{
		// The step is recorded only when the FUXManager singleton exists.
		if (Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.ProtectionDialogueClicked, false, false, null, null, null);
		}
	}
	
	private void OnClickProtectionButton(object sender, EventArgs args)
	{
		// Caches the realm HUD on the manager, searching inactive objects too, so that later
		// stages and the completion handler can reach its protection control.
		Singleton<FUXManager>.Instance.cachedHUDRealmBuilding = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<HUDRealmBuilding>(true);
		GarleVel.Realm.Realm activeRealm = PlayerDataManager.Instance.GetActiveRealm();
		if (activeRealm != null)
		{
			// Shield expiry is server time plus the tweakable day count, for example 3 days from
			// now, and it is written to the active realm's data.
			DateTime shieldExpiry = ServerTime.ServerNow.AddDays((double)Singleton<Tweakables>.Instance.Gameplay.fuxShieldLengthDays);
			activeRealm.data.shieldExpiry = shieldExpiry;
		}
		if (Singleton<FUXManager>.Instance.cachedHUDRealmBuilding != null && Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO != null)
		{
			// Reparenting under the dialog manager and raising the depth by the mask depth plus
			// 202 draws the protection control above the full-screen mask; with a mask depth of 10
			// it rises by 212. The completion handler subtracts the same amount.
			Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.transform.parent = Singleton<FUXMainDialogManager>.Instance.gameObject.transform;
			NGUITools.MarkParentAsChanged(Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO);
			Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO, Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200);
			// Disabling and then re-enabling the object runs its disable and enable handlers again
			// after the move.
			Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.SetActive(false);
			Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.SetActive(true);
			RealmViewHUDTrigger trigger = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.GetComponentInChildren<RealmViewHUDTrigger>();
			if (trigger != null)
			{
				trigger.enabled = false;
			}
			ELNERO_UIButton component = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.GetComponentInChildren<ELNERO_UIButton>();
			if (component != null)
			{
				// Both the protection button click and dialog button 1 are routed through the
				// listener's replacers to OnClickProtectionButtonReplacement, which asks the
				// manager for stage 2.
				Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate3 = new GUIDashboardButton.OnClickDelegate(this.OnClickProtectionButtonReplacement);
				EventDelegate.Add(component.onClick, new EventDelegate.Callback(Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer3));
			}
			Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate2 = new GUIDashboardButton.OnClickDelegate(this.OnClickProtectionButtonReplacement);
			Singleton<FUXMainDialogManager>.Instance.Button1ClickReplacer += new EventHandler<EventArgs>(Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer2);
			// The arrow is rotated and placed on the button, or on the protection object when no
			// button is found. It is then shifted by the dialog manager's offset plus 40, so an
			// offset of (20, 10) moves it +60 in x and -50 in y.
			Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 180f, 180f);
			if (component != null)
			{
				Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.position = component.gameObject.transform.position;
			}
			else
			{
				Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.position = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.transform.position;
			}
			Vector3 localPosition = Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition;
			Vector3 arrowPosition = new Vector3(localPosition.x, Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.y, 0f);
			arrowPosition.x += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 40f;
			arrowPosition.y -= Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 40f;
			Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition = arrowPosition;
			Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(true);
		}
	}

	private void OnClickProtectionButtonReplacement(object sender, EventArgs args)
	{
		Singleton<FUXManager>.Instance.TransitionToStage(2);
	}

	public override void PreloadAndVerifyFUXStages()
	{
		ELNERO_List<FUXStage> list = new ELNERO_List<FUXStage>();
		// Stage 1 is the intro dialog. Its setup records the step, shows the top-right anchor and
		// centres the skip button a frame later, and its completion records the dialog click.
		list.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", true, null, null, true, true, Localization.Get("fux.homerealm14title"), Localization.Get("fux.homerealm14dialog"), true, true, false, false, delegate(object sender, EventArgs args)
		{
			if (Singleton<FUXManager>.Exists())
			{
				Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.StartHomeRealmProtection, false, false, null, null, null);
			}
			if (Singleton<FUXMainDialogManager>.Exists() && Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj != null)
			{
				Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj.SetActive(true);
				base.StartCoroutine(this.WaitFrameAndCenterSkipButton());
			}
		}, new FUXStage.OnCompleteDelegate(this.OnShieldDialogClicked)));
		// Stage 2: setup grants the shield and highlights the protection button, and completion
		// undoes the highlight and removes the click hooks.
		list.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", true, null, null, true, true, Localization.Get("fux.homerealm15title"), Localization.Get("fux.homerealm15dialog"), true, true, false, false, new FUXStage.OnSetupDelegate(this.OnClickProtectionButton), new FUXStage.OnCompleteDelegate(this.OnClickProtectionButtonCompletion)));
		// Stage 3: setup disables the protection button, and completion records the farewell
		// click.
		list.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", true, null, null, true, true, Localization.Get("fux.homerealm16title"), Localization.Get("fux.homerealm16dialog"), true, true, false, false, delegate(object sender, EventArgs args)
		{
			if (Singleton<FUXManager>.Instance.cachedHUDRealmBuilding != null)
			{
				ELNERO_UIButton component = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.GetComponentInChildren<ELNERO_UIButton>();
				if (component != null)
				{
					component.isEnabled = false;
				}
			}
		}, delegate(object sender, EventArgs args)
		{
			if (Singleton<FUXManager>.Exists())
			{
				Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FarewellDialogueClicked, false, false, null, null, null);
			}
		}));
		// Stage 4 shows no dialog. Its setup finishes the tutorial and hides the default
		// full-screen mask sprite, and its completion does nothing.
		list.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", true, null, null, false, false, string.Empty, string.Empty, false, false, false, false, delegate(object sender, EventArgs args)
		{
			Singleton<FUXManager>.Instance.FinishFUX(false);
			UISprite sprite = Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.GetComponentInChildren<UISprite>();
			if (sprite != null)
			{
				sprite.enabled = false;
			}
		}, delegate(object sender, EventArgs args)
		{
		}));
		this.stages = list;
	}

	private void OnClickProtectionButtonCompletion(object sender, EventArgs args)
	{
		if (Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.ClickProtectionButton, false, false, null, null, null);
		}
		// This must subtract exactly what OnClickProtectionButton added, or the control stays
		// drawn at the raised depth.
		Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO, -1 * (Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200));
		Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.SetActive(false);
		Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.SetActive(true);
		// Resets the arrow rotation to identity, clears both handler references on the listener
		// and detaches both click replacers.
		Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
		Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate3 = null;
		if (Singleton<FUXManager>.Instance.cachedHUDRealmBuilding != null && Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO != null)
		{
			ELNERO_UIButton component = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.GetComponentInChildren<ELNERO_UIButton>();
			if (component != null)
			{
				EventDelegate.Remove(component.onClick, new EventDelegate.Callback(Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer3));
			}
		}
		Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate2 = null;
		Singleton<FUXMainDialogManager>.Instance.Button1ClickReplacer -= new EventHandler<EventArgs>(Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer2);
	}
	
	/// <summary>
	/// Waits one frame, then finds the realm HUD again and moves the skip button onto the settings
	/// control's position, 110 units right of it in local x, with z set to 0.
	/// </summary>
	public IEnumerator WaitFrameAndCenterSkipButton()
	{
		yield return null;
		Singleton<FUXManager>.Instance.cachedHUDRealmBuilding = Singleton<GUIManager>.Instance.gameObject.GetComponentInChildren<HUDRealmBuilding>(true);
		if (Singleton<FUXMainDialogManager>.Exists() && Singleton<FUXMainDialogManager>.Instance.skipButton != null && Singleton<FUXManager>.Instance.cachedHUDRealmBuilding != null && Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftSettingsGO != null)
		{
			Singleton<FUXMainDialogManager>.Instance.skipButton.transform.position = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.topLeftSettingsGO.transform.position;
			Singleton<FUXMainDialogManager>.Instance.skipButton.transform.localPosition = new Vector3(Singleton<FUXMainDialogManager>.Instance.skipButton.transform.localPosition.x + 110f, Singleton<FUXMainDialogManager>.Instance.skipButton.transform.localPosition.y, 0f);
		}
		yield break;
	}
}
