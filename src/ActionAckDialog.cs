/*
 * Shows a one-button acknowledgement either as this NGUI object or as a native Android alert,
 * picked in Init, and runs the stored callback when the button is pressed. Init must run before
 * Show, since Show reads the labels and the mode Init set.
 */
using UnityEngine;

public class ActionAckDialog : ELNERO_MonoBehaviour {

    public ELNERO_UILabel titleLabel;
    public ELNERO_UILabel bodyLabel;
    public ELNERO_UILabel buttonLabel;

    private AckButtonClicked callback;
    private bool useSystemDialog;
    private bool systemDialogVisible;

    public void Init(string title, string bodyTxt, string buttonTxt, AckButtonClicked callback, bool useSystemDialog = false) {
        titleLabel.text = title;
        bodyLabel.text = bodyTxt;
        buttonLabel.text = buttonTxt;
        this.callback = callback;
        this.useSystemDialog = useSystemDialog;
    }

    /// <summary>
    /// Only tracks the native alert; the NGUI path never sets this flag.
    /// </summary>
    public bool IsVisible() {
        return systemDialogVisible;
    }

    public void Show() {
        if (useSystemDialog) {
            Prime31.EtceteraAndroidManager.alertButtonClickedEvent += EtceteraButtonClicked;
            systemDialogVisible = true;
            Prime31.EtceteraAndroid.showAlert(titleLabel.text, bodyLabel.text, buttonLabel.text);
            
        } else {
            NGUITools.SetActive(this.gameObject, true);
        }
    }

    /// <summary>
    /// Unsubscribes first so one alert raises the callback once; the flag clears only after the
    /// callback returns.
    /// </summary>
    private void EtceteraButtonClicked( string button )
    {
      Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraButtonClicked;

      OnClick();
      systemDialogVisible = false;
    }

  public void OnClick() {
        if (!useSystemDialog) {
            NGUITools.SetActive(this.gameObject, false);
        }
        if (this.callback != null) {
            this.callback();
        }
    }
  
}
