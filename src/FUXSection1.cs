using UnityEngine;
using System.Collections;
using GameData;
using GarleVel.Battle;

public class FUXSection1 : FUXSection
{
	#region sections

	#region FirstBattleStage
	private static FUXStage.OnSetupDelegate SetupStartBattle1 = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.StartFirstBattle);
		}

		// Remembers the crystal balance at the start of the tutorial battle so the manager can
		// compare or restore it later.
		Singleton<FUXManager>.Instance.defaultStartCrystals = PlayerDataManager.Instance.GetAccount().GetCrystalBalance();

		Singleton<FUXManager>.Instance.GetNewRandomNames();

		if( Singleton<FUXMainDialogManager>.Exists() 
			&& Singleton<FUXMainDialogManager>.Instance.fuxMainDialog != null)
		{
			// The stage text is a format string. {0} is the player's localized faction and {1} is
			// the localized orc faction.
			Singleton<FUXMainDialogManager>.Instance.fuxMainDialog.text.text = 
				string.Format( Singleton<FUXManager>.Instance.CurrentStage.mainDialogText, 
					Localization.Get("faction." + Singleton<FUXManager>.Instance.FUXFaction.ToString()),
					Localization.Get("faction.ORCS")
				);
		}

		if(Singleton<ELNERO_TileMapCamera>.Exists())
		{
			TrueParallax tempParallax = Singleton<ELNERO_TileMapCamera>.Instance.gameObject.GetComponent<TrueParallax>() as TrueParallax;
			if(tempParallax != null)
			{
				tempParallax.enabled = false;
			}

			Singleton<FUXManager>.Instance.FUX_CachedMinCamStartZoom = Singleton<ELNERO_TileMapCamera>.Instance.startZoomMin;
			Singleton<FUXManager>.Instance.FUX_CachedMaxCamStartZoom = Singleton<ELNERO_TileMapCamera>.Instance.startZoomMax;

			// Locks the starting zoom to 0.55. The values saved above are put back when this stage
			// completes.
			Singleton<ELNERO_TileMapCamera>.Instance.startZoomMin = 0.55f;
			Singleton<ELNERO_TileMapCamera>.Instance.startZoomMax = 0.55f;
		}

		//unselect whatever was chosen initially
		Singleton<FUXManager>.Instance.FUX_SelectFirstWarbandInBattle = false;
		if(Singleton<GUIWarbandBattlebar>.Exists()
			&& Singleton<GUIWarbandBattlebar>.Instance.Selected != null)
		{
			Singleton<GUIWarbandBattlebar>.Instance.Selected.IsSelected = false;
		}

		// The battle is paused here. Later stages rely on FUX_BattlePaused until the siege deploy
		// unpauses it.
		Singleton<GUIBattleState>.Instance.Pause(true);

		Singleton<FUXManager>.Instance.FUX_DisableMapPanning = true;
		Singleton<FUXManager>.Instance.FUX_DisableMapZooming = true;

		if(Singleton<FUXMainDialogManager>.Exists()
			&& Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj != null)
		{
			Singleton<FUXMainDialogManager>.Instance.topRightAnchorObj.SetActive(true);
		}
	};

	private static FUXStage.OnCompleteDelegate OnCompleteStartBattle1 = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.CommandArmyClicked);
		}

		Singleton<FUXManager>.Instance.FUX_SelectFirstWarbandInBattle = true;

		Singleton<FUXManager>.Instance.FUX_StartBattleMusicRightAway = false;

		Singleton<FUXManager>.Instance.FUX_ShowBattleSpells = true;

		if( Singleton<ELNERO_TileMapCamera>.Exists() )
		{
			// Puts back the zoom limits saved in SetupStartBattle1, so that setup must have run
			// first.
			Singleton<ELNERO_TileMapCamera>.Instance.startZoomMin = Singleton<FUXManager>.Instance.FUX_CachedMinCamStartZoom;
			Singleton<ELNERO_TileMapCamera>.Instance.startZoomMax = Singleton<FUXManager>.Instance.FUX_CachedMaxCamStartZoom;
		}
	};
	#endregion

	#region DeployStages
	private static FUXStage.OnSetupDelegate SetupInitialSelectionDeploy = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXMainDialogManager>.Exists() 
			&& Singleton<BattleManager>.Exists()
			&& Singleton<BattleManager>.Instance.PlayerTeamWarbands != null
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null)
		{
			string archetypeName = "Warband";
			foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
			{
				if (string.Equals(mWarband.name, archetypeName))
				{
					if(mWarband.GuiWarbandButton != null)
					{
						// The original panel is kept so a later stage can move the button back.
						// The field holds one panel only, so the spell and siege stages overwrite
						// it, and each stage restores the last button it moved before the next one
						// is lifted.
						Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent = mWarband.GuiWarbandButton.mainWidget.panel;
						
						//turn off its panel and turn it back on to force the change
						mWarband.GuiWarbandButton.gameObject.transform.parent = Singleton<FUXMainDialogManager>.Instance.gameObject.transform;
						
						mWarband.GuiWarbandButton.mainWidget.ParentHasChanged();
						
						Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(
							mWarband.GuiWarbandButton.gameObject,
							Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200);
						
						// Toggling the object off and on forces NGUI to rebuild the widget under
						// its new parent and depth.
						mWarband.GuiWarbandButton.gameObject.SetActive(false);
						mWarband.GuiWarbandButton.gameObject.SetActive(true);

						// The click advances the tutorial. OnCompleteInitialSelectionDeploy
						// removes the handler so the button does not advance later stages.
						mWarband.GuiWarbandButton.Click += 
							Singleton<FUXManager>.Instance.TransitionToNextStageEvent;

						if(Singleton<FUXMainDialogManager>.Exists())
						{
							// Half the button size in pixels, using integer division before the
							// cast. For a 101 wide button this gives 50, not 50.5.
							Vector2 trueBounds = new Vector2(
								(float)(mWarband.GuiWarbandButton.Width / 2), 
								(float)(mWarband.GuiWarbandButton.Height / 2));

							Vector3 tempLoc = mWarband.GuiWarbandButton.transform.localPosition;
							// Puts the arrow near the button's top right corner. For example, with
							// offset (10,10) and a 100x80 button at (0,0), the arrow goes to
							// (40,30).
							tempLoc.x += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + trueBounds.x - 20;
							tempLoc.y += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + trueBounds.y - 20;
							Singleton<FUXMainDialogManager>.Instance.ShowPointyArrow(tempLoc);
						}
					}
					break;
				}
			}

			//this needs to be disabled since it was rendered without knowing the player faction at the beginning
			string archetypeName2 = "Siege";
			foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
			{
				if (string.Equals(mWarband.name, archetypeName2))
				{
					if(mWarband.GuiWarbandButton != null)
					{
						// The siege button cannot be clicked until SetupSiegeStart turns it back
						// on.
						mWarband.GuiWarbandButton.IsButton = false;
					}
					break;
				}
			}
		}
	};

	private static FUXStage.OnCompleteDelegate OnCompleteInitialSelectionDeploy = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXMainDialogManager>.Exists() 
           		&& Singleton<BattleManager>.Exists()
           		&& Singleton<BattleManager>.Instance.PlayerTeamWarbands != null
           		&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null)
		{
			string archetypeName = "Warband";
			foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
			{
				if (string.Equals(mWarband.name, archetypeName))
				{
					if(mWarband.GuiWarbandButton != null)
					{
						mWarband.GuiWarbandButton.Click -= 
							Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
					}
					break;
				}
			}
		}
	};

	private static FUXStage.OnSetupDelegate SetupActualDeploy = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXMainDialogManager>.Exists() 
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.darkPanelWithCircleGO != null)
		{
			Vector3 tempLoc = Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.darkPanelWithCircleGO.transform.localPosition;
			// Places the arrow below and to the left of the mask's circle: offset minus 140 on
			// each axis. It is rotated 180 degrees around z so it points up into the circle.
			tempLoc.x += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x - 120 - 20;
			tempLoc.y += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y - 120 - 20;
			Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,0,180);
			Singleton<FUXMainDialogManager>.Instance.ShowPointyArrow(tempLoc);

			Singleton<FUXManager>.Instance.FUX_OverridePlayerDeploy = true;
			// Forces the player's deploy onto tile (26,26), whatever spot is tapped.
			Singleton<FUXManager>.Instance.FUX_OverridePlayerDeployLoc = new Vector2(26f, 26f);

			Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent = true;

			//since this deploy is a special deploy, we have to cancel the AI after they come out
			Singleton<FUXManager>.Instance.fuxEventListener.OnPlayerDeployDelegate = 
				delegate(object s, System.EventArgs a) 
				{
					//cancel all units targetting
					if (s != null
						&& s is Warband)
					{
						// Turns off targeting for every member of the deployed warband, so units
						// do not attack on their own before the path is drawn. Units with no AI
						// component are skipped.
						ELNERO_List<Unit> units = ((Warband)s).members;
						for (int i = 0; i < units.Count; i++)
						{
							if(units[i] != null)
							{
								if(units[i].AiSystem == null)
								{
									// Caches the AI component on the unit when it was not assigned
									// yet.
									units[i].AiSystem = units[i].gameObject.GetComponent<UnitAISystem>();
								}
								
								if(units[i].AiSystem != null)
								{
									units[i].AiSystem.enableTargeting = false;
								}
							}
						}
					}

					// Moves to the next stage only after the units are set up. This delegate is
					// cleared in OnCompleteActualDeploy.
					Singleton<FUXManager>.Instance.TransitionToNextStage();
				};
		}
	};

	private static FUXStage.OnCompleteDelegate OnCompleteActualDeploy = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.DeployWarband);
		}
		
		Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,0,0);

		Singleton<FUXManager>.Instance.FUX_OverridePlayerDeploy = false;
		Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent = false;

		//disable this deploy so std handling can take over
		Singleton<FUXManager>.Instance.fuxEventListener.OnPlayerDeployDelegate = null;
	};
	#endregion

	#region AttackStages
	private static FUXStage.OnSetupDelegate SetupAttackAlongPath = delegate(object sender, System.EventArgs args)
	{
		//diable ability to start battle until warbars are in motion
		if(Singleton<InputManager>.Exists())
		{
			if(Singleton<InputManager>.Instance.CurrentStateController != null)
			{
				if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
				{
					((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableTapToTargetInput = true;
				}
			}
		}

		// Only the first stronghold found is used as the target. If none exists, FUX_itemTargeted
		// stays unchanged.
		Singleton<FUXManager>.Instance.FUX_TriggerItemTargetedEvent = true;
		
		//get the stronghold building
		ELNERO_List<ICombatEntity> targetTeamEnts = Singleton<BattleManager>.Instance.GetEntitiesForTeam(Team.Enemy);
		for (int i = 0; i < targetTeamEnts.Count; i++)
		{
			Building tempBuilding =  targetTeamEnts[i] as Building;
			if(tempBuilding && tempBuilding.HasTag("stronghold"))
			{
				Singleton<FUXManager>.Instance.FUX_itemTargeted = tempBuilding;
				break;
			}
		}
		
		Singleton<FUXManager>.Instance.fuxEventListener.OnItemTargetedDelegate = 
			delegate(object s, System.EventArgs a) 
			{
				// The delay lets the path beams reach the target before the stage changes.
				Singleton<FUXManager>.Instance.TransitionToNextStageAfterDelay(1.5f); //to allow for the beams to get where they're going

				SoundManager.PlaySoundAndForget("BV_Reward_1Star");

				if(Singleton<InputManager>.Exists())
				{
					if(Singleton<InputManager>.Instance.CurrentStateController != null)
					{
						if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
						{
							((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableNonMapMovementInput = true;
						}
					}
				}
			};
	};
	
	private void OnCompleteAttackAlongPath(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.DrawWarpath);
		}

		Singleton<FUXManager>.Instance.FUX_TriggerItemTargetedEvent = false;
		Singleton<FUXManager>.Instance.FUX_itemTargeted = null;
		
		Singleton<FUXManager>.Instance.fuxEventListener.OnItemTargetedDelegate = null;

		// This is an instance method rather than a static delegate because it needs StartCoroutine
		// on this component.
		this.StartCoroutine(
			this.PreloadRequiredUnitsForBattle()
		);
	}

	private static FUXStage.OnSetupDelegate SetupFollowPath = delegate(object sender, System.EventArgs args)
	{
		Singleton<FUXManager>.Instance.fuxEventListener.OnHitDelegate = 
			delegate(object s, FUXEventListener.CombatEventArgs a) 
			{
				// Stops repeated hits from queuing more than one delayed transition.
				if(!Singleton<FUXManager>.Instance.transitionCurrentlyDelayed)
				{
					Singleton<FUXManager>.Instance.TransitionToNextStageAfterDelay(1.0f); //just wait and see the destruction of the stringer tome
					
					// Clears the handler and unregisters from the stronghold, so later hits no
					// longer reach this stage.
					Singleton<FUXManager>.Instance.fuxEventListener.OnHitDelegate = null;
					
					ELNERO_List<ICombatEntity> targetTeamEnts = Singleton<BattleManager>.Instance.GetEntitiesForTeam(Team.Enemy);
					for (int i = 0; i < targetTeamEnts.Count; i++)
					{
						Building tempBuilding =  targetTeamEnts[i] as Building;
						if(tempBuilding && tempBuilding.HasTag("stronghold"))
						{
							tempBuilding.UnregisterListener(Singleton<FUXManager>.Instance.fuxEventListener);
							break;
						}
					}
				}
			};

		ELNERO_List<ICombatEntity> targetTeamEnts2 = Singleton<BattleManager>.Instance.GetEntitiesForTeam(Team.Enemy);
		for (int i = 0; i < targetTeamEnts2.Count; i++)
		{
			Building tempBuilding =  targetTeamEnts2[i] as Building;
			if(tempBuilding && tempBuilding.HasTag("stronghold"))
			{
				// Only the first stronghold gets the listener. The unregister above looks for the
				// same first match.
				tempBuilding.RegisterListener(Singleton<FUXManager>.Instance.fuxEventListener);
				break;
			}
		}
	};
	
	private static FUXStage.OnCompleteDelegate OnCompleteFollowPath = delegate(object sender, System.EventArgs args)
	{
		//allow advanced movement to resume
		if(Singleton<InputManager>.Exists())
		{
			if(Singleton<InputManager>.Instance.CurrentStateController != null)
			{
				if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
				{
					((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableNonMapMovementInput = false;
				}
			}
		}
	};

	private static FUXStage.OnSetupDelegate SetupCastSpell = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.SpellDialogue);
		}

		Singleton<FUXManager>.Instance.FUX_BattlePaused = true;

		// Centers the camera on tile (62,44), the same tile the spell is forced onto below.
		Singleton<ELNERO_TileMapCamera>.Instance.MoveCameraToPosition(
			Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(new Vector2(62f, 44f)), 1.0f);

		if (Singleton<FUXMainDialogManager>.Exists() 
				&& Singleton<BattleManager>.Exists()
				&& Singleton<BattleManager>.Instance.PlayerTeamWarbands != null
				&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null)
		{
			string archetypeName = "Warband";
			foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
			{
				if (string.Equals(mWarband.name, archetypeName))
				{
					if(mWarband.GuiWarbandButton != null)
					{
						// The parent is restored only if a panel was saved. The depth is lowered
						// either way.
						if(mWarband.GuiWarbandButton != null
							&& Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent != null)
						{
							mWarband.GuiWarbandButton.gameObject.transform.parent = Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent.transform;
							mWarband.GuiWarbandButton.mainWidget.ParentHasChanged();
						}
						
						Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(
							mWarband.GuiWarbandButton.gameObject,
							-1 * (Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200));
						
						mWarband.GuiWarbandButton.gameObject.SetActive(false);
						mWarband.GuiWarbandButton.gameObject.SetActive(true);
					}
					break;
				}
			}
		}

		if(Singleton<FUXMainDialogManager>.Exists() 
				&& Singleton<GUISpellBattlebar>.Exists() 
				&& Singleton<GUISpellBattlebar>.Instance.Buttons != null
				&& Singleton<GUISpellBattlebar>.Instance.Buttons.Count > 0
				&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null
				&& Singleton<GUISpellBattlebar>.Instance.Buttons[0] != null)
		{
			// Turns on the first spell button, which the battlebar may have kept hidden until now.
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].gameObject.SetActive(true);
			
			//turn off its panel and turn it back on to force the change
			Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent = Singleton<GUISpellBattlebar>.Instance.Buttons[0].mainWidget.panel;
			
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].gameObject.transform.parent = Singleton<FUXMainDialogManager>.Instance.gameObject.transform;
			
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].mainWidget.ParentHasChanged();
			
			Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(
				Singleton<GUISpellBattlebar>.Instance.Buttons[0].gameObject,
				Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200);
			
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].gameObject.SetActive(false);
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].gameObject.SetActive(true);
			
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].Click += 
				Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
			
			if(Singleton<FUXMainDialogManager>.Exists())
			{
				Vector2 trueBounds = new Vector2(
					(float)(Singleton<GUISpellBattlebar>.Instance.Buttons[0].Width / 2), 
					(float)(Singleton<GUISpellBattlebar>.Instance.Buttons[0].Height / 2));
				
				Vector3 tempLoc = Singleton<GUISpellBattlebar>.Instance.Buttons[0].transform.localPosition;
				// The x offset is subtracted here and the arrow is flipped 180 degrees around y,
				// so it points at the spell button from the right instead of the left.
				tempLoc.x -= Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + trueBounds.x - 20;
				tempLoc.y += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + trueBounds.y - 20;
				Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,180,0);
				Singleton<FUXMainDialogManager>.Instance.ShowPointyArrow(tempLoc);
			}
		}

		Singleton<FUXManager>.Instance.FUX_OverrideSpellDeploy = true;
		// Every spell cast in this stage lands on tile (62,44), matching the screen point given
		// for the spell deploy stage.
		Singleton<FUXManager>.Instance.FUX_OverrideSpellDeployLoc = new Vector2(62f, 44f);
	};
	
	private static FUXStage.OnCompleteDelegate OnCompleteCastSpell = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXMainDialogManager>.Exists() 
				&& Singleton<GUISpellBattlebar>.Exists() 
				&& Singleton<GUISpellBattlebar>.Instance.Buttons != null
				&& Singleton<GUISpellBattlebar>.Instance.Buttons.Count > 0
				&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null
				&& Singleton<GUISpellBattlebar>.Instance.Buttons[0] != null)
		{
			Singleton<GUISpellBattlebar>.Instance.Buttons[0].Click -= 
				Singleton<FUXManager>.Instance.TransitionToNextStageEvent;

		}

		Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,0,0);
	};
	
	private static FUXStage.OnSetupDelegate SetupActualSpellDeploy = delegate(object sender, System.EventArgs args)
	{
		// Checks the mask's gameObject but then reads darkPanelWithCircleGO without checking it
		// for null.
		if(Singleton<FUXMainDialogManager>.Exists()
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.gameObject != null)
		{
			Vector3 tempLoc = Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.darkPanelWithCircleGO.transform.localPosition;
			// Mirrors the arrow onto the circle's left side: x moves by -(offset.x + 60) and y by
			// offset.y + 60.
			tempLoc.x -= Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + 80 - 20;
			tempLoc.y += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + 80 - 20;
			Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,180,0);
			Singleton<FUXMainDialogManager>.Instance.ShowPointyArrow(tempLoc);

			Singleton<FUXManager>.Instance.FUX_TriggerSpellDeployEvent = true;
			Singleton<FUXManager>.Instance.fuxEventListener.OnSpellDeployDelegate = 
				delegate(object s, System.EventArgs a) 
				{
					//diable ability to walk
					if(Singleton<InputManager>.Exists())
					{
						if(Singleton<InputManager>.Instance.CurrentStateController != null)
						{
							if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
							{
								((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableNonMapMovementInput = true;
							}
						}
					}

					// The stage changes after 2 seconds, and the mask and dialog are hidden right
					// away so the spell can be seen.
					Singleton<FUXManager>.Instance.TransitionToNextStageAfterDelay(2f);

					Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.gameObject.SetActive(false);
					
					if(Singleton<FUXMainDialogManager>.Exists())
					{
						Singleton<FUXMainDialogManager>.Instance.HideFUXMainDialog();
						Singleton<FUXMainDialogManager>.Instance.HidePointyArrow();
						Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,0,0);
					}

				};
		}
	};
	
	private static FUXStage.OnCompleteDelegate OnCompleteActualSpellDeploy = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.UseSpell);
		}

		Singleton<FUXManager>.Instance.FUX_OverrideSpellDeploy = false;
		Singleton<FUXManager>.Instance.FUX_TriggerSpellDeployEvent = false;
		
		//disable this deploy so std handling can take over
		Singleton<FUXManager>.Instance.fuxEventListener.OnSpellDeployDelegate = null;
		
		//allow advanced movement to resume
		if(Singleton<InputManager>.Exists())
		{
			if(Singleton<InputManager>.Instance.CurrentStateController != null)
			{
				if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
				{
					((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableNonMapMovementInput = false;
				}
			}
		}
	};
	#endregion

	#region SiegeStages
	private static FUXStage.OnSetupDelegate SetupSiegeStart = delegate(object sender, System.EventArgs args)
	{
		Singleton<FUXManager>.Instance.FUX_BattlePaused = true;
		
		Singleton<ELNERO_TileMapCamera>.Instance.MoveCameraToPosition(
			Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(new Vector2(46f, 46f)), 1.0f);
		
		if (Singleton<FUXMainDialogManager>.Exists() 
			&& Singleton<BattleManager>.Exists()
			&& Singleton<BattleManager>.Instance.PlayerTeamWarbands != null
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null)
		{
			string archetypeName = "Siege";
			foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
			{
				if (string.Equals(mWarband.name, archetypeName))
				{
					if(mWarband.GuiWarbandButton != null)
					{
						//now activate it
						mWarband.GuiWarbandButton.IsButton = true;
						
						Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent = mWarband.GuiWarbandButton.mainWidget.panel;
						
						//turn off its panel and turn it back on to force the change
						mWarband.GuiWarbandButton.gameObject.transform.parent = Singleton<FUXMainDialogManager>.Instance.gameObject.transform;
						
						mWarband.GuiWarbandButton.mainWidget.ParentHasChanged();
						
						Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(
							mWarband.GuiWarbandButton.gameObject,
							Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200);
						
						mWarband.GuiWarbandButton.gameObject.SetActive(false);
						mWarband.GuiWarbandButton.gameObject.SetActive(true);
						
						mWarband.GuiWarbandButton.Click += 
							Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
						
						if(Singleton<FUXMainDialogManager>.Exists())
						{
							Vector2 trueBounds = new Vector2(
								(float)(mWarband.GuiWarbandButton.Width / 2), 
								(float)(mWarband.GuiWarbandButton.Height / 2));
							
							Vector3 tempLoc = mWarband.GuiWarbandButton.transform.localPosition;
							tempLoc.x += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x + trueBounds.x - 20;
							tempLoc.y += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y + trueBounds.y - 20;
							Singleton<FUXMainDialogManager>.Instance.ShowPointyArrow(tempLoc);
						}
					}
					break;
				}
			}
		}
	};
	
	private static FUXStage.OnCompleteDelegate OnCompleteSiegeStart = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXMainDialogManager>.Exists() 
			&& Singleton<BattleManager>.Exists()
			&& Singleton<BattleManager>.Instance.PlayerTeamWarbands != null
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null)
		{
			string archetypeName = "Siege";
			foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
			{
				if (string.Equals(mWarband.name, archetypeName))
				{
					if(mWarband.GuiWarbandButton != null)
					{
						mWarband.GuiWarbandButton.Click -= 
							Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
					}
					break;
				}
			}
		}
	};
	
	/// <summary>
	/// This is an instance method because the deploy handler starts a coroutine on this component.
	/// </summary>
	private void SetupSiegeDeploy(object sender, System.EventArgs args)
	{
		if(Singleton<FUXMainDialogManager>.Exists() 
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask != null
			&& Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.gameObject != null)
		{
			Vector3 tempLoc = Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.darkPanelWithCircleGO.transform.localPosition;
			tempLoc.x += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.x - 120 - 20;
			tempLoc.y += Singleton<FUXMainDialogManager>.Instance.PointArrowOffset.y - 120 - 20;
			Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,0,180);
			Singleton<FUXMainDialogManager>.Instance.ShowPointyArrow(tempLoc);
			
			Singleton<FUXManager>.Instance.FUX_OverridePlayerDeploy = true;
			// Forces the siege deploy onto tile (35,13), matching this stage's screen point.
			Singleton<FUXManager>.Instance.FUX_OverridePlayerDeployLoc = new Vector2(35f, 13f);
			
			Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent = true;
			
			Singleton<FUXManager>.Instance.fuxEventListener.OnPlayerDeployDelegate = 
				delegate(object s, System.EventArgs a) 
				{
					//diable ability to walk
					if(Singleton<InputManager>.Exists())
					{
						if(Singleton<InputManager>.Instance.CurrentStateController != null)
						{
							if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
							{
								((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableNonMapMovementInput = true;
							}
						}
					}

					// Unpauses the battle once the siege unit is placed.
					Singleton<FUXManager>.Instance.FUX_BattlePaused = false;

					//have the siege attack something
					Building bBuildingTarget = null;

					ELNERO_List<ICombatEntity> targetTeamEnts = Singleton<BattleManager>.Instance.GetEntitiesForTeam(Team.Enemy);
					for (int i = 0; i < targetTeamEnts.Count; i++)
					{
						Building tempBuilding =  targetTeamEnts[i] as Building;
						// The first workshop found is the siege target. With no workshop, no order
						// is issued.
						if(tempBuilding && tempBuilding.HasTag("workshop"))
						{
							bBuildingTarget = tempBuilding;
							break;
						}
					}
					if(bBuildingTarget != null 
						&& s != null
						&& s is Warband)
					{
						if(((Warband)s).LeadUnit.AiSystem == null)
						{
							((Warband)s).LeadUnit.AiSystem = ((Warband)s).LeadUnit.gameObject.GetComponent<UnitAISystem>();
						}
						
						if(((Warband)s).LeadUnit.AiSystem != null)
						{
							((Warband)s).LeadUnit.AiSystem.enableTargeting = false; //not sure why this is necessary, but without it the catapult just attacks the tome

							Order attackTargetOrder = OrderFactory.CreateAttackOrder(
								Target.CreateForCombatEntity(bBuildingTarget),
								((Warband)s).LeadUnit);

							// The attack order is issued after half a second rather than right
							// away.
							this.StartCoroutine(
								Singleton<FUXManager>.Instance.IssueOrderAfterDelay(
									0.5f, 
									attackTargetOrder,
									(Warband) s));
						}
					}

					// A 0.1 second delay is enough here, since nothing has to play out first.
					Singleton<FUXManager>.Instance.TransitionToNextStageAfterDelay(0.1f);

					//now hide the full screen mask
					Singleton<FUXMainDialogManager>.Instance.defaultFullScreenMask.gameObject.SetActive(false);
					
					if(Singleton<FUXMainDialogManager>.Exists())
					{
						Singleton<FUXMainDialogManager>.Instance.HideFUXMainDialog();
						Singleton<FUXMainDialogManager>.Instance.HidePointyArrow();
						Singleton<FUXMainDialogManager>.Instance.pointyArrow.transform.localRotation = Quaternion.Euler(0,0,0);
					}

					//let the warband target again
					string archetypeName = "Warband";
					// Turns targeting back on for the first warband, which was turned off when it
					// was deployed.
					foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
					{
						if (string.Equals(mWarband.name, archetypeName))
						{
							ELNERO_List<Unit> warbandUnits = mWarband.members;
							for (int i = 0; i < warbandUnits.Count; i++)
							{
								if(warbandUnits[i] != null)
								{
									if(warbandUnits[i].AiSystem == null)
									{
										warbandUnits[i].AiSystem = warbandUnits[i].gameObject.GetComponent<UnitAISystem>();
									}
									
									if(warbandUnits[i].AiSystem != null)
									{
										warbandUnits[i].AiSystem.enableTargeting = true;
									}
								}
							}
							break;
						}
					}

					// Moves the camera to tile (56,28) and zooms to 0.78 over 1 second, then gives
					// camera control back to the player.
					Singleton<ELNERO_TileMapCamera>.Instance.MoveCameraToPositionAndZoom(
						Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(new Vector2(56f, 28f)), 0.78f, 1.0f);

					Singleton<FUXManager>.Instance.FUX_DisableMapPanning = false;
					Singleton<FUXManager>.Instance.FUX_DisableMapZooming = false;
				};
		}
	}
	
	private static FUXStage.OnCompleteDelegate OnCompleteSiegeDeploy = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.DeploySiegeUnit);
		}

		Singleton<FUXManager>.Instance.FUX_OverridePlayerDeploy = false;
		Singleton<FUXManager>.Instance.FUX_TriggerPlayerDeployEvent = false;
		
		//disable this deploy so std handling can take over
		Singleton<FUXManager>.Instance.fuxEventListener.OnPlayerDeployDelegate = null;
		
		//allow the siege units to target again
		string archetypeName = "Siege";
		// Turns targeting back on for the siege warband and returns its button to the saved panel
		// at its original depth.
		foreach (Warband mWarband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
		{
			if (string.Equals(mWarband.name, archetypeName))
			{
				ELNERO_List<Unit> warbandUnits = mWarband.members;
				for (int i = 0; i < warbandUnits.Count; i++)
				{
					if(warbandUnits[i] != null)
					{
						if(warbandUnits[i].AiSystem == null)
						{
							warbandUnits[i].AiSystem = warbandUnits[i].gameObject.GetComponent<UnitAISystem>();
						}
						
						if(warbandUnits[i].AiSystem != null)
						{
							warbandUnits[i].AiSystem.enableTargeting = true;
						}
					}
				}

				if(mWarband.GuiWarbandButton != null)
				{
					if(mWarband.GuiWarbandButton != null
						&& Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent != null)
					{
						mWarband.GuiWarbandButton.gameObject.transform.parent = Singleton<FUXManager>.Instance.keepTrackOfLastPanelParent.transform;
						mWarband.GuiWarbandButton.mainWidget.ParentHasChanged();
					}
					
					Singleton<FUXManager>.Instance.IncreaseDepthOfAllChildren(
						mWarband.GuiWarbandButton.gameObject,
						-1 * (Singleton<FUXMainDialogManager>.Instance.GetFullScreenMaskDepth() + 2 + 200));
					
					mWarband.GuiWarbandButton.gameObject.SetActive(false);
					mWarband.GuiWarbandButton.gameObject.SetActive(true);
				}

				break;
			}
		}

		//done being in this mode
		if(Singleton<InputManager>.Exists())
		{
			if(Singleton<InputManager>.Instance.CurrentStateController != null)
			{
				if(Singleton<InputManager>.Instance.CurrentStateController is BattleAttackInputStateController)
				{
					((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableTapToTargetInput = false;
					((BattleAttackInputStateController)Singleton<InputManager>.Instance.CurrentStateController).DisableNonMapMovementInput = false;
				}
			}
		}

		// Tells the end of battle screen to show only the stars.
		Singleton<FUXManager>.Instance.FUX_EndBattle_HideAllButStars = true;
	};
	#endregion

	#region BattleSummaryStages
	//this is used for when the battle end will be called as a result of player action
	private static FUXStage.OnSetupDelegate SetupBattleSummaryInit = delegate(object sender, System.EventArgs args)
	{
		// The next stage starts when the battle ends, not when the player clicks.
		Singleton<FUXManager>.Instance.fuxEventListener.OnBattleEndedDelegate = Singleton<FUXManager>.Instance.TransitionToNextStageEvent;
	};

	private static FUXStage.OnCompleteDelegate OnCompleteBattleSummaryInit = delegate(object sender, System.EventArgs args)
	{
		//deliberately nothing...let these trickle down because nothing in the inits was set specifically by just for this stage
	};

	private static FUXStage.OnSetupDelegate SetupBattleSummary = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.BattleSummary);
		}

		// Clears the battle end hook so a second end event cannot advance the tutorial again.
		Singleton<FUXManager>.Instance.fuxEventListener.OnBattleEndedDelegate = null;
	};

	private static FUXStage.OnCompleteDelegate OnCompleteBattleSummary = delegate(object sender, System.EventArgs args)
	{
		if(Singleton<FUXManager>.Exists())
		{
			Singleton<FUXManager>.Instance.RecordBISection(FUXStepCompleteEventArgs.Step.CompleteFirstBattle);
		}
	};
	#endregion

	#endregion

	public FUXSection1 ()
	{	}

	public override void PreloadAndVerifyFUXStages ()
	{
		// The stage list is assigned through this reference once all the stages are built.
		FUXSection1 parentFUXScreenRef = this; //need a reference to the parent class for the delegates

		ELNERO_List<FUXStage> stages = new ELNERO_List<FUXStage>();

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
		                         null,
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         true, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.stage1title1"), 
		                         Localization.Get("fux.stage1text1"),
		                         true, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupStartBattle1),
		                         new FUXStage.OnCompleteDelegate(OnCompleteStartBattle1)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
		                         null,
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         true, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.deploytitle"), 
		                         Localization.Get("fux.deploydialog"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupInitialSelectionDeploy),
		                         new FUXStage.OnCompleteDelegate(OnCompleteInitialSelectionDeploy)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
		                         new FUXScreenPoint(false, Vector2.zero, true, 
		                                            new Vector2(25, 25), 
		                                            new Vector2(200, 200)),
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         false, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.deploytitle"), 
		                         Localization.Get("fux.deploydialog"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupActualDeploy),
		                         new FUXStage.OnCompleteDelegate(OnCompleteActualDeploy)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         false,
		                         new FUXScreenPoint(false, Vector2.zero, true, 
		                                            new Vector2(25, 25), 
		                                            new Vector2(200, 200)),
		                         Singleton<FUXManager>.Instance.pathDrawFullScreenMaskPrefab,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         false, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.drawtitle"), 
		                         Localization.Get("fux.drawdialog"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         true, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupAttackAlongPath),
		                         new FUXStage.OnCompleteDelegate(OnCompleteAttackAlongPath)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         false,
		                         null,
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         true, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.followpathtitle"), 
		                         Localization.Get("fux.followpathdialog"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         true, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupFollowPath),
		                         new FUXStage.OnCompleteDelegate(OnCompleteFollowPath)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
		                         null,
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         true, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.spellstitle"), 
		                         Localization.Get("fux.spellsdialog1"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         true, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupCastSpell),
		                         new FUXStage.OnCompleteDelegate(OnCompleteCastSpell)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
		                         new FUXScreenPoint(false, Vector2.zero, true, 
		                                            new Vector2(62, 44), 
		                                            new Vector2(200, 200)),
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         false, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.spellstitle"), 
		                         Localization.Get("fux.spellsdialog2"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         true, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupActualSpellDeploy),
		                         new FUXStage.OnCompleteDelegate(OnCompleteActualSpellDeploy)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
								null,
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         true, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.warbandmovementtitle"), 
		                         Localization.Get("fux.warbandmovementdialog"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupSiegeStart),
		                         new FUXStage.OnCompleteDelegate(OnCompleteSiegeStart)));
		#endregion

		#region
		//stage
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         true,
		                         new FUXScreenPoint(false, Vector2.zero, true, 
		                                            new Vector2(35, 13), 
		                                            new Vector2(200, 200)),
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         false, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.warbandmovementtitle"), 
		                         Localization.Get("fux.warbandmovementdialog"),
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupSiegeDeploy),
		                         new FUXStage.OnCompleteDelegate(OnCompleteSiegeDeploy)));
		#endregion

		#region
		//stage: turn off manual battle controls
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         false,
		                         null,
		                         null,
		                         false, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         false, //used for the StringerTome and Spells to include the UIRoot prefab
		                         string.Empty, 
		                         string.Empty,
		                         false, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         false, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupBattleSummaryInit),
		                         new FUXStage.OnCompleteDelegate(OnCompleteBattleSummaryInit)));
		#endregion

		#region
		//stage: end of battle summary
		stages.Add (new FUXStage(GameScene.BattleView,
		                         "fux_attack1_with_dwarves",
		                         false,
		                         null,
		                         null,
		                         true, //used for the StringerTome and Spells to allow main prefab in middle of the screen
		                         false, //used for the StringerTome and Spells to include the UIRoot prefab
		                         Localization.Get("fux.endbattle1title"), 
		                         Localization.Get("fux.endbattle1dialog"),
		                         true, //used for the StringerTome and Spells to include the FUX prefab
		                         false, //used for the BattleSummary to allow bg image to show behind battle
		                         true, //used for the StringerTome and Spells to show tween effect
		                         false, //used for the StringerTome and Spells to allow advanced repositioning of main dialog
		                         new FUXStage.OnSetupDelegate(SetupBattleSummary),
		                         new FUXStage.OnCompleteDelegate(OnCompleteBattleSummary)));
		#endregion

		// Stages run in the order they are added. Setup and complete delegates depend on state
		// left by earlier stages, so reordering them breaks the sequence.
		parentFUXScreenRef.stages = stages;
	}

	/// <summary>
	/// Primes the unit factory with the faction's frontline unit plus the two kaibu units, so they
	/// are ready before the battle spawns them. A faction other than the three listed adds no
	/// faction unit, and only the two kaibu templates are primed.
	/// </summary>
	private IEnumerator PreloadRequiredUnitsForBattle()
	{
		//make sure that the human footman or dwarf is preloaded in battle for user coming from hard tut path draw along path
		ELNERO_List<UnitTemplate> units = new ELNERO_List<UnitTemplate>();
		if(Singleton<FUXManager>.Instance.FUXFaction == Faction.DWARVES)
		{
			units.Add( ResourceManager.Instance.TemplateDatabase.LookupUnit("dwarf_smasher"));
		}
		else if(Singleton<FUXManager>.Instance.FUXFaction == Faction.HUMANS)
		{
			units.Add( ResourceManager.Instance.TemplateDatabase.LookupUnit("human_footman"));
		}
		else if(Singleton<FUXManager>.Instance.FUXFaction == Faction.TEGU)
		{
			units.Add( ResourceManager.Instance.TemplateDatabase.LookupUnit("tegu_warrior"));
		}
		units.Add( ResourceManager.Instance.TemplateDatabase.LookupUnit("kaibu_brawler"));
		units.Add( ResourceManager.Instance.TemplateDatabase.LookupUnit("kaibu_grunt"));
		IEnumerator enumer = Singleton<GameDataLoader>.Instance.MyUnitFactory.PrimeUnitFactory(units);
		// Drains the factory's enumerator step by step, so priming is spread across frames by the
		// coroutine instead of running all at once.
		while(enumer.MoveNext())
		{
			yield return enumer.Current;
		}
	}
}
