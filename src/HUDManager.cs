/*
 * Scene-wide singleton that holds the selection halos and the reticle names used to fetch reticle
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDManager : Singleton<HUDManager> {

    public enum HUDTransition {
        ShopShow,
        ShopHide,
        QuestMapShow,
        QuestMapHide,
    }

    public enum ReticleType {
        Move,
        Attack,
        WarbandTargetRed,
        DebugSightRadius,
        Illegal,
        WarbandTargetGreen,
        MoveAndHold,
    }

    public GameObject UnitSelectionHalo;
    public SelectionReticle BuildingSelectionHalo;

    [HideInInspector]
    public List<string> Reticles = new List<string>();

    public GameObject GetReticleInstance(ReticleType type) {
        // Reticles is indexed by the enum's integer value, so it must list a name for every
        // ReticleType in enum order; a shorter list throws ArgumentOutOfRangeException.
        return Singleton<ObjectManager>.Instance.GetObject(Reticles[(int)type]);
    }
}
