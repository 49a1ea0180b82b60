using System;
using UnityEngine;

using GarleVel.Utils;

/// <summary>
/// Download failure prompt offering retry or an issue report. It can be drawn with NGUI or as a
/// native Android alert.
/// </summary>
public class DownloadFailedDialog : ELNERO_MonoBehaviour {
    const string TitleText = "errdialog.downloadfail.title";
    const string MessageText = "errdialog.downloadfail.msg";
    const string RetryBtnText = "errdialog.downloadfail.retry";
    const string ReportBtnText = "errdialog.downloadfail.report";

    public ELNERO_UILabel TitleLabel;
    public ELNERO_UILabel MessageLabel;
    public ELNERO_UILabel RetryBtnLabel;
    public ELNERO_UILabel ReportBtnLabel;
    Action OnRetry;
    Action OnReport;

    public String failureContext = null;
    public String failureErrorMessage = null;

    private bool useSystemDialog;

    /// <summary>
    /// Default setup: retry restarts the game, report emails an issue, and the native alert is
    /// used.
    /// </summary>
    public void Init() {
        Init(Localization.Get(TitleText), Localization.Get(MessageText), Localization.Get(RetryBtnText), Localization.Get(ReportBtnText),
            SceneManager.Instance.RestartGame, DefaultReportAction, true);
    }
    
    /// <summary>
    /// Initializes the dialog with a custom title, message, and buttons.
    /// </summary>
    /// <param name="title">Title.</param>
    /// <param name="message">Message.</param>
    /// <param name="retryText">The text to display in the retry button.</param>
    /// <param name="reportText">The text to display in the report button.</param>
    /// <param name="onRetry">What happens when they click the retry button.</param>
    /// <param name="onReport">What happens when they click the report button.</param>
    public void Init(string title, string message, string retryText, string reportText, 
        Action onRetry, Action onReport, bool useSystemDialog = false) {
        this.TitleLabel.text = title;
        this.MessageLabel.text = message;
        this.RetryBtnLabel.text = retryText;
        this.ReportBtnLabel.text = reportText;
        this.OnRetry = onRetry;
        this.OnReport = onReport;
        // The failure details are cleared here, so callers must set them after Init.
        this.failureContext = null;
        this.failureErrorMessage = null;
        this.useSystemDialog = useSystemDialog;
    }

    /// <summary>
    /// Close this dialog and perform the retry action.
    /// </summary>
    public void OnClickRetry() {
        gameObject.SetActive(false);
        if (OnRetry != null) OnRetry();
    }

    /// <summary>
    /// Close this dialog and perform the report action.
    /// </summary>
    public void OnClickReport() {
        gameObject.SetActive(false);
        if (OnReport != null) OnReport();
    }

    /// <summary>
    /// Try to email the developers about this issue, close the dialog and retry.
    /// </summary>
    private void DefaultReportAction() {
        var metadata = new AttributeMap();
        if (!String.IsNullOrEmpty(failureContext))
            metadata["failContext"] = failureContext;
        if (!String.IsNullOrEmpty(failureErrorMessage))
            metadata["failMessage"] = failureErrorMessage;
        ErrorSystemManager.Instance.StartCoroutine(MailHelper.PromptForIssueEmail("Tiny Realms Issue Report", null, metadata, OnClickRetry));
    }

    /// <summary>
    /// The native alert path subscribes once per Show and unsubscribes on the first button event.
    /// </summary>
    public void Show() {
        if (useSystemDialog) {
            Prime31.EtceteraAndroidManager.alertButtonClickedEvent += EtceteraButtonClicked;
            systemDialogVisible = true;
            Prime31.EtceteraAndroid.showAlert(TitleLabel.text, MessageLabel.text, RetryBtnLabel.text, ReportBtnLabel.text);
        } else {
            NGUITools.SetActive(gameObject, true);
        }
    }

    bool systemDialogVisible;
    /// <summary>
    /// This only tracks the native alert. The NGUI path never sets it.
    /// </summary>
    public bool IsVisible() {
        return systemDialogVisible;
    }

    private void EtceteraButtonClicked( string button ) {
        Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraButtonClicked;
        // The native alert reports the clicked button's text, so the action is matched by its
        // label. Identical labels always resolve to retry.
        if (String.Equals(button, RetryBtnLabel.text, StringComparison.OrdinalIgnoreCase)) {
            OnClickRetry();
        } else if (String.Equals(button, ReportBtnLabel.text, StringComparison.OrdinalIgnoreCase)) {
            OnClickReport();
        }
        systemDialogVisible = false;
    }
}
