/*
 * Only holds references to attacker and defender icons and a clipped progress bar.
 */
using UnityEngine;
using GameData;

public class HexSpriteCombatProgress : ELNERO_MonoBehaviour
{
    public tk2dBaseSprite attackerIcon;
    public tk2dBaseSprite defenderIcon;
    public tk2dClippedSprite progressBar;
}
