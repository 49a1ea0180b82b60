/*
 * Builds and drives the row of warband cards in the battle UI. Init adds one card for each player
 * warband that has members, placing generated warbands last. AddWarband configures each card,
 * hooks up its events and stores it in the card-to-warband map. Clicking a card selects it, and
 * the card's Selected and Deselected events then update the battle input controller, the highlight
 * and the deployment mask. Each frame, Update syncs member counts with a scale pop. When a warband
 * is emptied, its card is greyed out and rotated away, and HideUnitCard then destroys it and
 * repositions the grid.
 */
using System.Collections.Generic;
using GameData;
using GarleVel.Battle;
using UnityEngine;

[RequireComponent(typeof(UIGrid))]
public class GUIWarbandBattlebar : Singleton<GUIWarbandBattlebar>
{
	/// <summary>
	/// This is the prefab name passed to GUIUnitCard.Create for each warband card.
	/// </summary>
	private const string PREFABNAME = "UnitCardPrototype_battle";
	
	public UIAtlas CrestAtlas;
	
	public GUIWarbandContentsBar contentsBar;
	
	private const float holdTime = 0.6f;
	
	/// <summary>
	/// Update iterates this map every frame to match each card against its warband's live member
	/// count.
	/// </summary>
	private Dictionary<GUIUnitCard, Warband> warbands = new Dictionary<GUIUnitCard, Warband>();
	
	private GUIUnitCard first;
	private GUIUnitCard selected;
	
	public GUIUnitCard Selected
	{
		get
		{
			return selected;
		}
	}
	
	private const float unitCountStartScale = 1.0f;
	private const float unitCountLargeScale = 1.6f;
	/// <summary>
	/// Update enlarges the count label first, and this config eases it back down to the start
	/// scale.
	/// </summary>
	private GoTweenConfig unitCountConfig;
	private const float tweenDuration = 0.6f;
	private const float hideCardDelay = 2.0f;
	private const float hideCardTweenDuration = 0.6f;
	/// <summary>
	/// Each card keeps one count tween, which is restarted rather than stacked when counts change
	/// quickly.
	/// </summary>
	private Dictionary<GUIUnitCard, GoTween> unitCountTweens = new Dictionary<GUIUnitCard, GoTween>();
	
	public string SelectedSpriteName;
	public string UnselectedSpriteName;
	
	UIGrid grid;

	
	const int CardWidth = 120;
	const int CardHeight = 140;
	
	private void AddWarband(Warband warband)
	{
		GUIUnitCard card = GUIUnitCard.Create(this.transform, PREFABNAME);
		
		card.UnitCountStyle = GUIUnitCard.UnitCountDisplayStyle.XofY;
		
		List<UnitInstance> stacks = new List<UnitInstance>();
		for (int i = 0; i < warband.members.Count; ++i)
		{
			stacks.Add(warband.members[i].Data);
		}
		
		card.SetSize(CardWidth, CardHeight);
		card.SetData(stacks);
		
		if (!string.IsNullOrEmpty(warband.name))
		{
			card.UnitName = warband.name;
		}
		else
		{
			// Unnamed warbands are numbered by position: the count is taken before this card is
			// added, so the third card gets 3.
			card.UnitName = string.Format(Localization.Get("warband.name_format"), warbands.Count + 1);
		}

		card.SetIcon(warband.Icon);
		card.UnitCount = warband.members.Count;
		
		card.ShowHealingCost = false;
		card.ShowReputation = false;
		card.ShowUnitCounter = true;
		
		// Hook into input events
		card.IsButton = true;
		card.IsSelected = false;
		
		card.unitIcon.SetAnchor(null);
		
		// If the card's default atlas lacks the crest sprite, the card switches to CrestAtlas. The
		// icon is then set again so the sprite resolves in the new atlas.
		if (card.unitIcon.atlas.GetSprite(warband.Icon) == null)
		{
			card.unitIcon.atlas = CrestAtlas;
		}
		
		card.SetIcon(warband.Icon);
		
		int maxWidth = card.unitIcon.width;
		int height = 100; // Default
		
		UISpriteData spriteData = card.unitIcon.GetAtlasSprite();
		if (spriteData != null)
		{
			// This keeps the sprite's aspect ratio at the icon's width; for example, width 80 with
			// a 64x32 sprite gives a height of 40. The height stays at 100 when there is no sprite
			// data.
			height = maxWidth * spriteData.height / spriteData.width;
		}

		card.unitIcon.SetDimensions(maxWidth, height);
		
		card.ShowLevel = false;
		
		card.ShowUnitName = true;
		
		card.Click += OnClickWarbandButton;
		card.Selected += OnSelectedWarbandButton;
		card.Deselected += OnDeselectedWarbandButton;
		
		card.Pressed += OnWarbandButtonPressed;
		card.Released += OnWarbandButtonReleased;
		
		card.UserData = warband;
		card.backgroundHighlightSprite.color = Color.white;
		card.selectionHighlight.color = Color.white;
		
		card.selectionHighlight.enabled = false;
		
		card.reputationLabel.gameObject.SetActive(true);
		
		// The reputation label pulses forever between normal size and 1.08 scale. Update hides it
		// once the warband is deployed.
		var tweenConfig = new GoTweenConfig()
			.scale(1.08f, false)
			.setEaseType(GoEaseType.SineInOut)
			.setIterations(-1, GoLoopType.PingPong);
		
		var tween = new GoTween(card.reputationLabel.transform, 0.8f, tweenConfig);
		Go.addTween(tween);
		
		card.backgroundSprite.spriteName = GUIUnitCard.GetBackgroundForFaction(warband.LeadUnit.Data.template.faction);
		card.backgroundHighlightSprite.spriteName = UnselectedSpriteName;
		card.backgroundHighlightSprite.color = Color.white;
		card.backgroundHighlightSprite.enabled = true;
		
		warbands[card] = warband;
		// The warband keeps a back-reference to its card, so other code can reach the button from
		// the warband.
		warband.GuiWarbandButton = card;

		// Because of the order in Init, this ends up as the first non-generated warband with
		// members, or the first generated one if there are none.
		if (first == null)
		{
			first = card;
		}
	}
	
	public void Init()
	{
		first = null;
		unitCountTweens.Clear();
		
		unitCountConfig = new GoTweenConfig()
			.scale(unitCountStartScale, false)
			.setEaseType(GoEaseType.QuadOut);
		
		var orderedWarbands = new ELNERO_List<Warband>();
		var playerOnlyWarbands = new ELNERO_List<Warband>();
		
		// Generated warbands are collected separately so they can be appended after the real ones.
		foreach (var warband in Singleton<BattleManager>.Instance.PlayerTeamWarbands.Values)
		{
			// Separate out any numerically generated dummy warbands
			if (warband.IsGenerated)
			{
				playerOnlyWarbands.Add(warband);
			}
			else
			{
				orderedWarbands.Add(warband);
			}			
		}

		for (int i = 0; i < orderedWarbands.Count; i++)
		{
			if (orderedWarbands[i].GetNumMembers() > 0)
			{
				AddWarband(orderedWarbands[i]);	
			}
		}
		
		// We add these later so that they appear at the end of list
		for (int i = 0; i < playerOnlyWarbands.Count; i++) 
		{
			if (playerOnlyWarbands[i].GetNumMembers() > 0)
			{
				AddWarband(playerOnlyWarbands[i]);	
			}
		}
	}
	
	/// <summary>
	/// This needs grid to be assigned by OnEnable, a UIScrollView on the parent, and a UIAnchor on
	/// this object.
	/// </summary>
	public void Realign()
	{
		grid.Reposition();
		transform.parent.GetComponent<UIScrollView>().ResetPosition();
		GetComponent<UIAnchor>().enabled = true;
	}

	void OnEnable()
	{
		contentsBar.Hide();
		
		// The grid is fetched here because Realign uses it straight away.
		grid = GetComponent<UIGrid>();
		Realign();
	}
	
	/// <summary>
	/// Select a warband (usually 1st in the list in battle UI)
	/// </summary>
	public void SelectFirst()
	{
		// While the FUX manager exists, auto-selection only happens if it allows it.
		if (Singleton<FUXManager>.Exists())
		{
			if (!Singleton<FUXManager>.Instance.FUX_SelectFirstWarbandInBattle)
				return;
		}
		
		if(first == null)
			return;
		
		// The new card is marked selected before the old one is cleared, and selecting a card
		// fires its Selected handler.
		first.IsSelected = true;
		
		if (selected != null && selected != first)
		{
			selected.IsSelected = false;
		}
		
		selected = first;
	}
	
	public void OnClickWarbandButton(object btn, System.EventArgs args = null)
	{
		// The sender must be a GUIUnitCard; any other sender fails on the next line.
		GUIUnitCard card = btn as GUIUnitCard;
		card.IsSelected = true;
		
		if (selected != null && selected != card)
		{
			selected.IsSelected = false;
		}
		
		selected = card;
		Singleton<GUIBattleState>.Instance.WarbandVisibleCallback();
	}
	
	private void OnSelectedWarbandButton(object btn, System.EventArgs args)
	{
		GUIUnitCard card = (btn as GUIUnitCard);
		
		Warband warband = ( card != null ) ? card.UserData as Warband : null;
		
		// This cast throws if the current input controller is not a battle attack controller.
		var ic = (BattleAttackInputStateController) Singleton<InputManager>.Instance.CurrentStateController;
		ic.SelectNewWarband( warband );
		
		card.backgroundHighlightSprite.spriteName = SelectedSpriteName;
		card.backgroundHighlightSprite.color = Color.green;
		card.selectionHighlight.enabled = true;
		card.selectionHighlight.color = Color.green;
		
		Tweakables.UITweaks.DeploymentVisualizerSettings maskData = Singleton<Tweakables>.Instance.UI.deploymentMask;
		// A warband that is not yet deployed shows the deployment mask in the current realm's
		// faction colour; a deployed warband or no warband fades the mask out.
		if (warband != null && !warband.IsDeployed())
		{
			Singleton<TileMap>.Instance.BeginDeploymentVisualizer( maskData.fadeInTime, maskData.GetBattleFactionColour(Singleton<GameManager>.Instance.CurrentRealm.faction));
		}
		else
		{
			Singleton<TileMap>.Instance.EndDeploymentVisualizer(maskData.fadeOutTime);
		}
	}
	
	private void OnDeselectedWarbandButton(object btn, System.EventArgs args)
	{
		GUIUnitCard card = (btn as GUIUnitCard);
		card.backgroundHighlightSprite.spriteName = UnselectedSpriteName;
		card.backgroundHighlightSprite.color = Color.white;
		card.selectionHighlight.enabled = false;
		card.selectionHighlight.color = Color.white;
	}
	
	private void OnWarbandButtonPressed(object btn, System.EventArgs args)
	{
	}
	
	private void OnWarbandButtonReleased(object btn, System.EventArgs args)
	{
		// Releasing any card closes the contents bar if it is open.
		if (contentsBar.IsShowing) contentsBar.Hide();
	}
	
	private void Update()
    {
		// Don't bother if the battle is over
		if( Singleton<BattleManager>.Exists() && Singleton<BattleManager>.Instance.CombatHasEnded ) return;
		
		// Still may want to update a warband count
		foreach (var kv in warbands)
		{
			var warband = kv.Value;
			var card = kv.Key;
			
			// Emptied cards are set to non-buttons below, so their hide sequence is scheduled only
			// once.
			if( !card.IsButton ) continue;
			
			if (warband.IsDeployed() && card.reputationLabel.gameObject.activeSelf)
			{
				card.reputationLabel.gameObject.SetActive(false);
			}
			
			int numMembers = warband.GetNumMembers();
			
			if (card.UnitCount != numMembers)
			{
				card.UnitCount = numMembers;

				// The count label jumps to 1.6 scale and the tween shrinks it back to 1.0 over one
				// second.
				card.unitCountLabel.transform.localScale = new Vector3(unitCountLargeScale, unitCountLargeScale, unitCountLargeScale);
				
				GoTween tween;
				// If the card has no entry yet, TryGetValue leaves tween null, which creates a new
				// tween.
				unitCountTweens.TryGetValue(card, out tween);
				
				if( tween == null || !tween.isValid() )
				{
					tween = new GoTween(card.unitCountLabel.transform, 1.0f, unitCountConfig);
					Go.addTween(tween);
					unitCountTweens[card] = tween;
				}
				else
				{
					tween.restart();
				}

				// An emptied card is greyed out and deselected. After a 2-second delay it turns 90
				// degrees about Y over 0.6 seconds so it is edge-on, and then HideUnitCard removes
				// it.
				if (numMembers == 0)
				{
					card.IsButton = false;
					card.SetGreyedOut(true);
					card.IsSelected = false;
					card.backgroundSprite.enabled = false;
            
					card.unitCountLabel.color = Color.grey;
					card.unitNameLabel.color = Color.grey;
            
					var scaleConfig = new GoTweenConfig()
						.rotation(Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f)), false)
						.setDelay(hideCardDelay);
            
					var hideTween = new GoTween(card.transform, hideCardTweenDuration, scaleConfig, HideUnitCard);
					Go.addTween(hideTween);						
				}
			}
		}
		
		if( selected != null )
		{	
			Warband warband = selected.UserData as Warband;
			// Once the selected warband deploys, the deployment mask fades out, and this check
			// repeats every frame.
			if( warband != null && warband.IsDeployed() )
			{
				Singleton<TileMap>.Instance.EndDeploymentVisualizer(Singleton<Tweakables>.Instance.UI.deploymentMask.fadeOutTime);
			}
		}
	}
	
	public void HideUnitCard(AbstractGoTween tween)
	{
		// The tween's target is the card's own transform, as set up in Update.
		GUIUnitCard card = ((tween as GoTween).target as Transform).GetComponent<GUIUnitCard>();
		card.GetComponent<PooledObjectInstance>().InPool = true;
		NGUITools.SetActive(card.gameObject, false);
		Destroy(card.gameObject);
		grid.Reposition();
	}
	
	/// <summary>
	/// This clears the card's selected state but leaves the selected reference in place.
	/// </summary>
	public void Deselect()
	{
		if(selected)
		{
			selected.IsSelected = false;
		}
	}
}
