/*
 * Spells are ScriptableObjects: CreateSpell builds the subclass named by the template's script,
 * links its data and owning realm and adds it to the static Spells list. SpawnEffect handles the
 * cast, checking and starting a cooldown shared by every spell, taking the spell from the realm's
 * spell manager outside replay playback and placing the visual prefab. Spawn collects combat
 * entities within range in tiles and passes them to the subclass's OnImpact before recording the
 * cast and firing events. The HUD helpers turn stat values into slider text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GarleVel.Battle;
using GarleVel.Realm;
using GarleVel.Utils;

public abstract class Spell : ScriptableObject
{
	public GameData.SpellInstance Data;
	public Realm OwnerRealm;
	
	public bool HasCast = false;

    /// <summary>
    /// Static, like CooldownEndTime, so casting any spell puts every spell on the same cooldown.
    /// </summary>
    private static float CooldownStartTime = 0.0f;

    public static float CooldownEndTime {get; private set;}

    /// <summary>
    /// The fraction of the cooldown still to run: for a cooldown that started at 5 and ends at 15,
    /// at time 8 this is (15-8)/(15-5) = 0.7. Before any cast both times are zero, so once time is
    /// positive the quotient is negative and Max clamps it to 0.
    /// </summary>
    public static float CooldownPercentLeft {get { return Mathf.Max(0, (CooldownEndTime - Time.time) / (CooldownEndTime - CooldownStartTime)); } }
	
	public static List<Spell> Spells = new List<Spell>();
	
	protected abstract void OnImpact(Vector2 tilePosition, IList<ICombatEntity> entitiesHit);
	
	public bool SpawnEffect(Vector3 position)
	{
        // When FUXManager overrides spell deployment, the position becomes the world position of
        // its override tile, keeping the original z.
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_OverrideSpellDeploy == true)
        {
            Vector3 vec = Singleton<TileMap>.Instance.GetWorldPosFromTileLoc(Singleton<FUXManager>.Instance.FUX_OverrideSpellDeployLoc);
            vec.z = position.z;
            position = vec;            
        }
		// During replay video playback the cooldown is neither checked nor started, and the spell
		// is not removed from the realm.
		if(Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_replay_video)
		{
            if (CooldownPercentLeft > 0.0f)
                return false;

            CooldownEndTime = Time.time +  Data.GetAttributes().cooldown;
            CooldownStartTime = Time.time;

            OwnerRealm.SpellManager.RemoveSpell(Data);
		}
		
		GameObject gObj = Singleton<ObjectManager>.Instance.GetObject(Data.prefabName);
		// A missing prefab only skips placement and the audio event; the cast still counts and
		// returns true.
		if(gObj)
		{
			gObj.transform.position = position;
			MasterAudio.FireCustomEvent("AttackEffect", gObj.transform.position);
		}
		HasCast = true;
        return true;
	}
	
    public void AddEffectToEntity(ICombatEntity target)
    {					
		string effectName = Data.hitFxName;
		
		var targetTransform = target.GetGameObject().transform;
        if (effectName != string.Empty)
        {
            GameObject fx = Singleton<ObjectManager>.Instance.GetObject(effectName);
            fx.transform.parent = targetTransform;
            fx.transform.LocalPRSReset();
            // If there is a duration, then add a component to destory it after the duration
            if (Data.DoesAttributeKeyExist("duration"))
            {
                float fxDuration = Data.GetFloatAttributeByKey("duration");
                if (fxDuration > 0.0f)
                {
                    var FX_Died = NGUITools.AddMissingComponent<EffectDestroy>(fx);
                    FX_Died.lifeTime = fxDuration;
                    FX_Died.removeAfterUse = true;
                    FX_Died.ResetTimer();
                }
            }
        }
    }

    #region IImpactable Members

    public void Spawn(UnityEngine.Vector3 position)
    {
        if (Singleton<BattleManager>.Instance.CombatHasEnded)
            return;

        Singleton<BattleManager>.Instance.RecordSpellUse(this);
        IList<ICombatEntity> entitiesHit = new ELNERO_List<ICombatEntity>();
        int radius = Data.GetAttributes().range;
        
        // Find entities that fall within range of the spell
        position.z = Singleton<TileMap>.Instance.LayerGroundParent.transform.position.z;
        // The sphere is a broad physics query in world units (radius in tiles times tile width);
        // the exact test below works in tile coordinates.
        Collider[] entities = Physics.OverlapSphere(position, radius * Singleton<TileMap>.Instance.TileUnitSizeWidth);

        Vector2 impactPosition;
        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_OverrideSpellDeploy == true)
        {
            impactPosition = Singleton<FUXManager>.Instance.FUX_OverrideSpellDeployLoc;
        }
        else
        {
            impactPosition = Singleton<TileMap>.Instance.GetTileLocationFromWorldPos(position);
        }

        for (int entityIterator = 0; entityIterator < entities.Length; entityIterator++)
        {
            Collider c = entities[entityIterator];
            
            // Entity components are looked up on each collider's parent transform, not on the
            // collider's own object.
            foreach (var entity in c.transform.parent.GetComponents<MonoBehaviour>())
            {
                var impactableEntity = entity as ICombatEntity;
                bool isInRange = false;
                if (impactableEntity != null && !entitiesHit.Contains(impactableEntity))
                {
                    TileItem aoeEntity = impactableEntity as TileItem;
                    // An entity with a footprint counts as hit when any footprint tile (base minus
                    // offset) is within the radius. For example, with radius 2 and impact (3,4), a
                    // base of (5,5) is 2.24 away, but offset (1,0) gives tile (4,5) at 1.41, so
                    // the entity is hit.
                    if (aoeEntity != null && aoeEntity.Footprint != null && aoeEntity.Footprint.Count > 0)
                    {
                        for (int i = 0; i < aoeEntity.Footprint.Count; i++)
                        {
                            var loc = aoeEntity.TileMapBaseLoc - aoeEntity.Footprint[i];
                            float dist = (loc - impactPosition).magnitude;
                            if (dist <= (float)radius)
                            {
                                isInRange = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        var impactableEntityTilePos = impactableEntity.GetTileMapBaseLoc();
                        float dist = (impactableEntityTilePos - impactPosition).magnitude;
                        if (dist <= (float)radius)
                        {
                            isInRange = true;
                        }
                    }
                }
                // An entity reached through several colliders is added only once.
                if (impactableEntity!= null)
                {
                    if (isInRange && !entitiesHit.Contains(impactableEntity))
                        entitiesHit.Add(impactableEntity);
                }
            }
        }
        OnImpact(impactPosition, entitiesHit);

        Singleton<BattleManager>.Instance.RegisterSpellCast(this, impactPosition, entitiesHit);

		Dispatcher.FireEvent<SpellCastEventArgs>(this, new SpellCastEventArgs(this));

        if (Singleton<FUXManager>.Exists() && Singleton<FUXManager>.Instance.FUX_TriggerSpellDeployEvent == true)
        {
            Singleton<FUXManager>.Instance.OnSpellDeploy(this, null);
        }
    }

    /// <summary>
    /// Returns the smallest distance from tilepos to any footprint tile, or to the base location
    /// when there is no footprint; -1 marks that no distance was taken.
    /// </summary>
    public float GetDistance(ICombatEntity entity, Vector2 tilepos)
    {
        float distance = -1f;

        TileItem ti = entity as TileItem;

        if (ti != null && ti.Footprint != null && ti.Footprint.Count > 0)
        {
            for (int i = 0; i < ti.Footprint.Count; i++)
            {
                var loc = ti.TileMapBaseLoc - ti.Footprint[i];
                float dist = (loc - tilepos).magnitude;
                if (distance == -1 || dist < distance)
                {
                    distance = dist;
                }                
            }
        }
        else
        {
            distance = (entity.GetTileMapBaseLoc() - tilepos).magnitude;
        }

        if (distance == -1f)
        {
            Debug.LogError("distance is -1 for " + entity.GetName() + ". How did that happen?");
        }

        return distance;
    }

    /// <summary>
    /// Runs only the subclass impact on recorded data, skipping the search, the cooldown, the
    /// recording and the events.
    /// </summary>
    public void SpawnForReplay(IList<ICombatEntity> entitiesHit, Vector2 tilePos)
    {
        OnImpact(tilePos, entitiesHit);
    }

    #endregion

    /// <summary>
    /// Returns null, after logging an exception, when data or its template is null or the script
    /// name does not create a Spell.
    /// </summary>
    public static Spell CreateSpell(GameData.SpellInstance data, Realm owner)
    {
		if(data == null) 
		{
			Debug.LogException( new UnityException( "Attempting to create spell from null instance" ) );
			return null;
		}
        if (data.template == null){
            Debug.LogException(new UnityException("Template on "+data.id+" is null"));
            return null;
        }
        Spell toReturn = ScriptableObject.CreateInstance(data.template.scriptName) as Spell;
        if (toReturn == null)
        {
            Debug.LogException(new UnityException("Error creating spell of type " + data.template.scriptName));
            return null;
        }
        toReturn.Data = data;
		toReturn.OwnerRealm = owner;
		
		Spells.Add(toReturn);
		
        return toReturn;
    }

	public abstract void LayoutHUDData(StatsSliderBlock sliders, StatsDataBlock lines, bool isUpgrading, int currentLevel, int nextLevel);
	
	
	protected void SetupSlider(StatSlider slider, string icon, int iconWidth, int iconHeight, string statName, 
		                       bool isUpgrading, float current, float next, float max, bool showAsTime = false, bool showAsPerc = false)
	{
		
		string pattern;
		string tail;
		string desc;
		string nextDesc;
		string curDesc;
		
		// The pattern is a localized format string that takes the stat name, the current value and
		// the difference to the next value as arguments 0, 1 and 2.
		pattern = isUpgrading ? "spellsHUD.slider.upgradePattern" : "spellsHUD.slider.infoPattern";
		pattern = LanguageManager.TryAndGetLocString(pattern, null);
		
		tail = "spellsHUD.stat." + statName;
		tail = LanguageManager.TryAndGetLocString(tail, statName);
		
		
		float diff = next - current;
		
		if (showAsTime)
		{
			desc = string.Format(pattern, tail, TimeUtils.TimeDurationToString((int)current), TimeUtils.TimeDurationToString((int)diff));
		}
		else if (showAsPerc)
		{
			// Percent mode shows the current value as its change from 1. For example, current 1.25
			// and next 1.5 show the current value as a plus sign with FormatValue(25), and the
			// difference as FormatValue(25) with a percent sign.
			nextDesc = string.Format("{0}%", FormatValue(diff * 100f));
			curDesc  = string.Format("{0}{1}%", current * 100f > 0f ? "+" : "-", FormatValue((current*100f)-100f));
			desc = string.Format(pattern, tail, curDesc, nextDesc);
		}
		else
		{
			desc = string.Format(pattern, tail, FormatValue(current), FormatValue(diff));
		}
		
		// Fill amounts are fractions of max; the second fill is shown only while upgrading.
		slider.Set(icon, desc, current / max, false, isUpgrading ? next / max : 0f);
		
		// Icon size is applied only when both dimensions are given; the shorter overload passes -1
		// to skip it.
		if (iconWidth > -1 && iconHeight > -1)
		{
			slider.SetIcon(icon, iconWidth, iconHeight);
		}
		
		slider.ShowSecondarySlider = isUpgrading;
	}
	
	protected void SetupSlider(StatSlider slider, string icon, string statName, 
		                       bool isUpgrading, float current, float next, float max, bool showAsTime = false, bool showAsPerc = false)
	{
		SetupSlider(slider, icon, -1, -1, statName, isUpgrading, current, next, max, showAsTime, showAsPerc);
	}
	
	
	/// <summary>
	/// Picks precision by size. Zero gives "0.0"; below 0.1, including negatives, gives two
	/// decimals (0.05 gives "0.05"); below 10 gives one decimal (3.14159 gives "3.1"). Anything
	/// larger uses the integer part grouped by thousands, so 1234.7 uses 1234.
	/// </summary>
	private string FormatValue(float value)
	{
		string final = value.ToString();
		
		if (value == 0) final = "0.0";
		// Under 0.1, show 2 decimal places
		else if (value < 0.1f) final = value.ToString("F2");
		// Under 10, show 1 decimal places
		else if (value < 1f) final = value.ToString("F1");
		else if (value < 10f) final = value.ToString("F1");
		// Otherwise, show no decimal places
		else final = Text.FormatIntegerByThousands((int)value);
		
		return final;
	}
}
