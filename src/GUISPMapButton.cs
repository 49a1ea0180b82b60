/*
 * Closes a linked quest panel when the button is pressed down, provided the behaviour and its
 * collider are both enabled and a panel is assigned.
 */
using UnityEngine;

public class GUISPMapButton : ELNERO_MonoBehaviour
{
    public HUDSpringPosition questPanel;

    public bool isEnabled
    {
        get
        {
            if (!this.enabled)
            {
                return false;
            }
            Collider component = base.GetComponent<Collider>();
            return component != null && component.enabled;
        }
    }

    public void OnPress(bool pressed)
    {
        if (pressed && this.isEnabled && questPanel != null)
        {
            questPanel.Close();
        }
    }
}
