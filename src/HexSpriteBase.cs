/*
 * Stores one map tile's data and draws its terrain icon from it. Assigning data, colourSource,
 * combat data or voting data each calls Refresh, which checks the tile and then draws the terrain
 * or hides the icon. The slot state is never set directly; it follows whichever of combat or
 * voting data was assigned last, and ClearSlotState sets it back to UNDEFINED. Both object-pool
 * hooks call Reset, which returns every field to its default.
 */
using UnityEngine;
using GameData;

[ExecuteInEditMode]
public class HexSpriteBase : ELNERO_MonoBehaviour
{
    public tk2dSprite terrainIcon;

    /// <summary>
    /// Set once in Awake and true only while editing outside play mode, so Refresh can tell
    /// edit-mode previews apart from play.
    /// </summary>
    protected bool inEditor;

    protected bool mShowTerrain = true;

    protected BattlegroundsTileInstance mData;

    protected BattlegroundsTileInstance.TileColourSource mColourSource = BattlegroundsTileInstance.TileColourSource.Terrain;

    protected BattlegroundsActionSlot.SlotAction mSlotState;
    protected BattlegroundsCombatData mCombatSlotData;
    protected BattlegroundsVotingData mVotingSlotData;

    public bool showTerrain
    {
        get { return mShowTerrain; }
        set
        {
            mShowTerrain = value;
            // Requires terrainIcon to be assigned, because Reset and Refresh both go through this
            // setter.
            terrainIcon.gameObject.SetActive(mShowTerrain);
        }
    }

    public BattlegroundsTileInstance data
    {
        get { return mData; }
        set
        {
            mData = value;
            Refresh();
        }
    }

    public BattlegroundsTileInstance.TileColourSource colourSource
    {
        get { return mColourSource; }
        set
        {
            mColourSource = value;
            Refresh();
        }
    }

    public BattlegroundsActionSlot.SlotAction slotState
    {
        get { return mSlotState; }
    }

    public BattlegroundsCombatData combatSlotData
    {
        get
        {
            return mCombatSlotData;
        }
        set
        {
            mCombatSlotData = value;
            // The state becomes BATTLE even when null is assigned; the voting data set earlier is
            // kept but no longer used for the state.
            mSlotState = BattlegroundsActionSlot.SlotAction.BATTLE;
            Refresh();
        }
    }

    public BattlegroundsVotingData votingSlotData
    {
        get
        {
            return mVotingSlotData;
        }
        set
        {
            mVotingSlotData = value;
            mSlotState = BattlegroundsActionSlot.SlotAction.VOTING;
            Refresh();
        }
    }

    public float votePercentage
    {
        get 
        {
            if (mSlotState == BattlegroundsActionSlot.SlotAction.VOTING)
            {
                // Only reached after votingSlotData was assigned, since only that setter sets the
                // VOTING state.
                return mVotingSlotData.PercentOfVotesAtTile(mData);
            }
            else
            {
                Debug.LogWarning("Hex is not in voting state.");
            }
            // -1 tells callers the hex is not voting, because a real percentage is never negative.
            return -1f;
        }
    }

    protected override void Awake()
    {
        inEditor = Application.isEditor && !Application.isPlaying;
        base.Awake();
    }

    protected void SetSprite(tk2dBaseSprite sprite, string spritename)
    {
        // A null or empty name leaves the icon on whatever sprite it showed before.
        if (!string.IsNullOrEmpty(spritename))
        {
            sprite.SetSprite(spritename);
        }
    }

    public virtual void ClearSlotState()
    {
        mSlotState = BattlegroundsActionSlot.SlotAction.UNDEFINED;
        Refresh();
    }

    public virtual void Refresh()
    {
        // With no tile the icon keeps its previous visibility; Reset relies on this after clearing
        // mData.
        if (mData == null)
        {
            return;
        }

        string invalidReason = null;
        if (mData == null || mData.isValid(out invalidReason) == false)
        {
            if (!string.IsNullOrEmpty(invalidReason))
            {
                Debug.LogError(invalidReason);
            }
            showTerrain = false;
            return;
        }

        if (inEditor == false || colourSource == BattlegroundsTileInstance.TileColourSource.Terrain) // if we are in editor and we are anything other that terrain default colours, we hand performing this function over to the context handler
        {
            DrawTerrain();
        }
        else
        {
            showTerrain = false;
        }
    }

    protected void DrawTerrain()
    {
        string terrainSprite = BattlegroundsHelper.GetSpritenameForTerrain(mData);
        SetSprite(terrainIcon, terrainSprite);
        // Visibility comes from the helper alone, so the icon can show its old sprite if the
        // helper gave no name.
        showTerrain = BattlegroundsHelper.ShouldShowTerrainIcon(mData);
    }

    protected void OnEnterSceneFromPool()
    {
        // Pooled objects are reset both on leaving and on entering the pool, so stale tile data
        // never shows.
        Reset();
    }

    protected void OnReturnedToObjectPool()
    {
        Reset();
    }

    protected virtual void Reset()
    {
        // Fields are cleared directly, not through their setters, which avoids one Refresh per
        // field; the Refresh that ClearSlotState triggers then returns at once because mData is
        // null.
        mData = null;
        mCombatSlotData = null;
        mVotingSlotData = null;
        mColourSource = BattlegroundsTileInstance.TileColourSource.Terrain;
        showTerrain = false;
        ClearSlotState();
    }
}
