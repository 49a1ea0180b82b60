/*
 * Turns a click into a RealmViewHUDManager panel transition: the trigger shows or hides its target
 * panel, first closing any async panel that is showing, and after a successful show hides the
 * listed panels and sometimes the chat. A click burndown limits repeat clicks, with clickCount, a
 * cached wait and a coroutine working together, and it is reset whenever the object is enabled or
 * disabled. Close goes through OnClick, so it obeys the same burndown.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class RealmViewHUDTrigger : ELNERO_MonoBehaviour, IClosable {
    public RealmViewHUDManager.Panels targetPanel;
    public RealmViewHUDManager.PanelActions panelAction;
    public RealmViewHUDManager.Panels hideOnShow;

    [Tooltip("Only checked if hideOnShow is not None")]
    public RealmViewHUDManager.Panels[] moreHideOnShow; //hide other panels when this panel is shown due to a click
    public bool useClickBurndown = true;
    public float clickBurndownSecs = 0.5f;

    [Tooltip("If this trigger closes an async panel, what result should be passed back")]
    public bool asyncPanelResult;

    public bool dimBackground;

    private RealmViewHUDManager hudManager;
    private WaitForSeconds waitForClickBurndownSecs;
    /// <summary>
    /// Clicks counted in the current burndown window; set back to 0 when the wait ends.
    /// </summary>
    private int clickCount;

    /// <summary>
    /// Setting false does nothing. Trace: the first click raises clickCount to 1 and passes; a
    /// second click inside the window raises it to 2 and is refused; later clicks bail out before
    /// counting until the wait resets it to 0.
    /// </summary>
    public bool IsClickable {
        get { return clickCount <= 1; }
        set {
            if (value) {
                clickCount = 0;
            }
        }
    }

    protected override void Awake() {
        base.Awake();
        // Built once here, so changing clickBurndownSecs after Awake has no effect on the wait.
        waitForClickBurndownSecs = new WaitForSeconds(clickBurndownSecs);

        hudManager = gameObject.GetComponentInParents<RealmViewHUDManager>();

        RealmViewHUDTrigger[] triggers = gameObject.GetComponents<RealmViewHUDTrigger>();
        if (null != triggers && triggers.Length > 1) {
            Debug.LogError(NGUITools.GetHierarchy(gameObject) + " has too many " + GetType().Name);
        }
    }

    protected virtual void OnEnable() {
        ResetBurndown();

        // && binds tighter than ||, so this matches triggers that hide a panel other than the main
        // realm view, or that show the main realm view.
        if (panelAction == RealmViewHUDManager.PanelActions.Hide && targetPanel != RealmViewHUDManager.Panels.MainRealmView
            || panelAction == RealmViewHUDManager.PanelActions.Show && targetPanel == RealmViewHUDManager.Panels.MainRealmView) {
            this.OnShow();
        }
    }

    protected virtual void OnDisable() {
        ResetBurndown();

        if (panelAction == RealmViewHUDManager.PanelActions.Hide && targetPanel != RealmViewHUDManager.Panels.MainRealmView
            || panelAction == RealmViewHUDManager.PanelActions.Show && targetPanel == RealmViewHUDManager.Panels.MainRealmView) {
            this.OnHide();
        }
    }

    public void OnClick() {
        HandleClickBurndown();
        if (!IsClickable) {
            return;
        }

        if (null == hudManager) {
            hudManager = gameObject.GetComponentInParents<RealmViewHUDManager>();
        }

        if (null != hudManager) {
            // A click on the async panel's own trigger closes it with asyncPanelResult and stops
            // there; any other trigger closes it with false and then runs its own transition.
            if (hudManager.isAyncPanelShowing) {
                if (targetPanel == hudManager.AsyncPanel) {
                    hudManager.HideAsyncPanel(asyncPanelResult);
                    return;
                } else {
                    Debug.LogWarning(targetPanel + "is not current async panel, it will be closed with 'false' result.");
                    hudManager.HideAsyncPanel(false);
                }
            }

            // The follow-up hides run only when the show transition reports success. Example:
            // hideOnShow A with moreHideOnShow {B, C} builds [A, B, C] and hides all three in one
            // call.
            if (hudManager.Transition(targetPanel, panelAction, dimBackground) && panelAction == RealmViewHUDManager.PanelActions.Show && hideOnShow != RealmViewHUDManager.Panels.None) {
                if (null != moreHideOnShow && moreHideOnShow.Length > 0) {
                    RealmViewHUDManager.Panels[] combined = new RealmViewHUDManager.Panels[moreHideOnShow.Length + 1];
                    combined[0] = hideOnShow;
                    moreHideOnShow.CopyTo(combined, 1);

                    hudManager.Transition(combined, RealmViewHUDManager.PanelActions.Hide);
                } else {
                    hudManager.Transition(hideOnShow, RealmViewHUDManager.PanelActions.Hide);
                }

                HUDPrefabItem panel = hudManager.GetPanel(targetPanel);
                if (null != panel && null != panel.Chat && panel.hideChatWhenVisible) {
                    // Chat is hidden only when no FUXManager exists or the existing one reports
                    // complete.
                    if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete) {
                        panel.Chat.SetVisible(false);
                    }
                }
            }
        }
    }

    private IEnumerator DoClickBurnDown() {
        yield return waitForClickBurndownSecs;

        IsClickable = true;
    }

    private void HandleClickBurndown() {
        // Runs before OnClick checks IsClickable, so the count added here decides that same click.
        if (!useClickBurndown || !IsClickable || !gameObject.activeInHierarchy || !enabled) {
            //not using Click Burndown or not clickable (or disabled) - bail
            return;
        }

        clickCount++;

        StartCoroutine(DoClickBurnDown());
    }

    private void ResetBurndown() {
        StopCoroutine("DoClickBurnDown");
        IsClickable = true;
    }

    #region IClosable implementation

    public void Close() {
        //Used as cancel behavior for some buttons, emulating a player clicking on them
        OnClick();
    }

    #endregion
}
