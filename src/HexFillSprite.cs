/*
 * Draws one hex tile as layered tk2d sprites: a background, a special icon, a defence icon, and
 * overlays for combat and voting slots. Refresh runs the base refresh and then takes one of three
 * paths. Invalid data gives a magenta hex with a zone label. An editor colour-source mode tints
 * the hex by owner, terrain, special or region. Otherwise DrawHexBackground draws the normal tile,
 * every overlay is switched off, and DrawCombatSlot or DrawVotingSlot turns back on the ones the
 * current slot state needs. The glint animation's frame events restart the glint alpha tween, so
 * the glint pulses on a cycle.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HexFillSprite : HexSpriteBase
{
    /// <summary>
    /// References to child visuals that Refresh and the Draw methods switch on and off;
    /// combatProgress is only ever hidden, in ClearSlotState.
    /// </summary>
    public tk2dSprite backgroundSprite;
    public tk2dSprite icon;
    public tk2dSprite defenseIcon;
    public tk2dSprite highlightSprite;
    public tk2dSprite glowSprite;
    public tk2dTweenAlpha glowAlphaTween;
    public tk2dSprite secondaryIcon;
    public tk2dTweenAlpha glintAlphaTween;
    public tk2dSpriteAnimator glintAnim;
    public tk2dTweenAlpha fightFlashTween;
    public HexSpriteCombatProgress combatProgress;
    public HexSpriteVotingProgress votingProgress;
    /// <summary>
    /// Backing flags for the two icon properties; mShowIcon starts true, but the icon object is not
    /// touched until the setter first runs.
    /// </summary>
    bool mShowDefenseIcon = false;
    bool mShowIcon = true;

    /// <summary>
    /// The setter keeps the flag and the icon object's active state in step, so the getter returns
    /// the last value set rather than reading the object.
    /// </summary>
    public bool showMainIcon
    {
        get { return mShowIcon; }
        set
        {
            mShowIcon = value;
            icon.gameObject.SetActive(mShowIcon);
        }
    }

    public bool showDefenseIcon
    {
        get { return mShowDefenseIcon; }
        set
        {
            mShowDefenseIcon = value;
            defenseIcon.gameObject.SetActive(mShowDefenseIcon);
        }
    }

    /// <summary>
    /// Hides both progress widgets before the base clears its own slot state.
    /// </summary>
    public override void ClearSlotState()
    {
        combatProgress.gameObject.SetActive(false);
        votingProgress.gameObject.SetActive(false);
        base.ClearSlotState();
    }

    /// <summary>
    /// Glint phase taken from the clock, e.g. Time.time 7.5 with a 2 second tween gives 1.5, so the
    /// start point depends only on the time and not on when voting began.
    /// </summary>
    float GlintStartTime
    {
        get { return Time.time % glintAlphaTween.duration; }
    }

    protected override void Awake()
    {
        // Routes the glint animator's frame events to GlintTriggerAnim, which restarts the alpha
        // tween on "GlintStart" frames.
        glintAnim.AnimationEventTriggered += GlintTriggerAnim;
        base.Awake();
    }

    /// <summary>
    /// Tints the highlight, then enables and rewinds the tween before playing, so a repeated call
    /// restarts the flash from the beginning.
    /// </summary>
    public void PlayFightFlash(Color32 color)
    {
        highlightSprite.color = color;
        fightFlashTween.enabled = true;
        fightFlashTween.ResetToBeginning();
        fightFlashTween.PlayForward();
    }

    public override void Refresh()
    {
        base.Refresh();

        if (mData == null)
        {
            return;
        }

        // isValid fills errorMessage; it is logged only when non-empty, so invalid data with no
        // message is still drawn as invalid, just without a log line.
        string errorMessage = null;
        if (mData == null || !data.isValid(out errorMessage))
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Debug.LogError(errorMessage);
            }

            // Invalid tiles become a magenta filled hex with the main icon hidden.
            string spritename = "hex_filled";
            Color color = Color.magenta;

            showMainIcon = false;

            if (mData.zone != GameData.WorldMapZones.UNDEFINED)
            {
                // A set zone is labelled with its character from CharToZone.AFromB, upper-cased in
                // white; an UNDEFINED zone gets a red "!".
                votingProgress.text.text = GameData.BattlegroundsHelper.CharToZone.AFromB(mData.zone).ToString().ToUpper();
                votingProgress.text.color = Color.white;
                votingProgress.gameObject.SetActive(true);
            }
            else
            {
                votingProgress.text.text = "!";
                votingProgress.text.color = Color.red;
                votingProgress.gameObject.SetActive(true);
            }

            SetSprite(backgroundSprite, spritename);
            backgroundSprite.color = color;

            // Returning here skips the overlay reset and the slot drawing below, so an invalid
            // tile shows no combat or voting effects.
            return;
        }

        // Editor colour mode: the hex is tinted by the chosen data field instead of its normal
        // sprite, and slot overlays are skipped.
        if (inEditor && colourSource != GameData.BattlegroundsTileInstance.TileColourSource.None)
        {
            string spritename = "hex_filled";
            // Starts clear, so a colour source matched by none of the branches below leaves the
            // hex transparent.
            Color color = Color.clear;

            showMainIcon = false;
            votingProgress.text.text = string.Empty;
            votingProgress.gameObject.SetActive(false);

            if (colourSource == GameData.BattlegroundsTileInstance.TileColourSource.Owner)
            {
                color = GameData.BattlegroundsHelper.GetEditorColorForFaction(mData.owner);
            }
            else if (colourSource == GameData.BattlegroundsTileInstance.TileColourSource.Terrain)
            {
                color = GameData.BattlegroundsHelper.GetColorForTerrain(mData.terrain);
            }
            else if (colourSource == GameData.BattlegroundsTileInstance.TileColourSource.Special)
            {
                // Special mode leaves the background transparent, so only the special's icon is
                // visible, and only when the tile has a special.
                color = Color.clear;

                if (mData.special == GameData.BattlegroundsSpecialTile.NONE)
                {
                    showMainIcon = false;
                }
                else
                {
                    icon.SetSprite(GameData.BattlegroundsHelper.GetSpritenameForSpecial(mData.special));
                    showMainIcon = true;
                }
            }
            else if (colourSource == GameData.BattlegroundsTileInstance.TileColourSource.Region || colourSource == GameData.BattlegroundsTileInstance.TileColourSource.Zone)
            {
                // Region and Zone modes both colour by region and label the zone the same way as
                // the invalid-data path.
                color = GameData.BattlegroundsHelper.GetEditorColorForRegion(mData.region);

                if (mData.zone != GameData.WorldMapZones.UNDEFINED)
                {
                    votingProgress.text.text = GameData.BattlegroundsHelper.CharToZone.AFromB(mData.zone).ToString().ToUpper();
                    votingProgress.text.color = Color.white;
                    votingProgress.gameObject.SetActive(true);
                }
                else
                {
                    votingProgress.text.text = "!";
                    votingProgress.text.color = Color.red;
                    votingProgress.gameObject.SetActive(true);
                }

            }

            SetSprite(backgroundSprite, spritename);
            backgroundSprite.color = color;
            return;
        }
        else
        {
            // Outside colour mode the editor clears any zone label left over from an earlier
            // colour-mode refresh.
            if (inEditor)
            {
                votingProgress.text.text = string.Empty;
                votingProgress.gameObject.SetActive(false);
            }
            DrawHexBackground();
        }

        // Every overlay is turned off before the slot checks, so only effects for the current slot
        // state remain; slot states other than BATTLE and VOTING end with none.
        glintAlphaTween.enabled = false;
        glowAlphaTween.enabled = false;
        glowSprite.gameObject.SetActive(false);
        highlightSprite.gameObject.SetActive(false);
        secondaryIcon.gameObject.SetActive(false);

        if (slotState == GameData.BattlegroundsActionSlot.SlotAction.BATTLE)
        {
            DrawCombatSlot();
        }
        else if (slotState == GameData.BattlegroundsActionSlot.SlotAction.VOTING)
        {
            DrawVotingSlot();
        }
    }

    void DrawHexBackground()
    {
        string spritename;
        Color color;
        GameData.BattlegroundsHelper.GetSpritenameAndColorForTile(mData, out spritename, out color);

        SetSprite(backgroundSprite, spritename);
        backgroundSprite.color = color;

        // The main icon is hidden here when there is no special to show; the defence icon is
        // shown when ShouldShowDefensiveIcon holds and hidden when it fails.
        if (mData.special == GameData.BattlegroundsSpecialTile.NONE || !GameData.BattlegroundsHelper.ShouldShowSpecialIcon(mData))
        {
            showMainIcon = false;
        }
        else
        {
            SetSprite(icon, GameData.BattlegroundsHelper.GetSpritenameForSpecial(mData.special));
            showMainIcon = true;
        }

        if (GameData.BattlegroundsHelper.ShouldShowDefensiveIcon(mData))
        {
            // The defence sprite is picked from the tile's special, even though the check above
            // looks at the whole tile.
            string defenseIconSprite = GameData.BattlegroundsHelper.GetDefenseLevelSpriteForSpecial(mData.special);
            SetSprite(defenseIcon, defenseIconSprite);
            showDefenseIcon = true;
        }
        else
        {
            showDefenseIcon = false;
        }
    }

    void DrawCombatSlot()
    {
        // The orc icon is used only when the tile is in an orc invasion event and the orcs are the
        // attacker; every other fight shows "attack".
        if (mCombatSlotData.TileInstance.IsInvolvedInEvent(GameData.BattlegroundsEventType.ORC_INVASION)
             && mCombatSlotData.GetAttacker() == GameData.Faction.ORCS)
        {
            SetSprite(secondaryIcon, "hex_orc_icon");
        }
        else
        {
            SetSprite(secondaryIcon, "attack");
        }
        secondaryIcon.gameObject.SetActive(true);
        showTerrain = false;

        // If the local player's faction takes part in the fight, the hex gets the glow, a filled
        // highlight in the tweakable combat colour, and a pulsing tween. Otherwise it gets a
        // static white "hex_alt_attack" outline.
        if (combatSlotData.InvolvesFaction(PlayerDataManager.Instance.GetAccount().bgFaction))
        {
            glowSprite.gameObject.SetActive(true);
            SetSprite(highlightSprite, "hex_filled");
            highlightSprite.color = Singleton<Tweakables>.Instance.Battlegrounds.combatHighlightColor;
            if (!glowAlphaTween.enabled)
            {
                glowAlphaTween.ResetToBeginning();
                glowAlphaTween.PlayForward();
            }
        }
        else
        {
            glowSprite.gameObject.SetActive(false);
            glowAlphaTween.enabled = false;
            SetSprite(highlightSprite, "hex_alt_attack");
            highlightSprite.color = Color.white;
        }
        highlightSprite.gameObject.SetActive(true);
        // Hides voting progress, since the combat overlay replaces it.
        votingProgress.gameObject.SetActive(false);
    }

    void DrawVotingSlot()
    {
        // Only a positive vote share shows progress, the vote-coloured highlight and the glint. At
        // zero the highlight stays hidden because Refresh already turned it off.
        float votePercentage = this.votePercentage;
        if (votePercentage > 0f)
        {
            votingProgress.gameObject.SetActive(true);
            votingProgress.votePercent = votePercentage;
            highlightSprite.gameObject.SetActive(true);
            highlightSprite.color = Singleton<Tweakables>.Instance.Battlegrounds.voteHighlightColor;
            glintAlphaTween.enabled = true;
            // Starts the glint clip at the clock-based phase from GlintStartTime.
            glintAnim.PlayFrom(GlintStartTime);
        }
        else
        {
            votingProgress.gameObject.SetActive(false);
            glintAnim.Stop();
            glintAlphaTween.enabled = false;
        }
    }

    /// <summary>
    /// Watches for events on glint animation.
    /// This allows the alpha effect to play on a time cycle.
    /// Resets the animation with full alpha then starts it counting down to 0.
    /// </summary>
    void GlintTriggerAnim(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int currentFrame)
    {
        // Only frames tagged "GlintStart" restart the tween from full alpha; every other animation
        // event is ignored.
        tk2dSpriteAnimationFrame frame = clip.GetFrame(currentFrame);
        if (frame.eventInfo == "GlintStart")
        {
            glintAlphaTween.ResetToBeginning();
            glintAlphaTween.PlayForward();
        }
    }

    protected override void Reset()
    {
        // Goes through the property setters, so both icon objects are deactivated as well as the
        // flags cleared.
        showMainIcon = false;
        showDefenseIcon = false;
        base.Reset();
    }
}
