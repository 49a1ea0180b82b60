/*
 * Plays a timed fight highlight on one tile: the tile's hex style and a six-edge border layer fade
 * in and then fade out together. The constructor builds the style and an unpooled highlight layer.
 * PlayEffect runs the fade as a coroutine on the AxialHexGrid singleton. StopEffect cancels the
 * fade and destroys the layer, so it needs PlayEffect to have been called first. A fade that runs
 * to its end restores the tile's normal style.
 */
using System;
using System.Collections;
using UnityEngine;
using GameData;

public class HexGridFightEffect
{
    private BattlegroundsTileInstance tile;
    private HexMeshGrid.HexStyle style;
    private HexMeshGridHighlightLayer highlight;
    private float fadeInTime;
    private float fadeOutTime;
    private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    private Coroutine<bool> fadeEffect;

    public HexGridFightEffect(BattlegroundsTileInstance tile, float fadeInTime, float fadeOutTime)
    {
        this.tile = tile;
        // Style index 1, tinted with the owner's highlight colour; its alpha is rewritten on every
        // frame of the fade.
        style = new HexMeshGrid.HexStyle(tile.hexGridPos, 1, GameData.BattlegroundsHelper.GetHighlightColorForFaction(tile.owner));
        HexMeshGrid.BorderHex[] borders = new HexMeshGrid.BorderHex[6];
        // Edges are numbered 1 to 6 (0 is HexEdge.None), and each uses border style 7, the value
        // of HexMeshGrid.WHITE_FIGHT_HIGHLIGHT.
        for (int i = 0; i < 6; i++)
        {
            borders[i] = new HexMeshGrid.BorderHex(tile.hexGridPos, (HexEdge)(i + 1), 7);
        }
        // usePool is false, so the grid never reuses or deactivates this layer and StopEffect must
        // destroy it.
        highlight = Singleton<AxialHexGrid>.Instance.meshGrid.CreateHighlightLayer(borders, GameData.BattlegroundsHelper.GetHighlightColorForFaction(tile.owner), false);
        this.fadeInTime = fadeInTime;
        this.fadeOutTime = fadeOutTime;
    }

    public void PlayEffect()
    {
        fadeEffect = Singleton<AxialHexGrid>.Instance.StartCoroutine<bool>(UpdateEffect());
    }

    public void StopEffect()
    {
        fadeEffect.Cancel();
        fadeEffect = null;
        UnityEngine.Object.Destroy(highlight.gameObject);
    }

    IEnumerator UpdateEffect()
    {
        // Uses DateTime.UtcNow, so the fade follows real elapsed time and ignores Time.timeScale.
        DateTime start = DateTime.UtcNow;
        float alpha = 0f;
        float secs = 0;
        while (secs < fadeInTime)
        {	// fade in
            secs = (float)(DateTime.UtcNow - start).TotalSeconds;
            secs = Mathf.Clamp(secs, 0, fadeInTime);
            // E.g. fadeInTime 0.5 and 0.25 seconds elapsed give alpha 0.5 and byte 127; a
            // fadeInTime of 0 skips the fade-in loop entirely.
            alpha = 0f + (float)((float)secs / fadeInTime);
            style.color.a = (byte)(alpha * 255f);
            Singleton<AxialHexGrid>.Instance.meshGrid.SetStyle(style, true);
            highlight.SetAlpha(alpha);
            yield return waitForEndOfFrame;
        }

        start = DateTime.UtcNow;
        secs = 0;
        while (secs < fadeOutTime)
        {	// fade out 
            secs = (float)(DateTime.UtcNow - start).TotalSeconds;
            secs = Mathf.Clamp(secs, 0, fadeOutTime);
            // The mirror of the fade-in: alpha runs from 1 down to 0 over fadeOutTime.
            alpha = 1f - (float)((float)secs / fadeOutTime);
            style.color.a = (byte)(alpha * 255f);
            Singleton<AxialHexGrid>.Instance.meshGrid.SetStyle(style, true);
            highlight.SetAlpha(alpha);
            yield return waitForEndOfFrame;
        }

        // Once faded out, the tile's regular style is recomputed and applied.
        Singleton<AxialHexGrid>.Instance.UpdateStyleForTile(tile);
        Singleton<AxialHexGrid>.Instance.ApplyStyles();
    }
}
