/*
 * Shows one spell slot as either locked, or available with an optional spell icon.
 */
using GameData;
using UnityEngine;

public class GUISpellSlot : ELNERO_MonoBehaviour
{
    public UISprite spellIcon;

    public UISprite slotAvailableIcon;

    public UISprite slotLockedIcon;

    private bool isLocked = true;

    public bool IsLocked
    {
        get
        {
            return this.isLocked;
        }
        set
        {
            this.isLocked = value;
            // Locked shows only the lock icon; unlocked shows the available icon and the spell
            // icon together, whatever sprite the spell icon holds, so calling SetIcon after
            // unlocking decides what appears.
            NGUITools.SetActive(this.slotLockedIcon.gameObject, this.isLocked);
            NGUITools.SetActive(this.slotAvailableIcon.gameObject, !this.isLocked);
            NGUITools.SetActive(this.spellIcon.gameObject, !this.isLocked);
        }
    }

    public void SetIcon(SpellTemplate template)
    {
        if (template != null)
        {
            this.spellIcon.spriteName = IconMappings.SpellIcon(template);
            NGUITools.SetActive(this.spellIcon.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(this.spellIcon.gameObject, false);
        }
    }
}
