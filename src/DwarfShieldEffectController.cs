using UnityEngine;

/// <summary>
/// Keeps a shield sprite drawn above its unit and sized to it, and lets only one shield visual
/// exist per unit.
/// </summary>
[RequireComponent(typeof(ELNERO_Sprite))]
public class DwarfShieldEffectController : ELNERO_MonoBehaviour
{
    private Unit effectedUnit;
    private ELNERO_Sprite mySprite;

    public void Start()
    {
        mySprite = GetComponent<ELNERO_Sprite>();
        GetUnit();
    }

    public void LateUpdate()
    {
        if (effectedUnit == null)
        {
            GetUnit();
        }

        // Sync ordering for the shield based on the unit's sprite
        if (effectedUnit != null && effectedUnit.MySprite != null && mySprite != null)
        {
            // One above the unit's order, so the shield always draws on top of the unit as the
            // unit's order changes.
            mySprite.SortingOrder = effectedUnit.MySprite.SortingOrder + 1;
        }
    }

    public void OnDisable()
    {
        // Pooled objects get reused on other units, so the unit is looked up again after
        // re-enabling.
        effectedUnit = null;
    }

    private void GetUnit()
    {
        effectedUnit = GetComponentInParent<Unit>();

        if (effectedUnit != null)
        {
            // Find any other dwarf shield effect controllers and get rid of them, because they
            // cause a (double) blending effect that doesn't look as good.
            // Tested with two fire bomb dwarfs - the dwarf with the lowest unit rank (probably
            // the first dwarf created) would take precedence and return their shield
            // to the pool.
            DwarfShieldEffectController[] childEffectControllers = effectedUnit.GetComponentsInChildren<DwarfShieldEffectController>(true);
            if (childEffectControllers != null)
            { 
                for (int i = 0; i < childEffectControllers.Length; i++)
                {
                    // Removed the SetActive(false) because GetComponent(...) / NREF errors can happen in TemporaryEffect
                    // when the object is not only disabled but removed from the pools.
                    // Now returning the used object to the pool is complete here.
                    if (childEffectControllers[i] != this)
                    {
                        // The pooled object is the controller's parent, so the parent is returned
                        // rather than the controller.
                        Singleton<ObjectManager>.Instance.ReturnObject((childEffectControllers[i].gameObject.transform.parent).gameObject);
                    }
                }
            }
        }

        if (effectedUnit != null && mySprite != null)
        {
            // Scaled to half of the unit's selection halo scale in all three axes. A halo scale of
            // 2 gives a scale of 1.
            mySprite.Scale = new Vector3(
                effectedUnit.unitSelectionHaloScale * 0.5f, 
                effectedUnit.unitSelectionHaloScale * 0.5f,
                effectedUnit.unitSelectionHaloScale * 0.5f);
        }
    }
}
