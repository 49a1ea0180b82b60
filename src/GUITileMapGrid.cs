/*
 * Shows a single tinted grid sprite under the selected building and fades it in and out with one
 * tween. FadeInOnBuilding moves the TileMap's shared grid under the building and fades this sprite
 * from transparent to the player's faction colour. FadeOut fades it back, and FadeOutComplete
 * detaches it. isTweening makes requests that arrive during a fade wait: the newest target is kept
 * and shown after the running fade-in has been followed by a fade-out.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GUITileMapGrid : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Pairs a faction with its grid tint; GetColorForFaction searches these entries.
	/// </summary>
	[System.Serializable]
	public class FactionTileMapColor
	{
		public GameData.Faction faction;
		public Color color = Color.white;

		public FactionTileMapColor( GameData.Faction newFaction, Color newColor )
		{
			faction = newFaction;
			color = newColor;
		}
	}
	
	public ELNERO_Sprite sprite;
	public Color defaultColor = Color.white;
	private Color targetColor;
	private Building currentBuilding;
	
	/// <summary>
	/// Configs are reused across fades; clearProperties resets each one before it is filled again.
	/// </summary>
	private GoTweenConfig fadeInTweenConfig = new GoTweenConfig();
	private GoTweenConfig fadeOutTweenConfig = new GoTweenConfig();
	private GoTween fadeTween;
	public float fadeTime = 0.1f;
	private bool isTweening = false;
	[HideInInspector]
	public bool doFadeInWhenDone = false;
	private Building newTargetBuilding;
	public Vector3 evenSizedBuildingOffset = Vector3.zero;
	
	public List<FactionTileMapColor> factionColors = new List<FactionTileMapColor>();
	
	#region Properties
	
	/// <summary>
	/// Wraps the single sprite's colour; FadeOut reads it to keep the current hue while dropping
	/// alpha.
	/// </summary>
	public Color gridColor
	{
		get
		{
			return sprite.color;
		}
		set
		{
			sprite.color = value;
		}
	}

	public int sortingOrder
	{
		get
		{
			return sprite.SortingOrder;
		}
		set
		{
			sprite.SortingOrder = value;
		}
	}

	#endregion
	
	#region GridColor
	
	/// <summary>
	/// The first matching faction wins; defaultColor is returned when none matches.
	/// </summary>
	public Color GetColorForFaction( GameData.Faction faction )
	{
		for( int i = 0, iMax = factionColors.Count; i < iMax; ++i )
		{
			if( factionColors[i].faction == faction )
			{
				return factionColors[i].color;
			}
		}
		return defaultColor;
	}
	
	/// <summary>
	/// Detaches and hides the shared grid and stops the tween without clearing currentBuilding.
	/// </summary>
	public void Reset()
	{
		RemoveFromBuilding();
		isTweening = false;
		if( fadeTween != null )
		{
			fadeTween.destroy();
		}
	}
	
	#endregion
	
	#region Buildings
	
	public bool IsOnBuilding( Building building )
	{
		return building != null && currentBuilding == building;
	}
	
	public void FadeInOnBuilding( Building targetBuilding )
	{
		// While a fade runs, only the newest target is remembered for later.
		if( isTweening )
		{
			doFadeInWhenDone = true;
			newTargetBuilding = targetBuilding;
			return;
		}
		
		currentBuilding = targetBuilding;
		// Placement acts on the TileMap's shared grid, while the fade acts on this instance's
		// sprite.
		GUITileMapGrid tileMapGrid = Singleton<TileMap>.Instance.tileMapGrid;
		if( currentBuilding != null )
		{
			// Set new parent data.
			tileMapGrid.transform.parent = currentBuilding.transform;
			tileMapGrid.transform.localPosition = currentBuilding.BasementSprite.transform.localPosition;
			if( currentBuilding.TileSizeX % 2 == 0 )
			{
				tileMapGrid.transform.localPosition += evenSizedBuildingOffset;
			}
			// One below the basement sprite so the grid draws beneath the building.
			tileMapGrid.sortingOrder = targetBuilding.BasementSprite.SortingOrder - 1;
			tileMapGrid.gameObject.SetActive( true );
			
			// Get target color.
			GarleVel.Realm.Realm realm = PlayerDataManager.Instance.GetActiveRealm();
			// The colour comes from the active realm's faction, or defaultColor when that faction
			// has no entry.
			Color targetColor = GetColorForFaction( realm.faction );
			
			// Set initial opacity.
			sprite.color = new Color( targetColor.r, targetColor.g, targetColor.b, 0 );
			
			// Configure.
			fadeInTweenConfig.clearProperties();
			fadeInTweenConfig
				.setEaseType( GoEaseType.Linear )
				.setIterations( 1 )
				.colorProp( "color", targetColor, false );
			
			// Create tween.
			fadeTween = Go.to( sprite, fadeTime, fadeInTweenConfig );
			// On completion the flag is cleared, and a queued request starts a fade-out.
			fadeTween.setOnCompleteHandler( FadeInComplete );
			isTweening = true;
		}
		else
		{
			tileMapGrid.transform.parent = Singleton<TileMap>.Instance.transform;
			tileMapGrid.transform.localPosition = Vector3.zero;
			tileMapGrid.sortingOrder = -1;
			tileMapGrid.gameObject.SetActive( false );
		}
	}
	
	private void FadeInComplete( object o )
	{
		isTweening = false;
		if( doFadeInWhenDone )
		{
			FadeOut();
		}
	}
	
	/// <summary>
	/// Requires a current building; a running tween is destroyed first so only the fade-out drives
	/// the colour.
	/// </summary>
	public void FadeOut()
	{
		if( currentBuilding == null )
		{
			return;
		}
		
		// Set initial opacity.
		Color newColor;
		Color originalColor = gridColor;
		newColor = new Color( originalColor.r, gridColor.g, gridColor.b, 0 );
		
		// Configure.
		fadeOutTweenConfig.clearProperties();
		fadeOutTweenConfig
			.setEaseType( GoEaseType.Linear )
			.setIterations( 1 )
			.colorProp( "color", newColor, false );
		
		// Create tween.
		if( isTweening && fadeTween != null )
		{
			fadeTween.destroy();
		}
		fadeTween = Go.to( sprite, fadeTime, fadeOutTweenConfig );
		fadeTween.setOnCompleteHandler( FadeOutComplete );
		isTweening = true;
	}
	
	/// <summary>
	/// Does nothing when the TileMap or its grid is absent.
	/// </summary>
	private void RemoveFromBuilding()
	{
		if( Singleton<TileMap>.Exists() && Singleton<TileMap>.Instance.tileMapGrid != null )
		{
			GUITileMapGrid tileMapGrid = Singleton<TileMap>.Instance.tileMapGrid;
			tileMapGrid.gameObject.SetActive( false );
			tileMapGrid.transform.parent = Singleton<TileMap>.Instance.transform;
		}
	}
	
	/// <summary>
	/// Detaches the grid, then fades in the queued building and clears the queue.
	/// </summary>
	private void FadeOutComplete( object o )
	{
		RemoveFromBuilding();
		currentBuilding = null;
		isTweening = false;
		
		if( doFadeInWhenDone )
		{
			FadeInOnBuilding( newTargetBuilding );
			doFadeInWhenDone = false;
			newTargetBuilding = null;
		}
	}
	#endregion
	
	#region Mono
	
	/// <summary>
	/// Reapplies the offset position every frame for buildings an even number of tiles wide, so the
	/// grid follows the basement sprite.
	/// </summary>
	void Update()
	{
		Transform meGrid = Singleton<TileMap>.Instance.tileMapGrid.transform;
		if( currentBuilding != null && currentBuilding.TileSizeX % 2 == 0 ) {
			meGrid.localPosition = currentBuilding.BasementSprite.transform.localPosition;
			meGrid.localPosition += evenSizedBuildingOffset;
		}
	}
	
	#endregion
}
