/*
 * Coroutines and one event handler drive the steps of the first quest battle section of the
 * tutorial: preloading the units the battle needs, ending the battle on a timer, revealing realm
 * buildings one by one, pointing an arrow at the quest cart, the shop, a quest map battle node and
 * a store item, and waiting for building placement. Most of them finish by calling
 * TransitionToNextStage on the FUXManager singleton, so the tutorial moves forward only after each
 * step's condition is met. Click handling goes through delegate slots on the manager's
 * fuxEventListener. A delegate is stored first, then the listener's matching replacer is
 * subscribed to the UI event, and the stored delegate later removes that subscription. One pointy
 * arrow is shared across these steps: each step places it at its target's world position, adds
 * PointArrowOffset plus a fixed extra in local space, then shows it.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Battle;
using GarleVel.Realm;
using UnityEngine;

/// <summary>
/// Manages the State machine for Section 2 (Your very first quest battle)
/// </summary>
public partial class FUXSection2 : FUXSection 
{
    /// <summary>
    /// Used if boss cannot kill enough members in 13 seconds. End battle and continue with tutorial anyway.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ForceEndBattleAfterDelay()
    {
        // The flag is read only after the full 13 seconds, so clearing forceEndBattle before then
        // cancels the forced end; the whole warband is hidden before EndCombat(true) is called.
        yield return new WaitForSeconds(13f);

        if (forceEndBattle)
        {
            for (int i = 0; i < orcwarband.members.Count; i++)
            {
                orcwarband.members[i].gameObject.SetActive(false);
            }
            Singleton<FUXManager>.Instance.battleManager.EndCombat(true);
        }
    }

    // Required content.
    private IEnumerator PreloadRequiredUnitsForBattle()
    {
        // The list holds the faction's starter unit only when the tutorial faction is DWARVES,
        // HUMANS or TEGU, and then the two kaibu units in every case; for example HUMANS gives
        // human_footman, kaibu_brawler, kaibu_grunt, while any other faction gives just the two
        // kaibu units.
        ELNERO_List<GameData.UnitTemplate> units = new ELNERO_List<GameData.UnitTemplate>();

        if (Singleton<FUXManager>.Instance.FUXFaction == GameData.Faction.DWARVES)
        {
            units.Add(ResourceManager.Instance.TemplateDatabase.LookupUnit("dwarf_smasher"));
        }
        else if (Singleton<FUXManager>.Instance.FUXFaction == GameData.Faction.HUMANS)
        {
            units.Add(ResourceManager.Instance.TemplateDatabase.LookupUnit("human_footman"));
        }
        else if (Singleton<FUXManager>.Instance.FUXFaction == GameData.Faction.TEGU)
        {
            units.Add(ResourceManager.Instance.TemplateDatabase.LookupUnit("tegu_warrior"));
        }

        units.Add(ResourceManager.Instance.TemplateDatabase.LookupUnit("kaibu_brawler"));
        units.Add(ResourceManager.Instance.TemplateDatabase.LookupUnit("kaibu_grunt"));

        // The factory's priming enumerator is stepped by hand and each value it yields is passed
        // on, so its waits run inside this coroutine and a caller resumes only after priming has
        // finished.
        IEnumerator enumer = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactory(units);
        while (enumer.MoveNext())
        {
            yield return enumer.Current;
        }
    }

    /// <summary>
    /// Stepwise enable buildings one at a time.
    /// </summary>
    /// <returns></returns>
    public IEnumerator EnableBuildingsOverTimeAndTransition()
    {
        // Hidden, non-bastion buildings are shown one at a time, each with a completed effect, a
        // selection highlight and a grow tween, and the stage advances once the last reveal is
        // done.
        GarleVel.Realm.Realm r = PlayerDataManager.Instance.GetActiveRealm();
        List<GameData.BuildingInstance> buildings = r.BuildingManager.FindAllBuildings();
        float maxWait = 0.75f;
        float minWait = 0.5f;
        float waitDecrease = 0.125f;
        // The gap between reveals starts at 0.75 s and shrinks by 0.125 s per revealed building,
        // stopping at 0.5 s: 0.75, 0.625, 0.5, 0.5 and so on.
        float wait = maxWait;
        bool transitioned = false;

        for (int i = 0; i < buildings.Count; i++)
        {
            // Only buildings whose tile exists and is still inactive are revealed, so tiles
            // already showing and bastion-tagged buildings are skipped and do not shorten the
            // wait.
            if (buildings[i] != null 
                && buildings[i].buildingTile != null 
                && !buildings[i].buildingTile.gameObject.activeSelf
                && !buildings[i].template.HasTag("bastion")
            )
            {
                // Isolate building that is being placed
                if (Singleton<InputManager>.Exists()
                    && Singleton<InputManager>.Instance.CurrentStateController != null
                    && Singleton<InputManager>.Instance.CurrentStateController is BaseBuildingInputStateController
                )
                {
                    ((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DeselectBuildings(false);
                }

                buildings[i].buildingTile.gameObject.SetActive(true);
                yield return new WaitForSeconds(0.1f);
                buildings[i].buildingTile.PlayCompletedEffect();

                // Isolate building that is being placed
                if (Singleton<InputManager>.Exists()
                    && Singleton<InputManager>.Instance.CurrentStateController != null
                    && Singleton<InputManager>.Instance.CurrentStateController is BaseBuildingInputStateController
                )
                {
                    ((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).SelectBuilding(buildings[i].buildingTile, false);
                }

                buildings[i].buildingTile.TweenGrow(false);

                // The stage advances here when the revealed building is the last entry in the
                // list. If that last entry is skipped by the filter above, this branch never runs
                // and the stage advances after the loop instead.
                if (i == buildings.Count - 1)
                {
                    yield return new WaitForSeconds(0.75f);
                    // Setting transitioned keeps the check after the loop from advancing the stage
                    // a second time.
                    transitioned = true;
                    Singleton<FUXManager>.Instance.TransitionToNextStage();
                }
                
                // This wait still runs after the final transition, so the closing deselection
                // happens that much later.
                yield return new WaitForSeconds(wait);

                wait -= waitDecrease;
                if (wait < minWait)
                {
                    wait = minWait;
                }
            }
        }

        // This also covers a list with nothing to reveal, where the stage advances after a single
        // 0.75 s pause.
        if (!transitioned)
        {
            yield return new WaitForSeconds(0.75f);
            Singleton<FUXManager>.Instance.TransitionToNextStage();
        }

        // The building selected last in the loop is cleared only after the stage has already
        // advanced.
        if (Singleton<InputManager>.Exists()
            && Singleton<InputManager>.Instance.CurrentStateController != null
            && Singleton<InputManager>.Instance.CurrentStateController is BaseBuildingInputStateController
        )
        {
            ((BaseBuildingInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DeselectBuildings(false);
        }
    }

    /// <summary>
    /// Make sure we can click the quest cart first before creating them.
    /// </summary>
    /// <returns></returns>
    public IEnumerator WaitFrameAndCreatePointyArrowAtQuest()
    {
        // Waiting one frame lets the HUD finish setting up before bottomLeftQuestGO is read; if it
        // is still null, no arrow is shown.
        yield return null;

        if (Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.bottomLeftQuestGO != null)
        {
            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.position = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.bottomLeftQuestGO.transform.position;

            // Example: if snapping to the cart leaves the arrow at local (100, 50) and
            // PointArrowOffset is (10, 20), the arrow ends at (150, 110).
            Vector3 offset = new Vector3(
                Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.x,
                Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.y,
                0f
            );
            offset.x += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 40f);
            offset.y += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 40f);

            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition = offset;

            Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(true);
        }
    }

    /// <summary>
    /// Make sure we can click the shop before creating them.
    /// </summary>
    /// <returns></returns>
    public IEnumerator WaitFrameAndCreatePointyArrowAtShop()
    {
        yield return null;

        if (Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.bottomRightShopGO != null)
        {
            // The arrow is turned 180 degrees about Y so it faces the other way, and its x offset
            // below is subtracted instead of added; with the same numbers as the quest cart
            // example it lands at (50, 110).
            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.position = Singleton<FUXManager>.Instance.cachedHUDRealmBuilding.bottomRightShopGO.transform.position;

            Vector3 offset = new Vector3(
                Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.x,
                Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.y,
                0f
            );
            offset.x -= (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 40f);
            offset.y += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 40f);

            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition = offset;

            Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(true);
        }
    }

    /// <summary>
    /// Wait for quest map, initialize the quest map input, and transition on click of quest battle
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitForQuestMapAndInit()
    {
        // Polls every 0.1 s until the quest map singleton exists and has a map state; it keeps
        // waiting for as long as either is missing.
        while (!Singleton<QuestMap>.Exists() || Singleton<QuestMap>.Instance.MapState == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        QuestNodeState node = null;

        if (Singleton<QuestMap>.Exists()
            && Singleton<QuestMap>.Instance.MapState != null
        )
        {
            // There is no break, so when several visible nodes are battles with no requirements,
            // the last one in VisibleNodes is chosen.
            for (int i = 0; i < Singleton<QuestMap>.Instance.MapState.VisibleNodes.Count; i++)
            {
                if (Singleton<QuestMap>.Instance.MapState.VisibleNodes[i].node.Requirements.Count == 0
                    && Singleton<QuestMap>.Instance.MapState.VisibleNodes[i].node.Type == GameData.QuestNodeType.BATTLE
                )
                {
                    node = Singleton<QuestMap>.Instance.MapState.VisibleNodes[i];
                }
            }
        }

        // With no matching node nothing is set up, and the stage does not advance from this
        // coroutine.
        if (node != null)
        {
            Singleton<FUXManager>.Instance.FUX_CanOnlySelectQuestBattleNode = node.node;
            // The node's position goes from world to viewport through the tile map camera, then
            // from viewport back to world through the NGUI camera that renders the arrow's layer,
            // which puts the arrow over the node on screen.
            Vector3 screenPos = Singleton<ELNERO_TileMapCamera>.Instance.GetComponent<Camera>().WorldToViewportPoint(node.node.LocalPosition);
            screenPos = NGUITools.FindCameraForLayer(Singleton<FUXMainDialogManager>.Instance.pointyArrow.gameObject.layer).ViewportToWorldPoint(screenPos);
            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.position = screenPos;

            Vector3 offset = new Vector3(
                Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.x,
                Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.y,
                0f
            );
            offset.x += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 25f);
            offset.y += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 50f);

            Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition = offset;

            Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(true);
            // follow, followPos and followLocalOffset hand the node to FUXPointyArrow for
            // tracking; the follow offset repeats the +25, +50 used just above, so both placements
            // agree.
            Singleton<FUXMainDialogManager>.Instance.FUXPointyArrow.follow = true;
            Singleton<FUXMainDialogManager>.Instance.FUXPointyArrow.followPos = node.node.LocalPosition;
            Singleton<FUXMainDialogManager>.Instance.FUXPointyArrow.followLocalOffset = new Vector3(Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 25f, Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 50f, 0f);
            UISprite sprite = Singleton<FUXMainDialogManager>.Instance.pointyArrow.GetComponentInChildren<UISprite>();
            if (sprite != null)
            {
                // One below the dialog panel's widget depth draws the arrow beneath the dialog.
                sprite.depth = Singleton<FUXMainDialogManager>.Instance.fuxMainDialog.panelWidget.depth - 1;
            }

            // Flip state machine to our ObjectiveQuestMap version
            // Set the quest node id to click on to start the battle.

            if (Singleton<InputManager>.Exists()
                && Singleton<InputManager>.Instance.CurrentStateController != null
                && Singleton<InputManager>.Instance.CurrentStateController is InputStateQuestMapController
            )
            {
                // The click hook is installed only when the quest map input controller is active.
                // The stored delegate removes the replacer from Click, clears ClickNode and its
                // own slot, then advances the stage, so it acts once.
                Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate = delegate (object s2, System.EventArgs a2)
                {
                    ((InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController).Click -= Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer;
                    ((InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController).ClickNode = null;
                    Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate = null;
                    Singleton<FUXManager>.Instance.TransitionToNextStage();
                };
                ((InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController).ClickNode = node.node;
                ((InputStateQuestMapController)Singleton<InputManager>.Instance.CurrentStateController).Click += Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer;
            }
        }
    }

    private IEnumerator WaitForBuildingPlacementAndProceed()
    {
        // If there is no input manager or no controller when this starts, it ends without
        // advancing the stage.
        if (Singleton<InputManager>.Exists()
            && Singleton<InputManager>.Instance.CurrentStateController != null
        )
        {
            // Checks every 0.25 s until the active controller is a
            // BaseBuildingInputStateController, then advances the stage once.
            while (!(Singleton<InputManager>.Instance.CurrentStateController is BaseBuildingInputStateController))
            {
                yield return new WaitForSeconds(0.25f);
            }

            Singleton<FUXManager>.Instance.TransitionToNextStage();
        }
    }

    #region Event Listeners
    /// <summary>
    /// Acts only for the resources store screen, and unsubscribes from the Dispatcher on that first
    /// match so the setup below runs a single time.
    /// </summary>
    public void OnResourcesShopDisplayed1(object sender, ScreenDisplayedEventArg ev)
    {
        if (ev.screen == ScreenNames.StoreResources)
        {
            Dispatcher.Unsubscribe<ScreenDisplayedEventArg>(OnResourcesShopDisplayed1);

            if (Singleton<FUXManager>.Instance.cachedRealmViewHUD != null
                && Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController != null
            )
            {
                GUIStoreItem item = null;

                // The inner break only leaves the id loop, so the outer loop carries on and the
                // last active store item whose template id is in FUX_ShopItemOnlyEnableIds is the
                // one picked.
                for (int i = 0; i < Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.StoreItems.Count; i++)
                {
                    if (Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.StoreItems[i] != null
                        && Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.StoreItems[i].gameObject.activeSelf)
                    {
                        for (int j = 0; j < Singleton<FUXManager>.Instance.FUX_ShopItemOnlyEnableIds.Count; j++)
                        {
                            if (Singleton<FUXManager>.Instance.FUX_ShopItemOnlyEnableIds[j].Equals(Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.StoreItems[i].ItemTemplate.Id))
                            {
                                item = Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.StoreItems[i];
                                break;
                            }
                        }
                    }
                }

                // Pointy arrow creation needs to wait for center on item as well
                if (item != null)
                {
                    if (Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.itemGrid != null)
                    {
                        // The onReposition handler runs after the grid lays out: it clears itself,
                        // resets the scroll view and centers on the item again. The direct
                        // CenterOnSpecificItem call below runs before that layout.
                        Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.itemGrid.onReposition = delegate ()
                        {
                            Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.itemGrid.gameObject.GetComponentInParents<UIScrollView>().ResetPosition();
                            Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.itemGrid.onReposition = null;

                            Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.CenterOnSpecificItem(item);
                        };
                        Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.itemGrid.repositionNow = true;
                        Singleton<FUXManager>.Instance.cachedRealmViewHUD.StoreController.CenterOnSpecificItem(item);
                    }

                    // Rotated -45 degrees about Z, then offset from the item's position by
                    // PointArrowOffset plus (100, 75).
                    Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0f, 0f, -45f);

                    Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.position = item.gameObject.transform.position;

                    Vector3 offset = new Vector3(
                        Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.x,
                        Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition.y,
                        0f
                    );
                    offset.x += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 100f);
                    offset.y += (Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 75f);

                    Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localPosition = offset;

                    // The arrow's current parent is saved on the manager before the arrow is
                    // reparented under the item, so the arrow moves with the item while the list
                    // scrolls.
                    Singleton<FUXManager>.Instance.keepTrackOfLastArrowParent = Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.parent.gameObject;

                    Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.parent = item.gameObject.transform;

                    Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(true);

                    ELNERO_UIButton itemBtn = item.gameObject.GetComponent<ELNERO_UIButton>();
                    
                    ELNERO_UIButton iBtn = null;
                    if (item != null && item.descriptionButton != null)
                    {
                        iBtn = item.descriptionButton.gameObject.GetComponent<ELNERO_UIButton>();
                    }

                    if (itemBtn != null)
                    {
                        // Clicking the item advances the stage only when the item shows its front,
                        // and first removes both click hooks. Otherwise the arrow is shown again
                        // and the description button's hide-arrow hook is added back.
                        Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate3 = delegate (object s, System.EventArgs a)
                        {
                            if (item != null && item.ShowingFront)
                            {
                                EventDelegate.Remove(itemBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer3);

                                if (iBtn != null)
                                {
                                    EventDelegate.Remove(iBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer4);
                                }

                                // The stage advances only while the dialog manager exists.
                                if (Singleton<FUXMainDialogManager>.Exists())
                                    Singleton<FUXManager>.Instance.TransitionToNextStage();
                            }
                            else
                            {
                                Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(true);

                                if (iBtn != null)
                                {
                                    Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate4 = delegate (object s2, System.EventArgs a2)
                                    {
                                        Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(false);
                                        EventDelegate.Remove(iBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer4);
                                    };
                                    EventDelegate.Add(iBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer4);
                                }
                            }
                            
                        };
                        EventDelegate.Add(itemBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer3);
                    }

                    if (iBtn != null)
                    {
                        // A click on the description button hides the arrow and removes this hook,
                        // so the arrow stays hidden until the item itself is clicked again.
                        Singleton<FUXManager>.Instance.fuxEventListener.OnClickDelegate4 = delegate (object s, System.EventArgs a)
                        {
                            Singleton<FUXMainDialogManager>.Instance.pointyArrow.SetActive(false);
                            EventDelegate.Remove(iBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer4);
                        };
                        EventDelegate.Add(iBtn.onClick, Singleton<FUXManager>.Instance.fuxEventListener.OnClickReplacer4);
                    }
                }
            }
        }
    }
    #endregion Event Listeners
}
