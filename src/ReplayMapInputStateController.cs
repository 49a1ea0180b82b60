/*
 * Replay map input controller in which every tile-item click handler is empty, so presses, drags,
 * holds and releases on tile items do nothing here.
 */
using UnityEngine;

// Supports Replay realm view input
public class ReplayMapInputStateController : InputStateTileMapController
{
    public ReplayMapInputStateController()
    {
    }
    
    protected override void ClickDownTileItem(ClickClass click)
    {
    }
    
    protected override void ClickDragTileItem(ClickClass click)
    {
    }
    
    protected override void ClickUpTileItem(ClickClass click)
    {
    }
    
    protected override void ClickStationaryTileItem(ClickClass click)
    {
    }
}
