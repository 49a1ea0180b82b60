/*
 * Builds, in a fixed order, the list of stages that walk the player through the home realm:
 * revealing buildings, buying and placing four resource buildings from the shop, recruiting units
 * at the bastion and barracks, fighting a scripted battle inside the realm view, and opening the
 * quest map. Each FUXStage gets two delegates; the first sets up camera, HUD, arrow and event
 * hooks, and the second records progress and undoes the restrictions the first applied. Stages
 * advance when one-shot handlers call FUXManager's TransitionToNextStage methods, and those
 * handlers unsubscribe themselves and clear the listener slot they used. Stages share state
 * through FUXManager caches and flags, the pointy arrow on FUXMainDialogManager, and this class's
 * bastionWarband, orcwarband and forceEndBattle fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GarleVel.Realm;
using GarleVel.Battle;
using GameData;

public partial class FUXSection2 : FUXSection
{
    //////////////////////////////////////////////////////
    // Home Realm & Battle
    //////////////////////////////////////////////////////
    public override void PreloadAndVerifyFUXStages()
    {
        // The list is replaced, not appended to, so each call rebuilds every stage from scratch
        // and drops the earlier FUXStage objects from this field. Stage order is the Add order
        // below. Later stages read caches and fields that earlier ones fill, such as
        // cachedHUDRealmBuilding, cachedBuildingSelectedDialog, cachedHUDBuildUnitsPanel and
        // bastionWarband. Moving or removing a stage can therefore leave a later stage working
        // against a null or stale reference.
        stages = new ELNERO_List<FUXStage>();

        // The first stage resets the realm into a known starting state. It grants crystals, locks
        // building selection and dragging, and hides nearly all of the realm HUD. It also clears
        // units, research, technologies and warbands, and arms a one-shot state-change hook that
        // hides every building tile except the summon gate. Its second delegate starts preloading
        // the units the battle needs.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, false, Localization.Get("fux.homerealm1title"), Localization.Get("fux.homerealm1dialog"), true, true, false, false,
            delegate(object sender, EventArgs args)
            {
                // Only this recording call is guarded by FUXManager.Exists(). Every following line
                // reads FUXManager.Instance directly, so the rest of this delegate assumes the
                // manager exists.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.StartRealmInit);
                // Adds 400 crystals to the account balance, passing CurrencySpend.DoNotTrack as
                // the spend-tracking argument for this change.
                PlayerDataManager.Instance.GetAccount().UpdateCrystalBalance(400, CurrencySpend.DoNotTrack);

                // The parallax component is switched on only when both the tile map camera
                // singleton and its TrueParallax component are present. If either is missing, the
                // step is skipped without error.
                if (ELNERO_TileMapCamera.Exists())
                {
                    TrueParallax tp = ELNERO_TileMapCamera.Instance.gameObject.GetComponent<TrueParallax>();
                    if (tp != null) tp.enabled = true;
                }

                // These four FUXManager flags stay in force across the stages that follow.
                // FUX_TileMapCamStartAtZero is cleared again in this stage's second delegate.
                // Selection is unlocked only in the gate, bastion and barracks tap stages.
                // FUX_DisableBuildingDragging is never set back to false anywhere in this list.
                FUXManager.Instance.FUX_TileMapCamStartAtZero = true;
                FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;
                FUXManager.Instance.FUX_DisableBuildingSelection = true;
                FUXManager.Instance.FUX_DisableBuildingDragging = true;

                // Both lookups pass true, so components on inactive children are found while their
                // panels are hidden. The results are cached on FUXManager and reused much later:
                // the shop stages, the quest button stage and several second delegates all read
                // cachedHUDRealmBuilding. If the lookup returns null, the null checks in those
                // stages quietly skip their HUD work.
                FUXManager.Instance.cachedHUDRealmBuilding = GUIManager.Instance.gameObject.GetComponentInChildren<HUDRealmBuilding>(true);
                FUXManager.Instance.cachedRealmViewHUD = GUIManager.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>(true);

                // Hides every corner group of the realm HUD. Each child is null-checked
                // separately, so a prefab missing one group still has the others hidden. Later
                // stages turn back on only the bottom-right group (for the shop) and the
                // bottom-left group (for the quest button), and switch their individual children
                // on or off one at a time.
                if (FUXManager.Instance.cachedHUDRealmBuilding != null)
                {
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftAnchorGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.topRightAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.topRightAnchorGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.topLeftBuildersGO != null) FUXManager.Instance.cachedHUDRealmBuilding.topLeftBuildersGO.gameObject.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.topLeftProtectionGO != null) FUXManager.Instance.cachedHUDRealmBuilding.topLeftProtectionGO.gameObject.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.topLeftXPInfoGO != null) FUXManager.Instance.cachedHUDRealmBuilding.topLeftXPInfoGO.gameObject.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.topLeftAchieveGO != null) FUXManager.Instance.cachedHUDRealmBuilding.topLeftAchieveGO.gameObject.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.topLeftSettingsGO != null) FUXManager.Instance.cachedHUDRealmBuilding.topLeftSettingsGO.gameObject.SetActive(false);
                }

                // This one-shot handler runs on the next game state change. The handler is stored
                // in the listener's OnChangedStateDelegate slot, and GameManager's event receives
                // the listener's OnChangedState method. At the end, the handler removes that
                // subscription and nulls the slot, so it runs once. The slot is a single field, so
                // assigning another handler before this one fires would replace it.
                FUXManager.Instance.fuxEventListener.OnChangedStateDelegate = delegate(object s, EventArgs a)
                    {
                        Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                        // Deactivates the tile of every building that does not carry the
                        // summon_gate tag. Entries with a null instance or a null buildingTile are
                        // skipped. The stronghold and bastion stages later reactivate their own
                        // tiles with SetActive(true).
                        List<BuildingInstance> instances = realm.BuildingManager.FindAllBuildings();
                        for (int i = 0; i < instances.Count; i++)
                        {
                            if (instances[i] != null && instances[i].buildingTile != null && !instances[i].template.HasTag("summon_gate"))
                            {
                                instances[i].buildingTile.gameObject.SetActive(false);
                            }
                        }
                        // FindFirstBuildingByTag returns a single building. If the realm has more
                        // than one gate, only that first one has its shield state set here and
                        // tapped later.
                        BuildingInstance gate = realm.BuildingManager.FindFirstBuildingByTag("summon_gate");
                        
                        if (gate != null && gate.buildingTile != null)
                        {
                            // make sure gate's shield is broken after tutorial
                            SummonGateController gateController = gate.buildingTile.GetComponent<SummonGateController>();
                            if (gateController != null)
                            {
                                gateController.SetShieldBroken(true);
                            }
                        }
                        
                        // Removing the listener method from GameManager's event and clearing the
                        // slot make this hook single-use, so later state changes do not hide the
                        // buildings again. This happens only after the loop and the shield step
                        // have finished.
                        GameManager.Instance.OnChangedState -= FUXManager.Instance.fuxEventListener.OnChangedState;
                        FUXManager.Instance.fuxEventListener.OnChangedStateDelegate = null;

                    };
                // The subscription is made after the slot is assigned, so the first state change
                // raised already finds the handler in place.
                GameManager.Instance.OnChangedState += FUXManager.Instance.fuxEventListener.OnChangedState;
 
                // Each realm sub-object is null-checked before it is cleared, so a realm missing
                // its UnitManager, data or TechnologyManager still has the other parts reset.
                // Nothing here runs when there is no active realm.
                Realm r = PlayerDataManager.Instance.GetActiveRealm();
                if (r != null)
                {
                    // make sure units all start from 0 before battle
                    if (r != null && r.UnitManager != null)
                    {
                        r.UnitManager.ClearAllUnitsAndWarbands();
                    }
                    if (r != null && r.data != null && r.data.completedResearch != null)
                    {
                        r.data.completedResearch.Clear();
                    }
                    if (r != null && r.TechnologyManager != null)
                    {
                        r.TechnologyManager.ResetTechnologies();
                    }


                    // The active realm is reached again through a full null chain rather than
                    // through r. After this block, the warband list holds exactly one entry:
                    // "Warband 1" on Team.Player. That warband is added both to the realm data
                    // list and to UnitManager, so the two stay in step.
                    if (PlayerDataManager.Exists() && PlayerDataManager.Instance.GetActiveRealm() != null && PlayerDataManager.Instance.GetActiveRealm().data != null && PlayerDataManager.Instance.GetActiveRealm().data.warbandInstances != null)
                    {
                        // make sure warbands all start from 0 before battle
                        PlayerDataManager.Instance.GetActiveRealm().data.warbandInstances.Clear();
                        // add warband 1 for barracks training
                        WarbandInstance warband1 = new WarbandInstance();
                        warband1.Team = Team.Player;
                        warband1.name = "Warband 1";
                        PlayerDataManager.Instance.GetActiveRealm().data.warbandInstances.Add(warband1);
                        r.UnitManager.AddWarband(warband1);
                    }
                }
                // The battle sound prefab is instantiated only when one is assigned. The new
                // object is not stored, so nothing in these stages later destroys it.
                if (FUXManager.Instance.battleSoundPrefab != null)
                {
                    UnityEngine.Object.Instantiate(FUXManager.Instance.battleSoundPrefab);
                }

                // The top-right anchor object of the dialog manager is shown only when both the
                // manager and that object exist.
                if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.topRightAnchorObj != null)
                {
                    FUXMainDialogManager.Instance.topRightAnchorObj.SetActive(true);
                }

                // Adds the building tags whose call-to-action markers are suppressed. This list is
                // only added to here and only cleared in the second delegate of the first-quest
                // stage. Running this delegate again before reaching that stage would add the same
                // tags a second time.
                FUXManager.Instance.FUX_HideSpecificBuildingCallToActions.Add("barracks");
                FUXManager.Instance.FUX_HideSpecificBuildingCallToActions.Add("bastion");
                FUXManager.Instance.FUX_HideSpecificBuildingCallToActions.Add("mine");

                // Preloads the battle track. The same path is later passed to
                // SoundManager.PlayMusic in the stage that closes the bastion recruit panel. The
                // after-battle stage switches the music to Music/Music_Realm.
                SoundManager.PreloadMusic("Music/Music_Battle", false);

                // Sets the battle HUD for the in-realm fight later in this list. Player name,
                // loot, trophy and deploy prompt are shown, and the timer is hidden. Battle damage
                // is not moved, and the end screen is not limited to the stars.
                FUXManager.Instance.FUX_MoveBattleDamage = false;
                FUXManager.Instance.FUX_ShowBattlePlayerName = true;
                FUXManager.Instance.FUX_ShowBattleLoot = true;
                FUXManager.Instance.FUX_ShowBattleTimer = false;
                FUXManager.Instance.FUX_ShowBattleTrophy = true;
                FUXManager.Instance.FUX_ShowBattleDeployPrompt = true;
                FUXManager.Instance.FUX_EndBattle_HideAllButStars = false;
            },

            delegate(object sender, EventArgs args)
            {
                // This second delegate records the step and clears the camera start-at-zero flag
                // set above. It then starts the PreloadRequiredUnitsForBattle coroutine on this
                // MonoBehaviour. Unity runs that coroutine only while this component's GameObject
                // is active.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.SummonGameDialogueClicked);
                FUXManager.Instance.FUX_TileMapCamStartAtZero = false;

                StartCoroutine(PreloadRequiredUnitsForBattle());
            }));

        // This stage asks the player to tap the summon gate. It unlocks building selection, points
        // the arrow at a tile offset from the gate, and moves the camera to that point. It
        // advances only when the selected building is the gate's own tile.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, false, Localization.Get("fux.homerealm2title"), Localization.Get("fux.homerealm2dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_DisableBuildingSelection = false;

                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                // still need to move camera to gate since first tutorial doesn't move the camera until the end
                BuildingInstance gate = realm.BuildingManager.FindFirstBuildingByTag("summon_gate");
                if (gate != null && gate.buildingTile != null)
                {
                    // The arrow's target is the gate's base tile shifted by -4 on both axes; for
                    // example, base (40, 30) becomes (36, 26). Its world position is projected
                    // into viewport coordinates with the tile map camera. It is then projected
                    // back into world space with the NGUI camera that renders the arrow's layer,
                    // which puts the UI arrow over that map point.
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(gate.buildingTile.TileMapBaseLoc.x - 4f, gate.buildingTile.TileMapBaseLoc.y - 4f)));
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    // After setting the world position, the code reads localPosition back so the
                    // offset is applied in the arrow parent's units. z is forced to 0 so the arrow
                    // stays on the UI plane.
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);

                    // Each axis gets PointArrowOffset plus 50. For example, with PointArrowOffset
                    // (10, 5) and a local position of (200, 100), the arrow ends at (260, 155).
                    tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 50f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    // follow, followPos and followLocalOffset give FUXPointyArrow the same map
                    // point and the same +50 offset used above, so the tracked placement matches
                    // the one just computed. The world point is computed again from the gate tile
                    // rather than reused.
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(gate.buildingTile.TileMapBaseLoc.x - 4f, gate.buildingTile.TileMapBaseLoc.y - 4f));
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(FUXMainDialogManager.Instance.PointArrowOffset.x + 50f, FUXMainDialogManager.Instance.PointArrowOffset.y + 50f, 0.0f);
                }

                // DontCancelMoveToPosition is set to true before the move starts. followPos is
                // assigned only when the gate was found. Without a gate, the camera moves to
                // whatever followPos still held from before.
                ELNERO_TileMapCamera.Instance.DontCancelMoveToPosition = true;
                ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(FUXMainDialogManager.Instance.FUXPointyArrow.followPos, 1f, 1f);

                // This one-shot selection handler compares the selected Building by reference
                // against the gate's tile. Selecting any other building does nothing and leaves
                // the handler subscribed, so the player can tap again until the gate is chosen.
                FUXManager.Instance.fuxEventListener.OnBuildingSelectedDelegate = delegate(Building item)
                {
                    Realm selectedTapRealm = PlayerDataManager.Instance.GetActiveRealm();

                    BuildingInstance selectedTapBuilding = selectedTapRealm.BuildingManager.FindFirstBuildingByTag("summon_gate");
                    if (selectedTapBuilding != null && selectedTapBuilding.buildingTile != null && selectedTapBuilding.buildingTile == item)
                    {
                        // On the gate tap, the subscription and the slot are cleared first. Then
                        // the completed effect and sound play, and SetShieldBroken(false) reverses
                        // the SetShieldBroken(true) done by the first stage's state-change hook.
                        // The stage advances immediately, with no delay.
                        GUIManager.Instance.OnBuildingSelected -= FUXManager.Instance.fuxEventListener.OnBuildingSelected;
                        FUXManager.Instance.fuxEventListener.OnBuildingSelectedDelegate = null;

                        selectedTapBuilding.buildingTile.PlayCompletedEffect();

                        SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");

                        SummonGateController gateController = selectedTapBuilding.buildingTile.GetComponent<SummonGateController>();
                        if (gateController != null)
                        {
                            gateController.SetShieldBroken(false);
                        }

                        FUXManager.Instance.TransitionToNextStage();
                    }
                };

                // The listener's OnBuildingSelected is wrapped in
                // GUIManager.BuildingSelectedDelegate and added to GUIManager's event. The handler
                // above removes that same method when the gate is tapped.
                GUIManager.Instance.OnBuildingSelected += new GUIManager.BuildingSelectedDelegate(FUXManager.Instance.fuxEventListener.OnBuildingSelected);
            },
            delegate(object sender, EventArgs args)
            {
                // Records the gate tap and locks building selection again. Selection stays locked
                // until the bastion tap stage unlocks it.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.TapSummonGate);
                FUXManager.Instance.FUX_DisableBuildingSelection = true;        
            }
            ));

        // This is a dialog-only stage. Both delegates are empty, so the stage consists only of its
        // localized title, its dialog and the constructor flags.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm3title"), Localization.Get("fux.homerealm3dialog"), true, true, false, false,
            delegate(object sender, EventArgs args)
            {

            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Reveals the stronghold. The camera moves to its base tile, the tile (deactivated by the
        // first stage's state-change hook) is reactivated, and the completed effect plays. The
        // stronghold becomes the selected building and tweens in. If no building is tagged
        // stronghold, the stage shows only its dialog.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm4title"), Localization.Get("fux.homerealm4dialog"), true, true, false, false,
            delegate(object sender, EventArgs args)
            {
                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance hall1 = realm.BuildingManager.FindFirstBuildingByTag("stronghold");
                if (hall1 != null && hall1.buildingTile != null)
                {
                    ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(hall1.buildingTile.TileMapBaseLoc), 0.8f, 1f);
                    hall1.buildingTile.gameObject.SetActive(true);

                    hall1.buildingTile.PlayCompletedEffect();

                    // The stronghold is selected only when the current input controller is a
                    // BaseBuildingInputStateController; under any other input state it is revealed
                    // but not selected. DeselectBuildings runs first, so the stronghold ends up as
                    // the only selection.
                    if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                    {
                        (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).DeselectBuildings();
                        (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(hall1.buildingTile);
                    }

                    hall1.buildingTile.TweenGrow();

                }

            },
            delegate(object sender, EventArgs args)
            {
                // Only records that the stronghold dialog was dismissed. The first delegate set no
                // flags that need undoing.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.StrongholdDialogueClicked);
            }
            ));

        // Another dialog-only stage. Its second delegate only records that the construction-site
        // dialog was dismissed.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm5title"), Localization.Get("fux.homerealm5dialog"), true, true, false, false,
            delegate(object sender, EventArgs args)
            {

            },
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.ConstructionSiteDialogueClicked);
            }
            ));

        // This stage has no dialog. It moves the camera near the gate, adds units to two
        // buildings, and starts the EnableBuildingsOverTimeAndTransition coroutine. The delegate
        // itself never calls a transition method, so moving on depends on that coroutine.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance gate = realm.BuildingManager.FindFirstBuildingByTag("summon_gate");
                if (gate != null && gate.buildingTile != null)
                {
                    // Uses the same -4, -4 tile offset from the gate base as the arrow in the gate
                    // tap stage. For example, base (40, 30) gives a camera target of tile (36,
                    // 26).
                    ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(gate.buildingTile.TileMapBaseLoc.x - 4f, gate.buildingTile.TileMapBaseLoc.y - 4f)), 0.8f, 1f);
                }

                if (realm != null)
                {
                    // Add Units to your inventory
                    BuildingInstance barracks_human = realm.BuildingManager.FindFirstBuildingByTag("barracks");
                    // The unit template depends on FUXFaction. DWARVES, HUMANS and TEGU each map
                    // to one unit id. Any other faction leaves unitTemplate null, so neither group
                    // of units is created.
                    GameData.UnitTemplate unitTemplate = null;
                    if (FUXManager.Instance.FUXFaction == Faction.DWARVES)
                    {
                        unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("dwarf_smasher");
                    }
                    else if (FUXManager.Instance.FUXFaction == Faction.HUMANS)
                    {
                        unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("human_footman");
                    }
                    else if (FUXManager.Instance.FUXFaction == Faction.TEGU)
                    {
                        unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("tegu_warrior");
                    }
                    if (unitTemplate != null)
                    {
                        // Creates 13 UnitInstance objects, each built from the template with 1 as
                        // the second argument. When no building is tagged barracks, the units keep
                        // their default location but are still added to UnitManager.
                        for (int i = 0; i < 13; ++i)
                        {
                            UnitInstance foo = new UnitInstance(unitTemplate, 1);
                            if (barracks_human != null)
                            {
                                foo.location = barracks_human.id;
                            }
                            realm.UnitManager.AddUnit(foo);
                        }
                    }

                    // barracks2_human starts as the barracks found above. It is then replaced by a
                    // lookup by building id: "28" for HUMANS, "19" for DWARVES and TEGU. If
                    // FindBuilding returns null, the second group below is added without a
                    // location.
                    BuildingInstance barracks2_human = barracks_human;
                    if (FUXManager.Instance.FUXFaction == Faction.HUMANS)
                    {
                        barracks2_human = realm.BuildingManager.FindBuilding("28");
                    }
                    else if (FUXManager.Instance.FUXFaction == Faction.DWARVES)
                    {
                        barracks2_human = realm.BuildingManager.FindBuilding("19");
                    }
                    else if (FUXManager.Instance.FUXFaction == Faction.TEGU)
                    {
                        barracks2_human = realm.BuildingManager.FindBuilding("19");
                    }
                    // The template is resolved again with the same faction mapping, so both groups
                    // always use the same unit type.
                    unitTemplate = null;
                    if (FUXManager.Instance.FUXFaction == Faction.DWARVES)
                    {
                        unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("dwarf_smasher");
                    }
                    else if (FUXManager.Instance.FUXFaction == Faction.HUMANS)
                    {
                        unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("human_footman");
                    }
                    else if (FUXManager.Instance.FUXFaction == Faction.TEGU)
                    {
                        unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("tegu_warrior");
                    }
                    if (unitTemplate != null)
                    {
                        // Adds 18 more units to the second building. Together with the 13 above, a
                        // supported faction gets 31 units. Units with no template are never
                        // created.
                        for (int i = 0; i < 18; ++i)
                        {
                            UnitInstance foo = new UnitInstance(unitTemplate, 1);
                            if (barracks2_human != null)
                            {
                                foo.location = barracks2_human.id;
                            }
                            realm.UnitManager.AddUnit(foo);
                        }
                    }
                }
                // The coroutine starts whether or not realm was null, so it runs even when no
                // units were added.
                StartCoroutine(EnableBuildingsOverTimeAndTransition());
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // This is the first of four shop stages, here for the gold mine. It shows only the shop
        // button in the bottom-right HUD group, points the arrow at it, and limits the shop to
        // three item ids. It then turns the next click on the shop button into a one-shot step to
        // the next stage.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm6_1title"), Localization.Get("fux.homerealm6_1dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                // The whole bottom-right block, including the arrow coroutine, is skipped when the
                // cached HUD or its anchor is null. Inbox and leaderboard stay hidden, so the shop
                // is the only button shown in that group.
                if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null)
                {
                    FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(true);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.SetActive(true);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO.SetActive(false);
                    StartCoroutine(WaitFrameAndCreatePointyArrowAtShop());
                }

                // FUX_ShopItemOnlyEnable is set with a freshly cleared id list, so only the ids
                // added here pass the shop filter. One id is added per faction prefix, so the same
                // stage works for all three factions. Each later shop stage clears the list and
                // adds its own set.
                FUXManager.Instance.FUX_ShopItemOnlyEnable = true;
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Clear();
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("tegu_gold_mine");
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("human_gold_mine");
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("dwarf_gold_mine");

                // Subscribes OnResourcesShopDisplayed1 to ScreenDisplayedEventArg through
                // Dispatcher. The same handler is subscribed again in each of the three later shop
                // stages.
                Dispatcher.Subscribe<ScreenDisplayedEventArg>(OnResourcesShopDisplayed1);

                // Replaces the shop button's RealmViewHUDTrigger with a GUIStoreTarget pointed at
                // the RESOURCES shop. The later shop stages do not repeat this swap, so they
                // depend on the components left on the button GameObject here.
                if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null)
                {
                    RealmViewHUDTrigger desRV = FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.GetComponent<RealmViewHUDTrigger>();
                    // Unity's GameObject.Destroy is deferred until the end of the current frame,
                    // so the trigger component still exists while the GUIStoreTarget is added on
                    // the next line.
                    if (desRV != null) GameObject.Destroy(desRV);

                    GUIStoreTarget des = FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.AddComponent<GUIStoreTarget>();
                    if (des != null) des.shop = GameData.Shop.RESOURCES;

                    ELNERO_UIButton shopBtn = FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.GetComponent<ELNERO_UIButton>();
                    if (shopBtn != null)
                    {
                        // On the click, the one-shot handler removes OnClickReplacer3 from the
                        // button's NGUI onClick list, then advances, but only if
                        // FUXMainDialogManager exists. If the manager does not exist, the replacer
                        // is still removed and the stage stays. OnClickDelegate3 is a single slot
                        // reused by all four shop stages and by the quest button stage.
                        FUXManager.Instance.fuxEventListener.OnClickDelegate3 = delegate(object s, EventArgs a)
                        {
                            EventDelegate.Remove(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);

                            if (FUXMainDialogManager.Exists())
                            {
                                FUXManager.Instance.TransitionToNextStage();
                            }

                        };
                        // The replacer is added after the slot is filled, so the first click
                        // always finds the handler.
                        EventDelegate.Add(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);
                    }
                }
                
            },
              delegate(object sender, EventArgs args)
              {
                 // Resets the arrow's local rotation to identity, ready for the next stage to
                 // position it.
                 FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
              }
            ));

        // Placement stage for the item just bought. FUX_OverridePurchasePlacement together with
        // location (39, 35) pins where the purchase is placed. The confirm stage that follows
        // moves the camera to that same tile, so the two coordinates must be changed together.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm6_1title"), Localization.Get("fux.homerealm6_2dialog"), false, false, false, true,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_OverridePurchasePlacement = true;
                FUXManager.Instance.FUX_OverridePurchasePlacementLoc = new Vector2(39, 35);
            },
              delegate(object sender, EventArgs args)
              {
                 // This second delegate resets the arrow's rotation and reparents the arrow to
                 // keepTrackOfLastArrowParent. It then hides the bottom-right HUD group again and
                 // turns the placement override off, so later purchases are not forced onto (39,
                 // 35).
                 FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
                 // Assigning transform.parent keeps the arrow's world position and recomputes its
                 // local position against the new parent.
                 FUXMainDialogManager.Instance.pointyArrow.transform.parent = FUXManager.Instance.keepTrackOfLastArrowParent.transform;

                 if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(false);
                 FUXManager.Instance.FUX_OverridePurchasePlacement = false;
              }
            ));

        // Confirm-placement stage. It looks through the yes/no popups under the last purchased
        // building and disables the one whose no layer is showing. It then points the arrow at the
        // one whose yes layer is showing and advances when that popup is clicked.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                HUDYesNoPopup checkmarkHud = null;
                HUDYesNoPopup exitHud = null;
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
                {
                    // A popup counts as the checkmark if its yesLayer is active; otherwise it
                    // counts as the exit if its noLayer is active. A popup with both layers active
                    // counts only as the checkmark. If several match, the last one in
                    // GetComponentsInChildren order wins. Called without true,
                    // GetComponentsInChildren skips inactive popups.
                    HUDYesNoPopup[] huds = FUXManager.Instance.FUX_LastPurchasedBuilding.GetComponentsInChildren<HUDYesNoPopup>();
                    for (int i = 0; i < huds.Length; i++)
                    {
                        if (huds[i].yesLayer != null && huds[i].yesLayer.gameObject.activeSelf)
                        {
                            checkmarkHud = huds[i];
                        }
                        else if (huds[i].noLayer != null && huds[i].noLayer.gameObject.activeSelf)
                        {
                            exitHud = huds[i];
                        }
                    }
                    // Disabling the exit popup keeps the player from cancelling the placement
                    // during this step. Nothing in these stages re-enables it.
                    if (exitHud != null) exitHud.IsEnabled = false;
                }

                // Uses the same projection as the gate arrow but with +20 on each axis instead of
                // +50. For example, PointArrowOffset (10, 5) and a local position of (200, 100)
                // give (230, 125). followPos is the popup's own world position, so the arrow
                // tracks the popup.
                if (checkmarkHud != null)
                {
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(checkmarkHud.transform.position);
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                    tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 20f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = checkmarkHud.transform.position;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(FUXMainDialogManager.Instance.PointArrowOffset.x + 20f, FUXMainDialogManager.Instance.PointArrowOffset.y + 20f, 0.0f);
                }

                // When no active checkmark popup was found, no click handler is attached and
                // nothing in this stage advances. The camera still moves, below.
                if (checkmarkHud != null)
                {
                    // The one-shot handler removes OnClickReplacer from the popup's Click event
                    // and nulls OnClickDelegate before advancing. OnClickDelegate is also used by
                    // the pay-to-finish, dashboard, recruit and quest-attack steps, so only one of
                    // them can be waiting at a time.
                    FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s, EventArgs a)
                    {
                        checkmarkHud.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                        FUXManager.Instance.TransitionToNextStage();
                    };
                    checkmarkHud.Click += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                }

                // The camera target must stay equal to the placement override tile set in the
                // previous stage.
                ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(39, 35)), 1f, 1f);
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Waiting stage. It raises the lower touch blocker and starts
        // WaitForBuildingPlacementAndProceed. When FUX_LastPurchasedBuilding is null, neither
        // happens, and this delegate never advances the stage itself.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
           delegate(object sender, EventArgs args)
           {
               if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
               {
                   // The blocker stays up until the next stage's tween-in handler lowers it. Map
                   // input is blocked from placement until the dashboard buttons have finished
                   // tweening in.
                   if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(true);

                   StartCoroutine(WaitForBuildingPlacementAndProceed());
               } 
           },
           delegate(object sender, EventArgs args)
           {
           }
           ));


        // This is the first of four pay-to-finish stages. It selects the placed building so its
        // dashboard dialog opens, and waits for the buttons to tween in. It then disables every
        // button except the PayToFinishDashboardButton, points the arrow at that button, and
        // advances one second after it is clicked.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                // FUX_ShowSelectedBuildingHUD is set to true just before SelectBuilding and set
                // back to false inside the tween-in handler, so it is on only while the dialog
                // opens. The building is selected only under a BaseBuildingInputStateController.
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null && InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                {
                    FUXManager.Instance.FUX_ShowSelectedBuildingHUD = true;

                    (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(FUXManager.Instance.FUX_LastPurchasedBuilding);
                }

                // The dialog is looked up including inactive children and cached on FUXManager.
                // The other pay-to-finish stages, the bastion and barracks dashboard stages, and
                // the quest-attack stage all reuse this cache without looking it up again.
                FUXManager.Instance.cachedBuildingSelectedDialog = GUIManager.Instance.gameObject.GetComponentInChildren<BuildingSelectedDialog>(true);
                
                // payBtn is declared outside the handler so the closures capture it. The tween-in
                // handler assigns it, and the nested click handler reads it later.
                PayToFinishDashboardButton payBtn = null;
                
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    // This handler runs after the dialog's buttons finish tweening in, when
                    // ActiveButtons is filled and laid out. Any button that is not a
                    // PayToFinishDashboardButton and has an underlying button is disabled. A
                    // PayToFinishDashboardButton is captured instead; if there are several, the
                    // last one wins.
                    FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = delegate(object s, EventArgs a)
                    {
                        for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                        {
                            if (!(FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton) && FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                            {
                                FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = false;
                            }
                            else if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton)
                            {
                                payBtn = (PayToFinishDashboardButton)FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i];
                            }
                        }

                        FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;

                        // The click handler is attached only when the pay button has an underlying
                        // button. The arrow is still placed below whenever the component itself
                        // was found.
                        if (payBtn != null && payBtn.button != null)
                        {
                            // On the pay click, the handler unsubscribes itself, plays the
                            // level-up sound, schedules the next stage after 1.0 second and hides
                            // the arrow. The three later pay-to-finish stages use 0.75 seconds
                            // instead.
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                            {
                                payBtn.DashboardOnClick -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp"); 

                                FUXManager.Instance.TransitionToNextStageAfterDelay(1.0f);
                                FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                            };
                            payBtn.DashboardOnClick += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        }

                        if (payBtn != null)
                        {
                            // The arrow's x gets PointArrowOffset.x + 50 and its y gets
                            // PointArrowOffset.y + 20. When the button has a TweenPosition, its
                            // to.y is added as well, so the arrow uses the button's tween end
                            // height. For example, offset (10, 5), local (200, 100) and to.y 40
                            // give (260, 165).
                            FUXMainDialogManager.Instance.pointyArrow.transform.position = payBtn.gameObject.transform.position;
                            Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                            Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                            tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                            tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                            TweenPosition twp = payBtn.GetComponent<TweenPosition>();
                            if (twp != null) tempPos.y += twp.to.y;
                            FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                            FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                        }

                        // The tween-in subscription and slot are cleared inside the handler, so it
                        // fires once. The touch blocker raised in the waiting stage is then
                        // lowered.
                        FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate -= FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                        FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = null;
                        if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(false);

                    };
                    // The tween-in handler is subscribed only when the dialog was found. Without
                    // the dialog, this stage sets up nothing that could advance it.
                    FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate += FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                }
            },
            delegate(object sender, EventArgs args)
            {
                // Re-enables every button in ActiveButtons that has an underlying button. It also
                // clears the HUD flag in case the tween-in handler never ran.
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                    {
                        if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                        {
                            FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = true;
                        }
                    }
                }
                FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;
            }
             ));
        
        // Second shop stage, for gold storage. It repeats the gold-mine shop setup with a
        // different id set and without the trigger swap. Its second delegate only resets the
        // arrow's rotation.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm6_1title"), Localization.Get("fux.homerealm6_12dialog"), false, true, false, false,
          delegate(object sender, EventArgs args)
          {
              if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null)
              {
                  FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(true);
                  if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.SetActive(true);
                  if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO.SetActive(false);
                  if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO.SetActive(false);
                  StartCoroutine(WaitFrameAndCreatePointyArrowAtShop());
              }

              // Clearing the list first means the gold-mine ids from the previous shop stage no
              // longer pass the shop filter.
              FUXManager.Instance.FUX_ShopItemOnlyEnable = true;
              FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Clear();
              FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("tegu_gold_storage");
              FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("human_gold_storage");
              FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("dwarf_gold_storage");

              Dispatcher.Subscribe<ScreenDisplayedEventArg>(OnResourcesShopDisplayed1);

              // Sets up only the click step. The button's GUIStoreTarget was added in the
              // gold-mine shop stage.
              if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null)
              {
                  ELNERO_UIButton shopBtn = FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.GetComponent<ELNERO_UIButton>();
                  if (shopBtn != null)
                  {
                      FUXManager.Instance.fuxEventListener.OnClickDelegate3 = delegate(object s, EventArgs a)
                      {
                          EventDelegate.Remove(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);

                          if (FUXMainDialogManager.Exists())
                          {
                              FUXManager.Instance.TransitionToNextStage();
                          }

                      };
                      EventDelegate.Add(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);
                  }
              }
          },
            delegate(object sender, EventArgs args)
            {
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
           ));
        
        // Placement override for the storage building at tile (35, 41). The confirm stage that
        // follows moves the camera to that same tile.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_OverridePurchasePlacement = true;
                FUXManager.Instance.FUX_OverridePurchasePlacementLoc = new Vector2(35, 41);
            },
              delegate(object sender, EventArgs args)
              {
                  FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
                  FUXMainDialogManager.Instance.pointyArrow.transform.parent = FUXManager.Instance.keepTrackOfLastArrowParent.transform;

                  if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(false);
                  FUXManager.Instance.FUX_OverridePurchasePlacement = false;
              }
            ));

        // Confirm stage for the gold storage. It is built like the gold-mine confirm stage; only
        // the camera tile differs.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                HUDYesNoPopup checkmarkHud = null;
                HUDYesNoPopup exitHud = null;
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
                {
                    HUDYesNoPopup[] huds = FUXManager.Instance.FUX_LastPurchasedBuilding.GetComponentsInChildren<HUDYesNoPopup>();
                    for (int i = 0; i < huds.Length; i++)
                    {
                        if (huds[i].yesLayer != null && huds[i].yesLayer.gameObject.activeSelf)
                        {
                            checkmarkHud = huds[i];
                        }
                        else if (huds[i].noLayer != null && huds[i].noLayer.gameObject.activeSelf)
                        {
                            exitHud = huds[i];
                        }
                    }
                    if (exitHud != null) exitHud.IsEnabled = false;
                }

                if (checkmarkHud != null)
                {
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(checkmarkHud.transform.position);
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                    tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 20f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = checkmarkHud.transform.position;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(FUXMainDialogManager.Instance.PointArrowOffset.x + 20f, FUXMainDialogManager.Instance.PointArrowOffset.y + 20f, 0.0f);
                }

                if (checkmarkHud != null)
                {
                    FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s, EventArgs a)
                    {
                        checkmarkHud.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                        FUXManager.Instance.TransitionToNextStage();
                    };
                    checkmarkHud.Click += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                }

                // Must match the placement override tile (35, 41) from the previous stage.
                ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(35, 41)), 1f, 1f);
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Same waiting step as after the gold mine: the touch blocker goes up and the placement
        // coroutine starts only when a purchased building is recorded.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
           delegate(object sender, EventArgs args)
           {
               if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
               {
                   if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(true);

                   StartCoroutine(WaitForBuildingPlacementAndProceed());
               }
           },
           delegate(object sender, EventArgs args)
           {
           }
           ));


        // Second pay-to-finish stage. Unlike the first, it does not look up BuildingSelectedDialog
        // again; it reuses the cache filled in the gold-mine pay stage. If that lookup found
        // nothing, this stage never attaches its handlers.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null && InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                {
                    FUXManager.Instance.FUX_ShowSelectedBuildingHUD = true;

                    (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(FUXManager.Instance.FUX_LastPurchasedBuilding);
                }

                PayToFinishDashboardButton payBtn = null;

                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = delegate(object s, EventArgs a)
                    {

                        for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                        {
                            if (!(FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton) && FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                            {
                                FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = false;
                            }
                            else if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton)
                            {
                                payBtn = (PayToFinishDashboardButton)FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i];
                            }
                        }

                        FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;

                        if (payBtn != null && payBtn.button != null)
                        {
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                            {
                                payBtn.DashboardOnClick -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp"); 

                                // The delay is 0.75 seconds here, compared with 1.0 in the
                                // gold-mine pay stage.
                                FUXManager.Instance.TransitionToNextStageAfterDelay(0.75f);
                                FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                            };
                            payBtn.DashboardOnClick += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        }

                        if (payBtn != null)
                        {
                            FUXMainDialogManager.Instance.pointyArrow.transform.position = payBtn.gameObject.transform.position;
                            Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                            Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                            tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                            tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                            TweenPosition twp = payBtn.GetComponent<TweenPosition>();
                            if (twp != null) tempPos.y += twp.to.y;
                            FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                            FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                        }

                        FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate -= FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                        FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = null;
                        if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(false);

                    };
                    FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate += FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                }
            },
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                    {
                        if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                        {
                            FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = true;
                        }
                    }
                }
                FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;
            }
             ));
        
        
        // Third shop stage, for the ironite mine. It uses the same setup as the gold storage shop
        // stage with the ironite mine ids.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm6_1title"), Localization.Get("fux.homerealm6_13dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null)
                {
                    FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(true);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.SetActive(true);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO.SetActive(false);
                    StartCoroutine(WaitFrameAndCreatePointyArrowAtShop());
                }

                FUXManager.Instance.FUX_ShopItemOnlyEnable = true;
                // The ironite mine ids replace the gold storage ids from the previous shop stage.
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Clear();
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("tegu_ironite_mine");
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("human_ironite_mine");
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("dwarf_ironite_mine");

                Dispatcher.Subscribe<ScreenDisplayedEventArg>(OnResourcesShopDisplayed1);

                if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null)
                {
                    ELNERO_UIButton shopBtn = FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.GetComponent<ELNERO_UIButton>();
                    if (shopBtn != null)
                    {
                        FUXManager.Instance.fuxEventListener.OnClickDelegate3 = delegate(object s, EventArgs a)
                        {
                            EventDelegate.Remove(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);

                            if (FUXMainDialogManager.Exists())
                            {
                                FUXManager.Instance.TransitionToNextStage();
                            }

                        };
                        EventDelegate.Add(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);
                    }
                }

            },
            delegate(object sender, EventArgs args)
            {
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            ));
        
        // Placement override at tile (33, 35). The following confirm stage moves the camera to
        // that same tile.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_OverridePurchasePlacement = true;
                FUXManager.Instance.FUX_OverridePurchasePlacementLoc = new Vector2(33, 35);
            },
              delegate(object sender, EventArgs args)
              {
                  FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
                  FUXMainDialogManager.Instance.pointyArrow.transform.parent = FUXManager.Instance.keepTrackOfLastArrowParent.transform;

                  if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(false);
                  FUXManager.Instance.FUX_OverridePurchasePlacement = false;
              }
            ));

        // Confirm stage for the ironite mine, following the same popup scan and one-shot click as
        // the earlier confirm stages.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                HUDYesNoPopup checkmarkHud = null;
                HUDYesNoPopup exitHud = null;
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
                {
                    HUDYesNoPopup[] huds = FUXManager.Instance.FUX_LastPurchasedBuilding.GetComponentsInChildren<HUDYesNoPopup>();
                    for (int i = 0; i < huds.Length; i++)
                    {
                        if (huds[i].yesLayer != null && huds[i].yesLayer.gameObject.activeSelf)
                        {
                            checkmarkHud = huds[i];
                        }
                        else if (huds[i].noLayer != null && huds[i].noLayer.gameObject.activeSelf)
                        {
                            exitHud = huds[i];
                        }
                    }
                    if (exitHud != null) exitHud.IsEnabled = false;
                }

                if (checkmarkHud != null)
                {
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(checkmarkHud.transform.position);
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                    tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 20f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = checkmarkHud.transform.position;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(FUXMainDialogManager.Instance.PointArrowOffset.x + 20f, FUXMainDialogManager.Instance.PointArrowOffset.y + 20f, 0.0f);
                }

                if (checkmarkHud != null)
                {
                    FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s, EventArgs a)
                    {
                        checkmarkHud.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                        FUXManager.Instance.TransitionToNextStage();
                    };
                    checkmarkHud.Click += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                }

                // Must match the placement override tile (33, 35).
                ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(33, 35)), 1f, 1f);
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Waiting step after placing the ironite mine.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
           delegate(object sender, EventArgs args)
           {
               if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
               {
                   if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(true);

                   StartCoroutine(WaitForBuildingPlacementAndProceed());
               }
           },
           delegate(object sender, EventArgs args)
           {
           }
           ));


        // Third pay-to-finish stage, for the ironite mine. It reuses the cached dialog and the
        // 0.75-second delay.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null && InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                {
                    FUXManager.Instance.FUX_ShowSelectedBuildingHUD = true;

                    (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(FUXManager.Instance.FUX_LastPurchasedBuilding);
                }

                PayToFinishDashboardButton payBtn = null;

                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = delegate(object s, EventArgs a)
                    {
                        for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                        {
                            if (!(FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton) && FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                            {
                                FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = false;
                            }
                            else if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton)
                            {
                                payBtn = (PayToFinishDashboardButton)FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i];
                            }
                        }

                        FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;

                        if (payBtn != null && payBtn.button != null)
                        {
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                            {
                                payBtn.DashboardOnClick -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");

                                FUXManager.Instance.TransitionToNextStageAfterDelay(0.75f);
                                FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                            };
                            payBtn.DashboardOnClick += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        }

                        if (payBtn != null)
                        {
                            FUXMainDialogManager.Instance.pointyArrow.transform.position = payBtn.gameObject.transform.position;
                            Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                            Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                            tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                            tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                            TweenPosition twp = payBtn.GetComponent<TweenPosition>();
                            if (twp != null) tempPos.y += twp.to.y;
                            FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                            FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                        }

                        FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate -= FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                        FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = null;
                        if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(false);

                    };
                    FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate += FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                }
            },
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                    {
                        if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                        {
                            FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = true;
                        }
                    }
                }
                FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;
            }
             ));

        // Fourth shop stage, for ironite storage. This is the last stage that restricts the shop
        // item list.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm6_1title"), Localization.Get("fux.homerealm6_14dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null)
                {
                    FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(true);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.SetActive(true);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightInboxGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightLeaderGO.SetActive(false);
                    StartCoroutine(WaitFrameAndCreatePointyArrowAtShop());
                }

                FUXManager.Instance.FUX_ShopItemOnlyEnable = true;
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Clear();
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("tegu_ironite_storage");
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("human_ironite_storage");
                FUXManager.Instance.FUX_ShopItemOnlyEnableIds.Add("dwarf_ironite_storage");

                Dispatcher.Subscribe<ScreenDisplayedEventArg>(OnResourcesShopDisplayed1);

                if (FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null)
                {
                    ELNERO_UIButton shopBtn = FUXManager.Instance.cachedHUDRealmBuilding.bottomRightShopGO.GetComponent<ELNERO_UIButton>();
                    if (shopBtn != null)
                    {
                        FUXManager.Instance.fuxEventListener.OnClickDelegate3 = delegate(object s, EventArgs a)
                        {
                            EventDelegate.Remove(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);

                            if (FUXMainDialogManager.Exists())
                            {
                                FUXManager.Instance.TransitionToNextStage();
                            }

                        };
                        EventDelegate.Add(shopBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);
                    }
                }

            },
            delegate(object sender, EventArgs args)
            {
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            ));

        // Placement override at tile (29, 41). The following confirm stage moves the camera to
        // that same tile.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_OverridePurchasePlacement = true;
                FUXManager.Instance.FUX_OverridePurchasePlacementLoc = new Vector2(29, 41);
            },
              delegate(object sender, EventArgs args)
              {
                  FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
                  FUXMainDialogManager.Instance.pointyArrow.transform.parent = FUXManager.Instance.keepTrackOfLastArrowParent.transform;

                  if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomRightAnchorGO.SetActive(false);
                  FUXManager.Instance.FUX_OverridePurchasePlacement = false;
              }
            ));

        // Confirm stage for the ironite storage.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                HUDYesNoPopup checkmarkHud = null;
                HUDYesNoPopup exitHud = null;
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
                {
                    HUDYesNoPopup[] huds = FUXManager.Instance.FUX_LastPurchasedBuilding.GetComponentsInChildren<HUDYesNoPopup>();
                    for (int i = 0; i < huds.Length; i++)
                    {
                        if (huds[i].yesLayer != null && huds[i].yesLayer.gameObject.activeSelf)
                        {
                            checkmarkHud = huds[i];
                        }
                        else if (huds[i].noLayer != null && huds[i].noLayer.gameObject.activeSelf)
                        {
                            exitHud = huds[i];
                        }
                    }
                    if (exitHud != null) exitHud.IsEnabled = false;
                }

                if (checkmarkHud != null)
                {
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(checkmarkHud.transform.position);
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                    tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 20f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = checkmarkHud.transform.position;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(FUXMainDialogManager.Instance.PointArrowOffset.x + 20f, FUXMainDialogManager.Instance.PointArrowOffset.y + 20f, 0.0f);
                }

                if (checkmarkHud != null)
                {
                    FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s, EventArgs a)
                    {
                        checkmarkHud.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                        FUXManager.Instance.TransitionToNextStage();
                    };
                    checkmarkHud.Click += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                }

                // Must match the placement override tile (29, 41).
                ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(29, 41)), 1f, 1f);
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Waiting step after placing the ironite storage.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
           delegate(object sender, EventArgs args)
           {
               if (FUXManager.Instance.FUX_LastPurchasedBuilding != null)
               {
                   if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(true);

                   StartCoroutine(WaitForBuildingPlacementAndProceed());
               }
           },
           delegate(object sender, EventArgs args)
           {
           }
           ));


        // Fourth and last pay-to-finish stage. It reuses the cached dialog and the 0.75-second
        // delay.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.FUX_LastPurchasedBuilding != null && InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                {
                    FUXManager.Instance.FUX_ShowSelectedBuildingHUD = true;

                    (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(FUXManager.Instance.FUX_LastPurchasedBuilding);
                }

                PayToFinishDashboardButton payBtn = null;

                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = delegate(object s, EventArgs a)
                    {
                        for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                        {
                            if (!(FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton) && FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                            {
                                FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = false;
                            }
                            else if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is PayToFinishDashboardButton)
                            {
                                payBtn = (PayToFinishDashboardButton)FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i];
                            }
                        }

                        FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;

                        if (payBtn != null && payBtn.button != null)
                        {
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                            {
                                payBtn.DashboardOnClick -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp");

                                FUXManager.Instance.TransitionToNextStageAfterDelay(0.75f);
                                FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                            };
                            payBtn.DashboardOnClick += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        }

                        if (payBtn != null)
                        {
                            FUXMainDialogManager.Instance.pointyArrow.transform.position = payBtn.gameObject.transform.position;
                            Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                            Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                            tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                            tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                            TweenPosition twp = payBtn.GetComponent<TweenPosition>();
                            if (twp != null) tempPos.y += twp.to.y;
                            FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                            FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                        }

                        FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate -= FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                        FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = null;
                        if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(false);

                    };
                    FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate += FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                }
            },
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                    {
                        if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                        {
                            FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = true;
                        }
                    }
                }
                FUXManager.Instance.FUX_ShowSelectedBuildingHUD = false;
            }
             ));
        
        // Dialog-only stage. Its second delegate records the dismissal as BastionDialogueClicked.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm6title"), Localization.Get("fux.homerealm6dialog"), true, true, false, false,
            delegate(object sender, EventArgs args)
            {

            },
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BastionDialogueClicked);
            }
            ));

        // Bastion tap stage. It reveals the bastion tile and points a mirrored arrow at it.
        // Selection is limited to that one tile, and the stage advances when the tile is tapped.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm7title"), Localization.Get("fux.homerealm7dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance buildingInst = realm.BuildingManager.FindFirstBuildingByTag("bastion");
                if (buildingInst != null && buildingInst.buildingTile != null)
                {
                    // Reactivates the tile that the first stage's state-change hook deactivated
                    // and clears any existing selection. Then it plays the completed effect and
                    // the grow tween.
                    buildingInst.buildingTile.gameObject.SetActive(true);
                    if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                    {
                        (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).DeselectBuildings();
                    }
                    buildingInst.buildingTile.PlayCompletedEffect();
                    buildingInst.buildingTile.TweenGrow();

                    // The target tile is the bastion base shifted by -2 on both axes; for example,
                    // (20, 30) becomes (18, 28). The arrow is rotated 180 degrees about y to face
                    // the other way, and its x offset is negated to match. With PointArrowOffset.x
                    // of 10, the x shift is -40, while y still gets PointArrowOffset.y + 50.
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(buildingInst.buildingTile.TileMapBaseLoc.x - 2f, buildingInst.buildingTile.TileMapBaseLoc.y - 2f)));
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);

                    tempPos.x += -1f * (FUXMainDialogManager.Instance.PointArrowOffset.x + 30f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 50f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(buildingInst.buildingTile.TileMapBaseLoc.x - 2f, buildingInst.buildingTile.TileMapBaseLoc.y - 2f));
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(-1f * (FUXMainDialogManager.Instance.PointArrowOffset.x + 30f), FUXMainDialogManager.Instance.PointArrowOffset.y + 50f, 0.0f);

                    // The camera centres on the same map point the arrow follows.
                    ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(FUXMainDialogManager.Instance.FUXPointyArrow.followPos, 0.8f, 1f);

                    // FUX_CanOnlySelectBuilding names the single tile the player may select, and
                    // selection is unlocked for it. The second delegate clears the restriction,
                    // and the tap handler locks selection again.
                    FUXManager.Instance.FUX_CanOnlySelectBuilding = buildingInst.buildingTile;
                    FUXManager.Instance.FUX_DisableBuildingSelection = false;

                    // On the bastion tap, this one-shot handler unsubscribes itself and turns the
                    // selected-building HUD flag on. It raises the touch blocker, reselects the
                    // bastion so its dashboard opens, locks selection and advances. Taps on any
                    // other building are ignored, and the handler stays subscribed.
                    FUXManager.Instance.fuxEventListener.OnBuildingSelectedDelegate = delegate(Building item)
                    {
                        Realm selectedTapRealm = PlayerDataManager.Instance.GetActiveRealm();

                        BuildingInstance selectedTapBuilding = selectedTapRealm.BuildingManager.FindFirstBuildingByTag("bastion");
                        if (selectedTapBuilding != null && selectedTapBuilding.buildingTile != null && selectedTapBuilding.buildingTile == item)
                        {
                            GUIManager.Instance.OnBuildingSelected -= FUXManager.Instance.fuxEventListener.OnBuildingSelected;
                            FUXManager.Instance.fuxEventListener.OnBuildingSelectedDelegate = null;

                            FUXManager.Instance.FUX_ShowSelectedBuildingHUD = true;

                            if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(true);

                            if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                            {
                                (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).DeselectBuildings();
                                (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(selectedTapBuilding.buildingTile);
                            }

                            FUXManager.Instance.FUX_DisableBuildingSelection = true;

                            FUXManager.Instance.TransitionToNextStage();
                        }
                    };

                    GUIManager.Instance.OnBuildingSelected += new GUIManager.BuildingSelectedDelegate(FUXManager.Instance.fuxEventListener.OnBuildingSelected);
                }
            },
			delegate(object sender, EventArgs args)
			{
                // Records the tap, resets the arrow's rotation from the mirrored (0, 180, 0), and
                // lifts the single-building restriction.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BastionClicked);
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				FUXManager.Instance.FUX_CanOnlySelectBuilding = null;
			}
            ));

        // Bastion dashboard stage. Its dialog text has the localized bastion-units button name
        // inserted into it. After the buttons tween in, every button except the
        // BastionDashboardButton is disabled and the arrow points at that button. A click on it
        // advances immediately.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm8title"), string.Format(Localization.Get("fux.homerealm8dialog"), Localization.Get("buildingselectionHUD.BastionUnits")), false, false, false, false,
            delegate(object sender, EventArgs args)
            {   
                BastionDashboardButton bastionBtn = null;

                // When the dialog cache is null, nothing is hooked up, and this stage cannot
                // advance by a click.
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    // don't show building name t start since it will mess up (this overrides the building selection dialog's findandname function)
                    if (FUXManager.Instance.cachedBuildingSelectedDialog.buildingNameLabel != null) FUXManager.Instance.cachedBuildingSelectedDialog.buildingNameLabel.gameObject.SetActive(false);
                    // Follows the same one-shot tween-in pattern as the pay-to-finish stages, but
                    // keyed on BastionDashboardButton. This stage does not touch
                    // FUX_ShowSelectedBuildingHUD, which the bastion tap handler turned on.
                    FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = delegate(object s, EventArgs a)
                    {

                        for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                        {
                            if (!(FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is BastionDashboardButton) && FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                            {
                                FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = false;
                            }
                            else if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i] is BastionDashboardButton)
                            {
                                bastionBtn = (BastionDashboardButton)FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i];
                            }
                        }

                        if (bastionBtn != null && bastionBtn.button != null)
                        {
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                            {
                                bastionBtn.DashboardOnClick -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                FUXManager.Instance.TransitionToNextStage();
                            };
                            bastionBtn.DashboardOnClick += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        }

                        if (bastionBtn != null)
                        {
                            FUXMainDialogManager.Instance.pointyArrow.transform.position = bastionBtn.gameObject.transform.position;
                            Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                            Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                            tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                            tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                            TweenPosition twp = bastionBtn.GetComponent<TweenPosition>();
                            if (twp != null) tempPos.y += twp.to.y;
                            FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                            FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                        }

                        FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate -= FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                        FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = null;
                        // Lowers the touch blocker that the bastion tap handler raised.
                        if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(false);

                    };
                    FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate += FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                }
            },
            delegate(object sender, EventArgs args)
            {
                // Re-enables the dashboard buttons. The building name label hidden at the start of
                // this stage stays hidden until the quest-attack stage's second delegate shows it
                // again.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BastionUnitsButtonClicked);

                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                    {
                        if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                        {
                            FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = true;
                        }
                    }
                }
            }
             ));

        // Bastion recruit stage. It finds the BuildUnitsPanel and waits for it to finish showing,
        // then leaves only the first unit card visible. After five clicks or holds on that card,
        // it finishes training and advances. The close, finish and prev/next buttons are hidden
        // while the stage runs.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                // Inactive objects are included in the search. The first panel found is cached and
                // reused by the barracks recruit stage and both panel-closing stages. If no panel
                // is found, the cache keeps whatever it held before.
                BuildUnitsPanel[] huds = GUIManager.Instance.gameObject.GetComponentsInChildren<BuildUnitsPanel>(true);
                if (huds.Length > 0)
                {
                    FUXManager.Instance.cachedHUDBuildUnitsPanel = huds[0];
                }

                if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null)
                {
                    // clickCount is local to this delegate and captured by the click handler, so
                    // it starts at 0 each time the first delegate runs.
                    int clickCount = 0;

                    // This handler runs on every ShowFinished raised by the panel until this
                    // stage's second delegate removes the subscription. It re-reads the card list
                    // each time.
                    FUXManager.Instance.fuxEventListener.ShowFinishedDelegate = delegate(object s, EventArgs a)
                    {
                        if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null)
                        {
                            GUIUnitCard card1 = null;
                            ELNERO_List<GUIUnitCard> cards = FUXManager.Instance.cachedHUDBuildUnitsPanel.TemplateCards;
                            if (cards.Count > 0)
                            {
                                card1 = cards[0];
                            }
                            // The loop walks backwards from the last card down to index 1, so card
                            // 0 stays active and every other template card is hidden. With one
                            // card or none, the loop body never runs.
                            for (int i = cards.Count - 1; i > 0; i--)
                            {
                                cards[i].gameObject.SetActive(false);
                            }

                            if (card1 != null)
                            {
                                // Counts clicks on the first card, with Click and Hold both
                                // feeding the same counter. The first call (clickCount 0) swaps
                                // the floating text to the second bastion string. Calls two to
                                // four only count, and the fifth brings clickCount to 5 and ends
                                // the step.
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s1, EventArgs a1)
                                {
                                    if (clickCount == 0) FUXMainDialogManager.Instance.detachedText.text = Localization.Get("fux.homerealmbastion2");

                                    clickCount++;

                                    if (clickCount >= 5)
                                    {
                                        // At five clicks, the card is disabled in the panel,
                                        // turned into a non-button and greyed out, and its info
                                        // button is disabled. FUX_DontReenableUnitCards keeps it
                                        // that way until the second delegate clears the flag. Both
                                        // the Click and Hold subscriptions are removed.
                                        FUXManager.Instance.cachedHUDBuildUnitsPanel.DisableTemplateButton(card1);
                                        card1.IsButton = false;
                                        card1.SetButtonType(GUIUnitCard.ButtonType.None);
                                        card1.SetGreyedOut(true);
                                        card1.infoButton.isEnabled = false;

                                        FUXManager.Instance.FUX_DontReenableUnitCards = true;
                                        card1.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                        card1.Hold -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                        FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                        SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp"); 

                                        // RequestFinishAll is called on the panel's trainer for
                                        // its building, with true. It is skipped if the trainer or
                                        // building is missing, but the stage still advances after
                                        // 1 second and the text and arrow are hidden.
                                        if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.Trainer != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.Building != null)
                                        {
                                            FUXManager.Instance.cachedHUDBuildUnitsPanel.Trainer.RequestFinishAll(FUXManager.Instance.cachedHUDBuildUnitsPanel.Building, true);
                                        }
                                        FUXManager.Instance.TransitionToNextStageAfterDelay(1.0f);

                                        FUXMainDialogManager.Instance.detachedText.gameObject.SetActive(false);
                                        FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                                    }
                                };
                                card1.Click += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                card1.Hold += FUXManager.Instance.fuxEventListener.OnClickReplacer;

                                // The arrow is tilted -45 degrees about z and placed at the card's
                                // world position. It is then moved right by PointArrowOffset.x +
                                // 100 local units, keeping the card's height.
                                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 0, -45f);
                                FUXMainDialogManager.Instance.pointyArrow.transform.position = card1.gameObject.transform.position;
                                Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                                Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                                tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 100f);                                
                                FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                                FUXMainDialogManager.Instance.pointyArrow.SetActive(true);


                                // The floating text is placed at the arrow's world position, then
                                // moved 100 local units to the right so it sits beside the arrow.
                                FUXMainDialogManager.Instance.detachedText.text = Localization.Get("fux.homerealmbastion");
                                FUXMainDialogManager.Instance.detachedText.gameObject.transform.position = FUXMainDialogManager.Instance.pointyArrow.transform.position;
                                Vector3 localPosition = FUXMainDialogManager.Instance.detachedText.gameObject.transform.localPosition;
                                tempPos = new Vector3(localPosition.x, FUXMainDialogManager.Instance.detachedText.gameObject.transform.localPosition.y, 0.0f);
                                tempPos.x += (100f);
                                FUXMainDialogManager.Instance.detachedText.gameObject.transform.localPosition = tempPos;
                                FUXMainDialogManager.Instance.detachedText.gameObject.gameObject.SetActive(true);

                                // This info-button handler hides the arrow and text and removes
                                // itself. It also removes the card's Click and Hold handlers and
                                // clears OnClickDelegate, so once the info button is used, the
                                // click counter above stops running.
                                FUXManager.Instance.fuxEventListener.OnClickDelegate2 = delegate(object s2, EventArgs a2)
                                {
                                    if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.pointyArrow != null && FUXMainDialogManager.Instance.detachedText != null)
                                    {
                                        FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                                        FUXMainDialogManager.Instance.detachedText.gameObject.gameObject.SetActive(false);
                                    }

                                    card1.InfoButtonClicked -= FUXManager.Instance.fuxEventListener.OnClickReplacer2;
                                    FUXManager.Instance.fuxEventListener.OnClickDelegate2 = null;

                                    card1.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                    card1.Hold -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                    FUXManager.Instance.fuxEventListener.OnClickDelegate = null;
                                };
                                card1.InfoButtonClicked += FUXManager.Instance.fuxEventListener.OnClickReplacer2;

                                // The loop overwrites the cache on each pass, so it ends holding
                                // the last UpgradeUnitDialog found, inactive ones included. That
                                // dialog's close button is hidden.
                                UpgradeUnitDialog[] huds2 = GUIManager.Instance.gameObject.GetComponentsInChildren<UpgradeUnitDialog>(true);
                                for (int i = 0; i < huds2.Length; i++)
                                {
                                    FUXManager.Instance.cachedUpgradeUnitDialog = huds2[i];
                                }

                                if (FUXManager.Instance.cachedUpgradeUnitDialog != null && FUXManager.Instance.cachedUpgradeUnitDialog.closeButton != null) FUXManager.Instance.cachedUpgradeUnitDialog.closeButton.gameObject.SetActive(false);
                            }
                        }
                    };
                    // The ShowFinished subscription is added after the handler is stored, and only
                    // when a panel was found.
                    FUXManager.Instance.cachedHUDBuildUnitsPanel.ShowFinished += FUXManager.Instance.fuxEventListener.OnShowFinished;

                    // The close and finish buttons are hidden only when both exist. The skip
                    // button is moved to the X button's world position and then 50 local units to
                    // the left, taking the place of the hidden close button.
                    if (FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.FinishButton != null)
                    {
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton.gameObject.SetActive(false);
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.FinishButton.gameObject.SetActive(false);
                        if (FUXManager.Instance.cachedHUDBuildUnitsPanel.FinishAllLabel != null) FUXManager.Instance.cachedHUDBuildUnitsPanel.FinishAllLabel.gameObject.SetActive(false);
                        if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.skipButton != null)
                        {
                            FUXMainDialogManager.Instance.skipButton.transform.position = FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton.transform.position;
                            FUXMainDialogManager.Instance.skipButton.transform.localPosition = new Vector3(FUXMainDialogManager.Instance.skipButton.transform.localPosition.x - 50, FUXMainDialogManager.Instance.skipButton.transform.localPosition.y, 0);
                        }
                    }
                    // The previous and next building buttons are hidden only when both references
                    // exist.
                    if (FUXManager.Instance.cachedHUDBuildUnitsPanel.prevBuildingButton != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.nextBuildingButton != null)
                    {
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.prevBuildingButton.SetActive(false);
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.nextBuildingButton.SetActive(false);
                    }
                }
            },
			delegate(object sender, EventArgs args)
			{
                // Removes the ShowFinished subscription and clears its slot, then releases the
                // no-reenable flag. Card 0 becomes a button again with its info button enabled.
                // DisableTemplateButton and the grey-out are not reversed here.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.RecruitAllBastionUnits);
                FUXManager.Instance.cachedHUDBuildUnitsPanel.ShowFinished -= FUXManager.Instance.fuxEventListener.OnShowFinished;
                FUXManager.Instance.fuxEventListener.ShowFinishedDelegate = null;

                FUXManager.Instance.FUX_DontReenableUnitCards = false;
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
                GUIUnitCard card1 = null;
                if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null)
                {
                    ELNERO_List<GUIUnitCard> cards = FUXManager.Instance.cachedHUDBuildUnitsPanel.TemplateCards;
                    if (cards.Count > 0)
                    {
                        card1 = cards[0];
                    }

                    if (card1 != null)
                    {
                        card1.InfoButtonClicked -= FUXManager.Instance.fuxEventListener.OnClickReplacer2;
                        card1.IsButton = true;
                        card1.infoButton.isEnabled = true;
                    }
                }

                FUXManager.Instance.fuxEventListener.OnClickDelegate2 = null;
				
			}
            ));

        // Closes the recruit panel by calling OnClick on the RealmViewHUDTrigger of the X button,
        // which the recruit stage hid. It then locks selection, turns off the bastion's grid and
        // range fade-ins and clears the selection. The skip button returns to its stored default,
        // the stage moves on after 0.5 seconds, and the battle music starts.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_DisableBuildingSelection = true;
                if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton != null)
                {
                    RealmViewHUDTrigger des = FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton.gameObject.GetComponent<RealmViewHUDTrigger>();
                    if (des != null)
                    {
                        des.OnClick();
                    }
                }

                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance bastion = realm.BuildingManager.FindFirstBuildingByTag("bastion");
                if (bastion != null && bastion.buildingTile != null)
                {
                    bastion.buildingTile.TileMapGrid.doFadeInWhenDone = false;
                    bastion.buildingTile.TileMapRange.doFadeInWhenDone = false;
                }

                if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                {
                    (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).DeselectBuildings();
                }
                if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.skipButton != null)
                {
                    // Restores both the world and local positions stored on FUXMainDialogManager.
                    // The local position is applied last, so it is the one that ends up in effect.
                    FUXMainDialogManager.Instance.skipButton.transform.position = FUXMainDialogManager.Instance.defaultSkipButtonPos;
                    FUXMainDialogManager.Instance.skipButton.transform.localPosition = FUXMainDialogManager.Instance.defaultSkipButtonLocalPos;
                }
                
                FUXManager.Instance.TransitionToNextStageAfterDelay(0.5f);
                
                SoundManager.PlayMusic("Music/Music_Battle", false);
                
            },
            delegate(object sender, EventArgs args)
            {

            }
            ));

        // Sets up the surprise attack. A BattleManager is created from its prefab, and the battle
        // is flagged as playing inside the realm view. The bastion's units become the enemy
        // warband, a scripted group becomes the player's warband, and the realm itself is set as
        // EnemyRealm.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm9title"), Localization.Get("fux.homerealm9dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.SurpriseAttackDialogue);
                GameObject go = GameObject.Instantiate(FUXManager.Instance.battleManagerPrefab);
                FUXManager.Instance.battleManager = go.GetComponent<BattleManager>();
                FUXManager.Instance.FUX_PlayingBattleInRealmView = true;

                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance bastion = realm.BuildingManager.FindFirstBuildingByTag("bastion");
                if (bastion != null && bastion.buildingTile != null)
                {    
                    // bastionWarband is a field of this class; the stage after the battle reads
                    // its members again. The new Warband copies name, team, icon and the generated
                    // and bastion flags from the realm's stored bastion warband, and uses the id
                    // "bastionwb".
                    WarbandInstance bastionWarbandInstance = realm.UnitManager.GetBastionWarband(bastion.id);
                    bastionWarband = new Warband("bastionwb", bastionWarbandInstance.name, bastionWarbandInstance.Team, bastionWarbandInstance.icon, false, bastionWarbandInstance.generatedWarband, bastionWarbandInstance.bastionWarband);
                    IList<UnitInstance> unitInstances = realm.UnitManager.GetAllUnits();
                    // Every unit whose location equals the bastion id is built through the unit
                    // factory on Team.Enemy, kept inactive, linked to the realm and added to the
                    // warband. Units stationed anywhere else, such as those placed at the
                    // barracks, are left out.
                    for(int i = 0; i < unitInstances.Count; i++)
                    {
                        if (unitInstances[i].location == bastion.id)
                        {
                            Unit u = GameDataLoader.Instance.MyUnitFactory.CreateUnit(unitInstances[i], Team.Enemy);
                            u.gameObject.SetActive(false);
                            u.realm = realm;
                            u.SetTeam(Team.Enemy);
                            bastionWarband.AddToWarband(u);
                            bastionWarband.showDebugSightRadius = false;
                        }
                    }

                    // The warband is sorted once after all members are added. It is then attached
                    // to the bastion tile and registered as the enemy side. AddDefensiveCombatAI
                    // runs only if the tile has a BuildingController.
                    bastionWarband.SortWarband();

                    bastion.buildingTile.AddWarband(bastionWarband);
                    FUXManager.Instance.battleManager.RegisterEnemyWarband(bastionWarband);
                    BuildingController buildingController = bastion.buildingTile.gameObject.GetComponent<BuildingController>();
                    if (buildingController != null)
                    {
                        buildingController.AddDefensiveCombatAI();
                    }
                }

                // The attacking warband uses "orcwb" as both id and name, Team.Player, and the
                // icon name empty_1x1. Its WarbandInstance is local and is not added to the
                // realm's data.
                WarbandInstance orcwarbandInstance = new WarbandInstance();
                orcwarbandInstance.id = "orcwb";
                orcwarbandInstance.name = orcwarbandInstance.id;
                orcwarbandInstance.generatedWarband = false;
                orcwarbandInstance.bastionWarband = false;
                orcwarbandInstance.Team = Team.Player;
                orcwarband = new Warband(orcwarbandInstance.id, orcwarbandInstance.name, orcwarbandInstance.Team, "empty_1x1", false, false, false);
                // Builds two kaibu_brawler and three kaibu_grunt units, each from a UnitInstance
                // with 7 as the second argument. A missing template drops only that group, so the
                // warband holds from zero to five units.
                GameData.UnitTemplate unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("kaibu_brawler");
                if (unitTemplate != null)
                {
                    for (int i = 0; i < 2; ++i)
                    {
                        UnitInstance foo = new UnitInstance(unitTemplate, 7);
                        Unit u = GameDataLoader.Instance.MyUnitFactory.CreateUnit(foo, Team.Player);
                        u.gameObject.SetActive(false);
                        u.SetTeam(Team.Player);
                        orcwarband.AddToWarband(u);
                        orcwarband.showDebugSightRadius = false;
                    }
                }
                unitTemplate = ResourceManager.Instance.TemplateDatabase.LookupUnit("kaibu_grunt");
                if (unitTemplate != null)
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        UnitInstance foo = new UnitInstance(unitTemplate, 7);
                        Unit u = GameDataLoader.Instance.MyUnitFactory.CreateUnit(foo, Team.Player);
                        u.gameObject.SetActive(false);
                        u.SetTeam(Team.Player);
                        orcwarband.AddToWarband(u);
                        orcwarband.showDebugSightRadius = false;
                    }
                }

                orcwarband.SortWarband();

                // The attackers are registered as the player side while the realm's own defenders
                // are the enemy side, which reverses the roles relative to the realm owner for
                // this battle.
                FUXManager.Instance.battleManager.RegisterPlayerWarband(orcwarband);
                FUXManager.Instance.battleManager.EnemyRealm = realm;
                // Advances one second after setup. Combat is started in the next stage.
                FUXManager.Instance.TransitionToNextStageAfterDelay(1f);
            },
            delegate(object sender, EventArgs args)
            {

            }));

        // Battle stage. The camera moves to tile (63, 13), the battle end is wired to
        // TransitionToNextStageEvent, and the forced-end coroutine starts. Combat then begins and
        // the attacking warband is deployed at tile (72, 4).
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, false, Localization.Get("fux.homerealm9title"), Localization.Get("fux.homerealm9dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(63, 13)), 0.8f, 1f);

                // Setting OnBattleEndedDelegate makes the end of the battle advance the sequence.
                // The after-battle stage sets it back to null.
                FUXManager.Instance.fuxEventListener.OnBattleEndedDelegate = new FUXEventListener.CombatEventDelegate(FUXManager.Instance.TransitionToNextStageEvent);

                // forceEndBattle is set to true before the coroutine starts, so it is already true
                // on the coroutine's first step. The flag stays true until this stage's second
                // delegate sets it to false.
                forceEndBattle = true;
                StartCoroutine(ForceEndBattleAfterDelay());
                
                // StartCombat is called before Deploy, so the warband joins a battle that has
                // already been started. Unselect follows the deployment.
                FUXManager.Instance.battleManager.StartCombat();
                orcwarband.Deploy(new Vector2(72, 4), false, true);

                orcwarband.Unselect();
            },
            delegate(object sender, EventArgs args)
            {
                forceEndBattle = false;
            }
            ));

        // After-battle stage. It leaves in-realm battle mode, clears the battle-end hook, switches
        // back to the realm music and advances after 1 second.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {

                FUXManager.Instance.FUX_PlayingBattleInRealmView = false;
                FUXManager.Instance.fuxEventListener.OnBattleEndedDelegate = null;
                SoundManager.PlayMusic("Music/Music_Realm", false);

                FUXManager.Instance.TransitionToNextStageAfterDelay(1f);
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Removes the surviving defenders. Each living member of bastionWarband gets a deploy
        // effect object at its position and is then hidden; dead members are left as they are.
        // This depends on the field set in the surprise-attack setup stage.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, false, Localization.Get("fux.homerealm10title"), Localization.Get("fux.homerealm10dialog"), true, true, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.ThatWasCloseDialogue);

                SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp"); 

                for (int i = 0; i < bastionWarband.members.Count; i++)
                {
                    if (bastionWarband.members[i].IsAlive())
                    {
                        // Gets an object from ObjectManager by the member's BastionDeployFXName
                        // and places it at the unit's position. This happens before the unit is
                        // deactivated, so the position is still valid.
                        GameObject go = ObjectManager.Instance.GetObject(bastionWarband.members[i].BastionDeployFXName);
                        go.transform.position = bastionWarband.members[i].transform.position;
                        bastionWarband.members[i].gameObject.SetActive(false);
                    }
                }
            },
            delegate(object sender, EventArgs args)
            {
            }
            ));

        // Barracks tap stage, built like the bastion tap stage: a mirrored arrow, selection
        // limited to the barracks tile, and a one-shot handler that reopens the dashboard and
        // advances. The dialog text includes the localized Train label.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm11title"), string.Format(Localization.Get("fux.homerealm11dialog"), Localization.Get("buildingselectionHUD.Train")), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.WarbandDialogue);
                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance buildingInst = realm.BuildingManager.FindFirstBuildingByTag("barracks");
                if (buildingInst != null && buildingInst.buildingTile != null)
                {
                    // The arrow targets the barracks base tile shifted by -4 on both axes, while
                    // the camera aims at the base shifted by +6. For example, base (30, 20) gives
                    // an arrow point of (26, 16) and a camera point of (36, 26). The arrow follows
                    // the -4 point.
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(buildingInst.buildingTile.TileMapBaseLoc.x - 4f, buildingInst.buildingTile.TileMapBaseLoc.y - 4f)));
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);

                    tempPos.x += -1f * (FUXMainDialogManager.Instance.PointArrowOffset.x + 30f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 50f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(buildingInst.buildingTile.TileMapBaseLoc.x - 4f, buildingInst.buildingTile.TileMapBaseLoc.y - 4f));
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(-1f * (FUXMainDialogManager.Instance.PointArrowOffset.x + 30f), FUXMainDialogManager.Instance.PointArrowOffset.y + 50f, 0.0f);

                    ELNERO_TileMapCamera.Instance.MoveCameraToPositionAndZoom(TileMap.Instance.GetWorldPosFromTileLoc(new Vector2(buildingInst.buildingTile.TileMapBaseLoc.x + 6f, buildingInst.buildingTile.TileMapBaseLoc.y + 6f)), 0.8f, 1f);

                    // Selection is limited to the barracks tile and unlocked. The second delegate
                    // clears the restriction, and the tap handler locks selection again.
                    FUXManager.Instance.FUX_CanOnlySelectBuilding = buildingInst.buildingTile;
                    FUXManager.Instance.FUX_DisableBuildingSelection = false;

                    // Unlike the bastion stage, this stage does not reactivate the barracks tile.
                    // Only the tap handler is set up.
                    FUXManager.Instance.fuxEventListener.OnBuildingSelectedDelegate = delegate(Building item)
                    {
                        Realm selectedTapRealm = PlayerDataManager.Instance.GetActiveRealm();

                        BuildingInstance selectedTapBuilding = selectedTapRealm.BuildingManager.FindFirstBuildingByTag("barracks");
                        if (selectedTapBuilding != null && selectedTapBuilding.buildingTile != null && selectedTapBuilding.buildingTile == item)
                        {
                            GUIManager.Instance.OnBuildingSelected -= FUXManager.Instance.fuxEventListener.OnBuildingSelected;
                            FUXManager.Instance.fuxEventListener.OnBuildingSelectedDelegate = null;

                            FUXManager.Instance.FUX_ShowSelectedBuildingHUD = true;

                            if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(true);

                            if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                            {
                                (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).DeselectBuildings();
                                (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).SelectBuilding(selectedTapBuilding.buildingTile);
                            }

                            FUXManager.Instance.FUX_DisableBuildingSelection = true;

                            FUXManager.Instance.TransitionToNextStage();
                        }
                    };

                    GUIManager.Instance.OnBuildingSelected += new GUIManager.BuildingSelectedDelegate(FUXManager.Instance.fuxEventListener.OnBuildingSelected);
                }
            },
			delegate(object sender, EventArgs args)
			{
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BarracksClicked);
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				FUXManager.Instance.FUX_CanOnlySelectBuilding = null;
			}
            ));

        // Barracks dashboard stage. The train button is found through its RealmViewHUDTrigger
        // targeting the Training panel, not by component type. Every other button is disabled.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, false, Localization.Get("fux.homerealm11title"), string.Format(Localization.Get("fux.homerealm11dialog"), Localization.Get("buildingselectionHUD.Train")), false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                GUIDashboardButton trainBtn = null;

                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    // don't show building name t start since it will mess up (this overrides the building selection dialog's findandname function)
                    if (FUXManager.Instance.cachedBuildingSelectedDialog.buildingNameLabel != null) FUXManager.Instance.cachedBuildingSelectedDialog.buildingNameLabel.gameObject.SetActive(false);
                    FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = delegate(object s, EventArgs a)
                    {

                        for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                        {
                            // A button with no RealmViewHUDTrigger, or one aimed at any other
                            // panel, is disabled. If several buttons target Training, the last one
                            // found is used.
                            RealmViewHUDTrigger btn = FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].GetComponent<RealmViewHUDTrigger>();
                            if (btn == null || btn.targetPanel != RealmViewHUDManager.Panels.Training)
                            {
                                if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                                {
                                    FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = false;
                                }                                
                            }
                            else if (btn != null && btn.targetPanel == RealmViewHUDManager.Panels.Training)
                            {
                                trainBtn = FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i];
                            }
                        }                        

                        // A click advances immediately, with no delay and no sound, unlike the
                        // pay-to-finish steps.
                        if (trainBtn != null && trainBtn.button != null)
                        {
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                            {
                                trainBtn.DashboardOnClick -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                FUXManager.Instance.TransitionToNextStage();
                            };
                            trainBtn.DashboardOnClick += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                        }                        
                        
                        if (trainBtn != null)
                        {
                            FUXMainDialogManager.Instance.pointyArrow.transform.position = trainBtn.gameObject.transform.position;
                            Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                            Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                            tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 50f);
                            tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 20f);
                            TweenPosition twp = trainBtn.GetComponent<TweenPosition>();
                            if (twp != null) tempPos.y += twp.to.y;
                            FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                            FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                        }

                        
                        FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate -= FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                        FUXManager.Instance.fuxEventListener.OnTweenInFinishedDelegate = null;
                        if (FUXMainDialogManager.Instance.lowerTouchBlocker != null) FUXMainDialogManager.Instance.lowerTouchBlocker.SetActive(false);

                    };
                    FUXManager.Instance.cachedBuildingSelectedDialog.onTweenInFinishedDelegate += FUXManager.Instance.fuxEventListener.OnDashboardButtonTweenFinished;
                }
            },
            delegate(object sender, EventArgs args)
            {
                // Records the click and re-enables every dashboard button. The name label hidden
                // at the start of this stage stays hidden.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BarracksUnitButtonClicked);
                if (FUXManager.Instance.cachedBuildingSelectedDialog != null)
                {
                    for (int i = 0; i < FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons.Count; i++)
                    {
                        if (FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button != null)
                        {
                            FUXManager.Instance.cachedBuildingSelectedDialog.ActiveButtons[i].button.isEnabled = true;
                        }
                    }
                }
            }
             ));

        // Barracks recruit stage. It uses the same five-click flow as the bastion recruit stage
        // and reuses the panel cached there instead of looking it up again. If that cache is null,
        // nothing is set up and this stage cannot advance by clicks.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null)
                {
                    // This counter belongs to this stage's closure and starts at 0, separate from
                    // the bastion stage's counter.
                    int clickCount = 0;

                    FUXManager.Instance.fuxEventListener.ShowFinishedDelegate = delegate(object s, EventArgs a)
                    {
                        if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null)
                        {
                            GUIUnitCard card1 = null;
                            ELNERO_List<GUIUnitCard> cards = FUXManager.Instance.cachedHUDBuildUnitsPanel.TemplateCards;
                            if (cards.Count > 0)
                            {
                                card1 = cards[0];
                            }
                            for (int i = cards.Count - 1; i > 0; i--)
                            {
                                cards[i].gameObject.SetActive(false);
                            }

                            if (card1 != null)
                            {
                                FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s1, EventArgs a1)
                                {
                                    // The first click switches the floating text to the third
                                    // barracks string. The next four clicks only count toward
                                    // five.
                                    if (clickCount == 0) FUXMainDialogManager.Instance.detachedText.text = Localization.Get("fux.homerealmbarracks3");

                                    clickCount++;

                                    if (clickCount >= 5)
                                    {
                                        FUXManager.Instance.cachedHUDBuildUnitsPanel.DisableTemplateButton(card1);
                                        card1.IsButton = false;
                                        card1.SetButtonType(GUIUnitCard.ButtonType.None);
                                        card1.SetGreyedOut(true);
                                        card1.infoButton.isEnabled = false;

                                        FUXManager.Instance.FUX_DontReenableUnitCards = true;
                                        card1.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                        card1.Hold -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                        FUXManager.Instance.fuxEventListener.OnClickDelegate = null;

                                        SoundManager.PlaySoundAndForget("RV_Resource_Collection_LevelUp"); 

                                        if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.Trainer != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.Building != null)
                                        {
                                            FUXManager.Instance.cachedHUDBuildUnitsPanel.Trainer.RequestFinishAll(FUXManager.Instance.cachedHUDBuildUnitsPanel.Building, true);
                                        }
                                        FUXManager.Instance.TransitionToNextStageAfterDelay(1.0f);

                                        FUXMainDialogManager.Instance.detachedText.gameObject.SetActive(false);
                                        FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                                    }
                                };
                                card1.Click += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                card1.Hold += FUXManager.Instance.fuxEventListener.OnClickReplacer;

                                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 0, -45f);
                                FUXMainDialogManager.Instance.pointyArrow.transform.position = card1.gameObject.transform.position;
                                Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                                Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);
                                tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 100f);
                                FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                                FUXMainDialogManager.Instance.pointyArrow.SetActive(true);

                                // Sets the floating text's height to 160 while keeping its width.
                                // Every child label, inactive ones included, gets the same width
                                // and height, so the barracks text has room. The bastion recruit
                                // stage does no resizing.
                                FUXMainDialogManager.Instance.detachedText.SetDimensions(FUXMainDialogManager.Instance.detachedText.width, 160);
                                ELNERO_UILabel[] labels = FUXMainDialogManager.Instance.detachedText.GetComponentsInChildren<ELNERO_UILabel>(true);
                                if (labels != null)
                                {
                                    for (int i = 0; i < labels.Length; i++)
                                    {
                                        labels[i].SetDimensions(FUXMainDialogManager.Instance.detachedText.width, FUXMainDialogManager.Instance.detachedText.height);
                                    }
                                }
                                FUXMainDialogManager.Instance.detachedText.text = Localization.Get("fux.homerealmbarracks2");
                                FUXMainDialogManager.Instance.detachedText.gameObject.transform.position = FUXMainDialogManager.Instance.pointyArrow.transform.position;

                                Vector3 localPosition = FUXMainDialogManager.Instance.detachedText.gameObject.transform.localPosition;
                                tempPos = new Vector3(localPosition.x, FUXMainDialogManager.Instance.detachedText.gameObject.transform.localPosition.y, 0.0f);
                                tempPos.x += (100f);
                                FUXMainDialogManager.Instance.detachedText.gameObject.transform.localPosition = tempPos;
                                FUXMainDialogManager.Instance.detachedText.gameObject.gameObject.SetActive(true);

                                FUXManager.Instance.fuxEventListener.OnClickDelegate2 = delegate(object s2, EventArgs a2)
                                {
                                    if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.pointyArrow != null && FUXMainDialogManager.Instance.detachedText != null)
                                    {
                                        FUXMainDialogManager.Instance.pointyArrow.SetActive(false);
                                        FUXMainDialogManager.Instance.detachedText.gameObject.gameObject.SetActive(false);
                                    }

                                    card1.InfoButtonClicked -= FUXManager.Instance.fuxEventListener.OnClickReplacer2;
                                    FUXManager.Instance.fuxEventListener.OnClickDelegate2 = null;

                                    card1.Click -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                    card1.Hold -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                                    FUXManager.Instance.fuxEventListener.OnClickDelegate = null;


                                };
                                card1.InfoButtonClicked += FUXManager.Instance.fuxEventListener.OnClickReplacer2;

                                UpgradeUnitDialog[] huds2 = GUIManager.Instance.gameObject.GetComponentsInChildren<UpgradeUnitDialog>(true);
                                for (int i = 0; i < huds2.Length; i++)
                                {
                                    FUXManager.Instance.cachedUpgradeUnitDialog = huds2[i];
                                }

                                if (FUXManager.Instance.cachedUpgradeUnitDialog != null && FUXManager.Instance.cachedUpgradeUnitDialog.closeButton != null) FUXManager.Instance.cachedUpgradeUnitDialog.closeButton.gameObject.SetActive(false);
                            }
                        }
                    };
                    FUXManager.Instance.cachedHUDBuildUnitsPanel.ShowFinished += FUXManager.Instance.fuxEventListener.OnShowFinished;

                    // Unlike the bastion recruit stage, this stage leaves FinishAllLabel as it is.
                    if (FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.FinishButton != null)
                    {
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton.gameObject.SetActive(false);
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.FinishButton.gameObject.SetActive(false);
                        if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.skipButton != null)
                        {
                            FUXMainDialogManager.Instance.skipButton.transform.position = FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton.transform.position;
                            FUXMainDialogManager.Instance.skipButton.transform.localPosition = new Vector3(FUXMainDialogManager.Instance.skipButton.transform.localPosition.x - 50, FUXMainDialogManager.Instance.skipButton.transform.localPosition.y, 0);
                        }
                    }
                    if (FUXManager.Instance.cachedHUDBuildUnitsPanel.prevBuildingButton != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.nextBuildingButton != null)
                    {
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.prevBuildingButton.SetActive(false);
                        FUXManager.Instance.cachedHUDBuildUnitsPanel.nextBuildingButton.SetActive(false);
                    }
                }
			},
			delegate(object sender, EventArgs args)
			{
                // Mirrors the second delegate of the bastion recruit stage, recorded as
                // RecruitAllBarracksUnits.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.RecruitAllBarracksUnits);
                FUXManager.Instance.cachedHUDBuildUnitsPanel.ShowFinished -= FUXManager.Instance.fuxEventListener.OnShowFinished;
                FUXManager.Instance.fuxEventListener.ShowFinishedDelegate = null;

                FUXManager.Instance.FUX_DontReenableUnitCards = false;
                FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
                GUIUnitCard card1 = null;
                if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null)
                {
                    ELNERO_List<GUIUnitCard> cards = FUXManager.Instance.cachedHUDBuildUnitsPanel.TemplateCards;
                    if (cards.Count > 0)
                    {
                        card1 = cards[0];
                    }

                    if (card1 != null)
                    {
                        card1.InfoButtonClicked -= FUXManager.Instance.fuxEventListener.OnClickReplacer2;
                        card1.IsButton = true;
                        card1.infoButton.isEnabled = true;
                    }
                }

                FUXManager.Instance.fuxEventListener.OnClickDelegate2 = null;
				
			}
            ));

        // Closes the barracks recruit panel the same way the bastion panel was closed. The local
        // variable named bastion holds the barracks building here. The music is not changed in
        // this stage.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                FUXManager.Instance.FUX_DisableBuildingSelection = true;
                if (FUXManager.Instance.cachedHUDBuildUnitsPanel != null && FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton != null)
                {
                    RealmViewHUDTrigger des = FUXManager.Instance.cachedHUDBuildUnitsPanel.XButton.gameObject.GetComponent<RealmViewHUDTrigger>();
                    if (des != null)
                    {
                        des.OnClick();
                    }
                }

                Realm realm = PlayerDataManager.Instance.GetActiveRealm();

                BuildingInstance bastion = realm.BuildingManager.FindFirstBuildingByTag("barracks");
                if (bastion != null && bastion.buildingTile != null)
                {
                    bastion.buildingTile.TileMapGrid.doFadeInWhenDone = false;
                    bastion.buildingTile.TileMapRange.doFadeInWhenDone = false;
                }

                if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is BaseBuildingInputStateController)
                {
                    (InputManager.Instance.CurrentStateController as BaseBuildingInputStateController).DeselectBuildings();
                }
                if (FUXMainDialogManager.Exists() && FUXMainDialogManager.Instance.skipButton != null)
                {
                    FUXMainDialogManager.Instance.skipButton.transform.position = FUXMainDialogManager.Instance.defaultSkipButtonPos;
                    FUXMainDialogManager.Instance.skipButton.transform.localPosition = FUXMainDialogManager.Instance.defaultSkipButtonLocalPos;
                }

                FUXManager.Instance.TransitionToNextStageAfterDelay(0.5f);
            },
            delegate(object sender, EventArgs args)
            {

            }
            ));

        // Quest button stage. It turns off the quest selection HUD above the map and shows the
        // bottom-left HUD group with its background and PVP children hidden. It then points the
        // arrow at the quest button and advances when that button is clicked.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm12title"), string.Format(Localization.Get("fux.homerealm12dialog")), false, false, true, false,
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BattleDialogue);
                FUXManager.Instance.FUX_ShowQuestSelectionHUDAboveMap = false;
                
                if (FUXManager.Instance.cachedHUDRealmBuilding != null && FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftAnchorGO != null)
                {
                    FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftAnchorGO.SetActive(true);
                    // The background and PVP children are hidden individually after the anchor is
                    // shown, because activating the anchor alone would bring them back too.
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftBGGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftBGGO.SetActive(false);
                    if (FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftPVPGO != null) FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftPVPGO.SetActive(false);

                    StartCoroutine(WaitFrameAndCreatePointyArrowAtQuest());
                }

                // OnClickDelegate3 is the same slot the shop stages used. Each shop stage removed
                // its replacer from the shop button when it was clicked, and this stage attaches
                // the replacer to the quest button's NGUI onClick list.
                if (FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftQuestGO != null)
                {
                    ELNERO_UIButton questBtn = FUXManager.Instance.cachedHUDRealmBuilding.bottomLeftQuestGO.GetComponent<ELNERO_UIButton>();
                    if (questBtn != null)
                    {
                        FUXManager.Instance.fuxEventListener.OnClickDelegate3 = delegate(object s, EventArgs a)
                        {
                            EventDelegate.Remove(questBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);

                            if (FUXMainDialogManager.Exists())
                            {
                                FUXManager.Instance.TransitionToNextStage();
                            }

                        };
                        EventDelegate.Add(questBtn.onClick, FUXManager.Instance.fuxEventListener.OnClickReplacer3);
                    }
                }

            },
            delegate(object sender, EventArgs args)
            {
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.QuestButtonClicked);
            }
            ));

        // Starts the WaitForQuestMapAndInit coroutine. This delegate has no other setup and never
        // advances the stage itself.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, true, true, Localization.Get("fux.homerealm13title"), Localization.Get("fux.homerealm13dialog"), false, true, false, false,
            delegate(object sender, EventArgs args)
            {
                StartCoroutine(WaitForQuestMapAndInit());
            },
            delegate(object sender, EventArgs args)
            {
                // Copies the UIWidget depth onto the UISprite found under the arrow and stops the
                // arrow following a map point. It also empties the call-to-action suppression list
                // that the first stage filled.
                if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FirstQuestClicked);
                UISprite sprite =  FUXMainDialogManager.Instance.pointyArrow.GetComponentInChildren<UISprite>();                
                UIWidget widget =  FUXMainDialogManager.Instance.pointyArrow.GetComponentInChildren<UIWidget>();                
                if (sprite != null && widget != null){
                    sprite.depth = widget.depth;
                }
                FUXMainDialogManager.Instance.FUXPointyArrow.follow = false;

                if(FUXManager.Instance.FUX_HideSpecificBuildingCallToActions != null)
                {
                    FUXManager.Instance.FUX_HideSpecificBuildingCallToActions.Clear();
                }
            }
            ));


        // Quest battle stage. It finds a visible battle node with no requirements and locks map
        // panning, zooming and every tap except the attack button. It preselects that node, points
        // the arrow at it, and advances when the attack button is used.
        stages.Add(new FUXStage(GameScene.RealmView, "fux_default_layout_dwarves", false, null, null, false, false, "", "", false, false, false, false,
            delegate(object sender, EventArgs args)
            {
                QuestNodeState battleQuestNode = null;
                if (QuestMap.Exists() && QuestMap.Instance.MapState != null)
                {
                    // The scan does not stop at the first match, so if several battle nodes have
                    // no requirements, the last one in VisibleNodes is used. If none qualifies,
                    // nothing below is set up and the stage stays.
                    for (int i = 0; i < QuestMap.Instance.MapState.VisibleNodes.Count; i++)
                    {
                        if (QuestMap.Instance.MapState.VisibleNodes[i].node.Requirements.Count == 0 && QuestMap.Instance.MapState.VisibleNodes[i].node.Type == QuestNodeType.BATTLE)
                        {
                            battleQuestNode = QuestMap.Instance.MapState.VisibleNodes[i];
                        }
                    }
                }
                if (battleQuestNode != null)
                {
                    FUXManager.Instance.FUX_DisableMapPanning = true;
                    FUXManager.Instance.FUX_DisableMapZooming = true;

                    // Both input blocks run only when the current controller is an
                    // InputStateQuestMapController. Under any other controller, the node is not
                    // preselected and no attack hook is made, but the arrow is still placed.
                    if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is InputStateQuestMapController)
                    {
                        (InputManager.Instance.CurrentStateController as InputStateQuestMapController).DisableTapInputExceptAttackButton = true;
                    }
                    
                    if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is InputStateQuestMapController)
                    {                
                        // This attack handler unsubscribes itself and clears ClickNode. It then
                        // reactivates the tile map, hides the quest map, stores the selected node
                        // in QuestMap.lastQuest, and advances. It reads the controller when it
                        // runs, so the quest map controller must still be current at that point.
                        FUXManager.Instance.fuxEventListener.OnClickDelegate = delegate(object s2, EventArgs a2)
                        {
                            (InputManager.Instance.CurrentStateController as InputStateQuestMapController).ClickAttackReplacer -= FUXManager.Instance.fuxEventListener.OnClickReplacer;
                            (InputManager.Instance.CurrentStateController as InputStateQuestMapController).ClickNode = null;
                            FUXManager.Instance.fuxEventListener.OnClickDelegate = null;
                            
                            TileMap.Instance.gameObject.SetActive(true);
                            QuestMap.Instance.gameObject.SetActive(false);
                            QuestMap.Instance.lastQuest = (InputManager.Instance.CurrentStateController as InputStateQuestMapController).CurrentlySelectedNode.node;
                            
                            FUXManager.Instance.TransitionToNextStage();
                        };
                                            
                        (InputManager.Instance.CurrentStateController as InputStateQuestMapController).ClickNode = battleQuestNode.node;
                        (InputManager.Instance.CurrentStateController as InputStateQuestMapController).ClickAttackReplacer += FUXManager.Instance.fuxEventListener.OnClickReplacer;
                    }

                    // The node's LocalPosition is projected with the tile map camera in the same
                    // way as a map point. The arrow is rotated to (0, 180, 180) and shifted by
                    // PointArrowOffset plus (100, 50); for example, offset (10, 5) and local (200,
                    // 100) give (310, 155).
                    Vector3 screenPos = ELNERO_TileMapCamera.Instance.GetComponent<Camera>().WorldToViewportPoint(battleQuestNode.node.LocalPosition);
                    screenPos = NGUITools.FindCameraForLayer(FUXMainDialogManager.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 180f, 180f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.position = screenPos;
                    Vector3 worldPosition = FUXMainDialogManager.Instance.pointyArrow.transform.localPosition;
                    Vector3 tempPos = new Vector3(worldPosition.x, FUXMainDialogManager.Instance.pointyArrow.transform.localPosition.y, 0.0f);

                    tempPos.x += (FUXMainDialogManager.Instance.PointArrowOffset.x + 100f);
                    tempPos.y += (FUXMainDialogManager.Instance.PointArrowOffset.y + 50f);
                    FUXMainDialogManager.Instance.pointyArrow.transform.localPosition = tempPos;
                    FUXMainDialogManager.Instance.pointyArrow.SetActive(true);
                    FUXMainDialogManager.Instance.FUXPointyArrow.follow = true;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followPos = battleQuestNode.node.LocalPosition;
                    FUXMainDialogManager.Instance.FUXPointyArrow.followLocalOffset = new Vector3(FUXMainDialogManager.Instance.PointArrowOffset.x + 100f, FUXMainDialogManager.Instance.PointArrowOffset.y + 50f, 0.0f);
                }
            },
           delegate(object sender, EventArgs args)
           {
               // Undoes this stage's locks. The quest HUD above the map comes back, the arrow's
               // rotation and following are reset, and panning, zooming and tap input are
               // re-enabled. FUX_CanOnlySelectQuestBattleNode is cleared, and the building name
               // label hidden by the bastion and barracks dashboard stages is shown again.
               if (FUXManager.Exists()) FUXManager.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.FirstQuestAttackButtonClicked);

               FUXManager.Instance.FUX_ShowQuestSelectionHUDAboveMap = true;

               FUXMainDialogManager.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0, 0, 0);
               FUXMainDialogManager.Instance.FUXPointyArrow.follow = false;

               FUXManager.Instance.FUX_DisableMapPanning = false;
               FUXManager.Instance.FUX_DisableMapZooming = false;
               
               if (InputManager.Exists() && InputManager.Instance.CurrentStateController != null && InputManager.Instance.CurrentStateController is InputStateQuestMapController)
               {
                   (InputManager.Instance.CurrentStateController as InputStateQuestMapController).DisableTapInputExceptAttackButton = false;
               }

               FUXManager.Instance.FUX_CanOnlySelectQuestBattleNode = null;
               if (FUXManager.Instance.cachedBuildingSelectedDialog.buildingNameLabel != null) FUXManager.Instance.cachedBuildingSelectedDialog.buildingNameLabel.gameObject.SetActive(true);
            }
            ));

    }



}
