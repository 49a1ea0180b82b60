/*
 * Returns the UTC moment a shield expires: the current UTC time plus GetShieldTime's result, taken
 * as seconds.
 */
using System;
using UnityEngine;

namespace GarleVel.Utils
{
    public static class ShieldProtectionUtils {

        public static DateTime GetProtectionHoursFromBattleStars(int strongholdLevel, int battleStarCount) {
            return DateTime.UtcNow.AddSeconds(Singleton<Tweakables>.Instance.PVPShield.GetShieldTime(strongholdLevel, battleStarCount));
        }
    }
}
