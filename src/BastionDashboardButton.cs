/*
 * Dashboard button whose click runs only the base handling (click burndown and the
 * DashboardOnClick delegate); it can also find a RealmViewHUDManager among its parents on first
 * access and cache it.
 */
using UnityEngine;

public class BastionDashboardButton : GUIDashboardButton
{
    private RealmViewHUDManager _hudManager;

    private RealmViewHUDManager HUDManager
    {
        get
        {
            if (_hudManager == null)
            {
                _hudManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
            }
            return _hudManager;
        }
    }

    public override void OnClick()
    {
        base.OnClick();
        if (!IsClickable)
        {
            return;
        }
    }
}
