/*
 * Shows a building's attack range, and an optional minimum range, as tinted sprites that fade in
 * under the selected building and fade out when it is left. FadeInOnBuilding scales the range
 * sprites from the building's combat stats, moves the TileMap's shared range object under the
 * building, and starts colour tweens. FadeOut tweens the sprites to transparent, and
 * FadeOutComplete moves the object back under the TileMap. The isTweening flag keeps these steps
 * in order: a request made mid-tween is stored in newTargetBuilding and doFadeInWhenDone. When the
 * running fade-in ends it triggers a fade-out, and once that finishes the stored building is faded
 * in.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUITileMapBuildingRange : ELNERO_MonoBehaviour
{
	/// <summary>
	/// Pairs a faction with the tint its range display uses; entries are kept in factionColors and
	/// searched by GetColorForFaction.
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

	/// <summary>
	/// Every sprite under this object, inactive ones included; the tween config and tween arrays
	/// are sized to its length and shared by range and min-range sprites.
	/// </summary>
	private ELNERO_Sprite[] sprites;
	public Color defaultColor = Color.white;
	public Color minRangeColor = Color.white;
    public GameObject RangeObject;
    public GameObject MinRangeObject;
    /// <summary>
    /// Divisor that turns the computed range diameter into a sprite scale: the diameter in grid
    /// cells at which a range sprite is drawn at scale 1.
    /// </summary>
    public float rangeOf1to1Size = 15.0f;
    /// <summary>
    /// Same divisor for the minimum-range sprites.
    /// </summary>
    public float minrangeOf1to1Size = 6.0f;
    private ELNERO_Sprite[] range_sprites;
    private ELNERO_Sprite[] minrange_sprites;


    private Color targetColor;
	private Building currentBuilding;

	/// <summary>
	/// One config and tween slot per sprite; range sprites use slots from 0, and min-range sprites
	/// follow at range_sprites.Length plus their index.
	/// </summary>
	private GoTweenConfig[] fadeInTweenConfigs;
	private GoTweenConfig[] fadeOutTweenConfigs;
	private GoTween[] fadeTweens;
	public float fadeTime = 0.1f;
	/// <summary>
	/// True while a fade is running; FadeInOnBuilding defers new targets while it is set.
	/// </summary>
	private bool isTweening = false;
	[HideInInspector]
	public bool doFadeInWhenDone = false;
	private Building newTargetBuilding;
	/// <summary>
	/// Added to the position of buildings an even number of tiles wide, both on placement and every
	/// frame in Update.
	/// </summary>
	public Vector3 evenSizedBuildingOffset = Vector3.zero;
	
	public List<FactionTileMapColor> factionColors = new List<FactionTileMapColor>();
	
	#region Mono
	/// <summary>
	/// Activates the object for a moment so its children can be collected, builds one fade-in and
	/// one fade-out config per sprite, then restores the prior active state. FadeInOnBuilding calls
	/// it again if any cached array is null.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		bool wasActive = this.gameObject.activeSelf;
		this.gameObject.SetActive( true );

		sprites = gameObject.GetComponentsInChildren<ELNERO_Sprite>(true);
		if( sprites != null )
		{
			fadeInTweenConfigs = new GoTweenConfig[sprites.Length];
			fadeOutTweenConfigs = new GoTweenConfig[sprites.Length];
			fadeTweens = new GoTween[sprites.Length];
			for( int i = 0; i < sprites.Length; ++i )
			{
				fadeInTweenConfigs[i] = new GoTweenConfig();
				fadeOutTweenConfigs[i] = new GoTweenConfig();
			}
		}
  
        range_sprites = RangeObject.GetComponentsInChildren<ELNERO_Sprite>(true);
        minrange_sprites = MinRangeObject.GetComponentsInChildren<ELNERO_Sprite>(true);
    

        this.gameObject.SetActive( wasActive );
	}
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// The getter reads only the first sprite, or returns white when there is none; the setter
	/// tints every sprite.
	/// </summary>
	public Color gridColor
	{
		get
		{
			if( sprites != null && sprites.Length > 0 )
			{
				return sprites[0].color;
			}
			return Color.white;
		}
		set
		{
			if( sprites != null )
			{
				for( int i = 0; i < sprites.Length; ++i )
				{
					sprites[i].color = value;
				}
			}
		}
	}

	/// <summary>
	/// The setter covers both sprites and minrange_sprites; the getter returns the first sprite's
	/// order, or -1 when there is none.
	/// </summary>
	public int sortingOrder
	{
		get
		{
			if( sprites != null && sprites.Length > 0 )
			{
				return sprites[0].SortingOrder;
			}
			return -1;
		}
		set
		{
			if( sprites != null )
			{
				for( int i = 0; i < sprites.Length; ++i )
				{
					sprites[i].SortingOrder = value;
				}
			}
            if( minrange_sprites != null )
			{
				for( int i = 0; i < minrange_sprites.Length; ++i )
				{
					minrange_sprites[i].SortingOrder = value;
				}
			}
		}
	}

	#endregion
	
	#region GridColor
	
	/// <summary>
	/// Linear search in which the first entry for the faction wins; defaultColor is returned when
	/// none matches.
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
	/// Moves the shared range object back under the TileMap, clears the tween flag and destroys
	/// running tweens, without clearing currentBuilding or a queued target.
	/// </summary>
	public void Reset()
	{
		RemoveFromBuilding();
		isTweening = false;
		DestroyFadeTweens();
	}
	
	private void DestroyFadeTweens()
	{
		if( fadeTweens != null )
		{
			for( int i = 0; i < fadeTweens.Length; ++i )
			{
				if( fadeTweens[i] != null )
				{
					fadeTweens[i].destroy();
				}
			}
		}
	}
	
	#endregion
	
	#region Buildings
	
	/// <summary>
	/// Returns false for null even when no building is current.
	/// </summary>
	public bool IsOnBuilding( Building building )
	{
		return building != null && currentBuilding == building;
	}
	
	public void FadeInOnBuilding( Building targetBuilding )
	{
        // Only buildings that can attack, or that carry one of these tags, get a range display.
        if (!targetBuilding.Data.CanAttack() && !targetBuilding.Data.template.HasAnyTag( new string[]{ "bastion", "hero", "buff_building" } ))
        {
            return;
        }
		
		// Buildings whose sight radius is exactly 999 show no range.
		if (targetBuilding.getSightRadius() == 999)
			return;

		if (targetBuilding.Data.template.HasTag("magic_building"))
			return;

		// Ensure references are stored.
		if( minrange_sprites==null || range_sprites == null || sprites == null)
		Awake();
		// While a fade runs, only the newest target is remembered; it is shown once the current
		// fade-in and the fade-out it triggers have finished.
		if( isTweening )
		{
			doFadeInWhenDone = true;
			newTargetBuilding = targetBuilding;
			return;
		}
		
		currentBuilding = targetBuilding;
		// Positioning and sorting act on the TileMap's shared range object, while colours and
		// scales act on this instance's sprites.
		GUITileMapBuildingRange tileMapRange = Singleton<TileMap>.Instance.tileMapRange;
		if( currentBuilding != null && tileMapRange != null )
		{
           
            // Range diameter in grid cells divided by the reference size: a range of 30 with snap
            // size 2 gives 30 / 2 * 2 = 30 cells, and 30 / 15 = 2.0 scale.
            float sightOf1to1Scale = ((float)currentBuilding.GetCombatStats().range / Singleton<TileMap>.Instance.buildingGridSnapSize)*2.0f;
            sightOf1to1Scale = sightOf1to1Scale / rangeOf1to1Size;

            if (range_sprites != null)
            {

                for (int i = 0; i < range_sprites.Length; ++i)
                {


                    Vector3 tempScale = range_sprites[i].GetScale();


                    // A zero scale is skipped so sprites keep their last size; otherwise the sign
                    // of each existing axis is kept, so mirrored sprites stay mirrored, and z is
                    // set to 0.
                    if (sightOf1to1Scale != 0)
                    {
                        float x_flip = ((tempScale * 1.0f).normalized.x < 0 ? -1 : 1);
                        float y_flip = ((tempScale * 1.0f).normalized.y < 0 ? -1 : 1);
                        range_sprites[i].SetScale(new Vector3(sightOf1to1Scale * x_flip, sightOf1to1Scale * y_flip, 0));
                    }

                }
            }

			//********** Min Range ************//

			float minRangeOfBuilding = currentBuilding.GetCombatStats().minRange;

			// The min-range ring is shown only for a positive minimum range and hidden otherwise;
			// FadeOut checks this through MinRangeObject.activeSelf.
			if(minRangeOfBuilding > 0){

				MinRangeObject.SetActive(true);

				// Same formula as the range: a minimum range of 6 with snap size 2 gives 6 cells,
				// and 6 / 6 = 1.0 scale.
				float minRangeOf1to1Scale = ((float)currentBuilding.GetCombatStats().minRange / Singleton<TileMap>.Instance.buildingGridSnapSize) * 2.0f;
				minRangeOf1to1Scale = minRangeOf1to1Scale / minrangeOf1to1Size;

				if (minrange_sprites != null)
				{
					for (int i = 0; i < minrange_sprites.Length; ++i)
					{

						tk2dBaseSprite currentSprite = minrange_sprites[i].GetComponent<tk2dBaseSprite>();
						Vector3 tempScale = currentSprite.scale;

						if (minRangeOf1to1Scale != 0)
						{
							float x_flip = (tempScale.normalized.x < 0 ? -1 : 1);
							float y_flip = (tempScale.normalized.y < 0 ? -1 : 1);	
							currentSprite.scale = new Vector3(minRangeOf1to1Scale * x_flip, minRangeOf1to1Scale * y_flip, 0);
						}

					}
				}
				//****** Min Range END ***********//	
			}else{

				MinRangeObject.SetActive(false);
			}

			// Set new parent data.
			tileMapRange.transform.parent = currentBuilding.transform;
			// Centred on the basement sprite; buildings an even number of tiles wide also get
			// evenSizedBuildingOffset.
			tileMapRange.transform.localPosition = currentBuilding.BasementSprite.transform.localPosition;
			if( currentBuilding.TileSizeX % 2 == 0 )
			{
				tileMapRange.transform.localPosition += evenSizedBuildingOffset;
			}
			// One below the basement sprite so the range draws beneath the building.
			tileMapRange.sortingOrder = targetBuilding.BasementSprite.SortingOrder - 1;
			tileMapRange.gameObject.SetActive( true );
			
			// Get target color.
			GarleVel.Realm.Realm realm = Singleton<GameManager>.Instance.CurrentRealm;
			// With no current realm the faction NONE is looked up, which falls back to
			// defaultColor unless it has an entry.
			Color targetColor = GetColorForFaction( realm == null ? GameData.Faction.NONE : realm.faction );
			
			// Assign Colors.
			if( range_sprites != null && fadeInTweenConfigs != null && fadeTweens != null) {				
				
				// Set initial opacities.
				for( int i = 0; i < range_sprites.Length; ++i )
				{
                    // Starts fully transparent in the target hue, so the tween only raises alpha.
                    range_sprites[i].color = new Color(targetColor.r, targetColor.g, targetColor.b, 0);
					
					// Configure.
					fadeInTweenConfigs[i].clearProperties();
					fadeInTweenConfigs[i]
						.setEaseType( GoEaseType.Linear )
						.setIterations( 1 )
						.colorProp( "color", targetColor, false );
					
					// Create tween.
					fadeTweens[i] = Go.to( range_sprites[i], fadeTime, fadeInTweenConfigs[i] );
					// Every range tween gets this handler, so the first one to finish clears
					// isTweening.
					fadeTweens[i].setOnCompleteHandler( FadeInComplete );
				}



				if(minRangeOfBuilding > 0 && minrange_sprites != null){

					for( int i = 0; i < minrange_sprites.Length; ++i )
					{

						// Min-range slots follow the range slots in the shared config and tween
						// arrays.
						int j = range_sprites.Length + i;
                        minrange_sprites[i].color = new Color(minRangeColor.r, minRangeColor.g, minRangeColor.b, 0);
						
						// Configure.
						fadeInTweenConfigs[j].clearProperties();
						fadeInTweenConfigs[j]
							.setEaseType( GoEaseType.Linear )
							.setIterations( 1 )
							.colorProp( "color",  minRangeColor, false );
						
						// Create tween.
						fadeTweens[j] = Go.to( minrange_sprites[i], fadeTime, fadeInTweenConfigs[j] );
						fadeTweens[j].setOnCompleteHandler( FadeInComplete );
					}

				}
			} 
			// Blocks further fade-ins until a completion handler clears it.
			isTweening = true;
		}
		else
		{
			tileMapRange.transform.parent = Singleton<TileMap>.Instance.transform;
			tileMapRange.transform.localPosition = Vector3.zero;
			tileMapRange.sortingOrder = -1;
			tileMapRange.gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Called by each fade-in tween; if a fade-in was queued meanwhile, the current display is
	/// faded out first.
	/// </summary>
	private void FadeInComplete( object o )
	{
		isTweening = false;
		if( doFadeInWhenDone )
		{
			FadeOut();
		}
	}
	
	/// <summary>
	/// Does nothing unless a building is shown. Otherwise it fades every range sprite, and the
	/// min-range sprites when visible, to the current grid colour with zero alpha.
	/// </summary>
	public void FadeOut()
	{
		if( currentBuilding == null )
		{
			return;
		}
		
		// Set initial opacities.
		Color newColor;
		Color originalColor = gridColor;
		newColor = new Color( originalColor.r, gridColor.g, gridColor.b, 0 );
		if( range_sprites != null && fadeOutTweenConfigs != null && fadeTweens != null) {
			// Tweens still running are destroyed, so only the fade-out animates the colour.
			DestroyFadeTweens();
			for( int i = 0; i < range_sprites.Length; ++i )
			{
				// Configure.
				fadeOutTweenConfigs[i].clearProperties();
				fadeOutTweenConfigs[i]
					.setEaseType( GoEaseType.Linear )
					.setIterations( 1 )
					.colorProp( "color", newColor, false );
				
				// Create tween.
				fadeTweens[i] = Go.to( range_sprites[i], fadeTime, fadeOutTweenConfigs[i] );
				// Only the last range tween reports completion, so FadeOutComplete runs once per
				// fade-out.
				if( i == range_sprites.Length - 1 )
				{
					fadeTweens[i].setOnCompleteHandler( FadeOutComplete );
				}
			}

			if( MinRangeObject.activeSelf && minrange_sprites != null ) {
				for( int i = 0; i < minrange_sprites.Length; ++i )
				{
					
					// Same slot scheme as the fade-in: min-range entries follow the range entries.
					int j = range_sprites.Length + i;
					
					// Configure.
					fadeInTweenConfigs[j].clearProperties();
					fadeInTweenConfigs[j]
						.setEaseType( GoEaseType.Linear )
						.setIterations( 1 )
						.colorProp( "color",  newColor, false );
					
					// Create tween.
					fadeTweens[j] = Go.to( minrange_sprites[i], fadeTime, fadeInTweenConfigs[j] );

					
				}
				
			}
		}
		// Stays true until FadeOutComplete, so fade-ins requested during the fade-out are queued.
		isTweening = true;
	}
	
	/// <summary>
	/// Does nothing when no TileMap or range object exists.
	/// </summary>
	private void RemoveFromBuilding()
	{
		if( Singleton<TileMap>.Exists() && Singleton<TileMap>.Instance.tileMapRange != null )
		{
			GUITileMapBuildingRange tileRange = Singleton<TileMap>.Instance.tileMapRange;
			tileRange.gameObject.SetActive( false );
			tileRange.transform.parent = Singleton<TileMap>.Instance.transform;
		}
	}
	
	/// <summary>
	/// Detaches and hides the display, then fades in the queued building and clears the queue.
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
	/// Reapplies the position every frame for buildings an even number of tiles wide, so the
	/// display follows the basement sprite.
	/// </summary>
	void Update()
	{
		Transform meRange = Singleton<TileMap>.Instance.tileMapRange.transform;
		if( currentBuilding != null && currentBuilding.TileSizeX % 2 == 0 ) {
			meRange.localPosition = currentBuilding.BasementSprite.transform.localPosition;
			meRange.localPosition += evenSizedBuildingOffset;
		}
	}
	
	#endregion
}
