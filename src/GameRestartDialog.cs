/*
 * Shows a one-button dialog whose click restarts the game, optionally wiping stored player data
 * first. Init fills the three labels and sets that flag, Show activates the object, and OnClick
 * does the work.
 */
using UnityEngine;

using GarleVel.Utils;

public class GameRestartDialog : ELNERO_MonoBehaviour {
    public ELNERO_UILabel titleLabel;
    public ELNERO_UILabel bodyLabel;
    public ELNERO_UILabel buttonLabel;

    private bool clearPlayerPrefs;

    /// <summary>
    /// clearPlayerPrefs defaults to false, so only callers that ask for it lose stored data.
    /// </summary>
    public void Init(string title, string bodyTxt, string buttonTxt, bool clearPlayerPrefs = false) {
        titleLabel.text = title;
        bodyLabel.text = bodyTxt;
        buttonLabel.text = buttonTxt;
        this.clearPlayerPrefs = clearPlayerPrefs;
    }

    public void OnClick() {
        // Player data is cleared before the restart so the new session starts without it.
        if (clearPlayerPrefs) {
            PlayerPrefsUtils.ClearAllPlayerData();
        }
        SceneManager.Instance.RestartGame();
    }

    public void Show() {
        NGUITools.SetActive(gameObject, true);
    }

    bool systemDialogVisible;
    public bool IsVisible() {
        return systemDialogVisible;
    }

    private void EtceteraAlertCancelled() {
        EtceteraButtonClicked(string.Empty);
    }

    private void EtceteraButtonClicked( string button ) {
        Prime31.EtceteraAndroidManager.alertCancelledEvent -= EtceteraAlertCancelled;
        Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraButtonClicked;
        OnClick();
        systemDialogVisible = false;
    }
}
