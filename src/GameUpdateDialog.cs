/*
 * Sets up an update prompt that shows either a single update button, when the update is required,
 * or a skip and update pair, and routes clicks to opening an external page or to dismissing the
 * dialog. Skipping hides the dialog, re-enables the game server connection and then runs the
 * optional callback passed to Init. A separate handler maps an alert's button title back to the
 * same two actions by comparing it, case-insensitively, with the label texts, so Init must have
 * set those texts before an alert click arrives.
 */
using UnityEngine;

public class GameUpdateDialog : ELNERO_MonoBehaviour 
{
    public ELNERO_UILabel titleLabel;
    public ELNERO_UILabel bodyLabel;
    public ELNERO_UILabel soloUpdateButtonLabel;
    public ELNERO_UILabel skipButtonLabel;
    public ELNERO_UILabel updateButtonLabel;

    /// <summary>
    /// Set by Init and may be null, in which case skipping only hides the dialog and re-enables the
    /// server.
    /// </summary>
    private SkipButtonClick skipCallback;
    private bool updateRequired;

    public void Init(string title, string bodyTxt, string updButtonTxt, string skipButtonTxt, bool updateRequired, SkipButtonClick callback)
    {
        skipCallback = callback;
        
        titleLabel.text = title;
        
        bodyLabel.text = bodyTxt;

        // Each label's parent object is toggled, so the whole button is shown or hidden, not just
        // its text. Required keeps only the solo button; otherwise the solo button is hidden and
        // the skip and update pair is shown.
        if (updateRequired)
        {
            soloUpdateButtonLabel.text = updButtonTxt;

            soloUpdateButtonLabel.gameObject.transform.parent.gameObject.SetActive(true);
            skipButtonLabel.gameObject.transform.parent.gameObject.SetActive(false);
            updateButtonLabel.gameObject.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            skipButtonLabel.text = skipButtonTxt;
            updateButtonLabel.text = updButtonTxt;

            soloUpdateButtonLabel.gameObject.transform.parent.gameObject.SetActive(false);
            skipButtonLabel.gameObject.transform.parent.gameObject.SetActive(true);
            updateButtonLabel.gameObject.transform.parent.gameObject.SetActive(true);
        }

        this.updateRequired = updateRequired;
    }

    public void OnUpdateClick()
    {
        Application.OpenURL("https://itunes.apple.com/ca/app/tiny-realms/idAPP_STORE_ID");
    }

    public void OnSkipClick()
    {
        gameObject.SetActive(false);

        // Runs before the callback, so code in the callback sees the server already enabled.
        NetworkManager.Instance.GameServer.Enabled = true;
    
        if (skipCallback != null)
        {
            skipCallback();
        }
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
    }

    void EtceteraButtonClicked(string button)
    {
        // Unsubscribes on the first alert press, so each subscription handles exactly one button
        // click.
        Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraButtonClicked;
        // The solo and update labels both lead to the update action; a title matching none of the
        // three labels does nothing.
        if (string.Equals(button, soloUpdateButtonLabel.text, System.StringComparison.OrdinalIgnoreCase) || string.Equals(button,updateButtonLabel.text, System.StringComparison.OrdinalIgnoreCase))
        {
            OnUpdateClick();    
        }
        else if (string.Equals(button, skipButtonLabel.text, System.StringComparison.OrdinalIgnoreCase))
        {
            OnSkipClick();
        }
    }
}
