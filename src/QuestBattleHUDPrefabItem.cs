/*
 * Holds inspector-assigned labels, sprites and faction cards for a quest battle panel; it adds
 * fields only.
 */
using UnityEngine;

public class QuestBattleHUDPrefabItem : QuestMapHUDPrefabItem
{
    public UISprite offeringPortrait;
    public ELNERO_UILabel title;
    public ELNERO_UILabel description;
    public ELNERO_UILabel battleLevel;
    public UISprite[] stars;
    public ELNERO_UILabel goldLoot;
    public ELNERO_UILabel ironiteLoot;
    public GUIUnitCard faction1;
    public GUIUnitCard faction2;
}
