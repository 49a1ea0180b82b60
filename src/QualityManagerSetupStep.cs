/*
 * Initializes the quality manager if needed. When the device level is Unsupported, it reports that
 * to BI and shows a native Android alert with a localized title, message and button, falling back
 * to English defaults. The coroutine waits frame by frame until the alert is clicked or cancelled,
 * unhooks its handlers and completes. UnsupportedPopupShown is static, so the alert appears at
 * most once per process, even if the step is recreated after a Reset.
 */
using System.Collections;
using Prime31;

public class QualityManagerSetupStep : LoadStep
{
    private const string TITLE_KEY = "errdialog.unsupported.title";
    private const string MESSAGE_KEY = "errdialog.unsupported.msg";
    private const string CONTINUE_KEY = "errdialog.continue.button";

    private static bool UnsupportedPopupShown = false;

    private bool dialogclosed = true;    // Set to true because this is a hack for the load sequence not calling the basic init.  Keep checking for errors.

    public QualityManagerSetupStep() { }

    protected override IEnumerator runInitialization()
    {
        // Init runs only when the singleton does not exist yet.
        if (!QualityManager.Exists())
        {
            QualityManager.Instance.Init();
        }

        if (QualityManager.Level == QualityManager.QualityLevel.Unsupported && !UnsupportedPopupShown )
        {
            string title = LanguageManager.TryAndGetLocString(TITLE_KEY, "Unsupported Device");
            string msg = LanguageManager.TryAndGetLocString(MESSAGE_KEY, "This device is unsupported, continue at your own risk");
            string btn = LanguageManager.TryAndGetLocString(CONTINUE_KEY, "Continue");
            // Cleared just before the alert, so the wait loop below blocks until one of the two
            // handlers sets it back to true.
            dialogclosed = false;

            BIManager.Instance.SendDeviceUnsupportedEvent();
            EtceteraAndroidManager.alertButtonClickedEvent += EtceteraBtnClicked;      // Required to show the modal dialog
            EtceteraAndroidManager.alertCancelledEvent += EtceteraBtnCancelled;
            EtceteraAndroid.showAlert(title, msg, btn);

            while (!dialogclosed)
            {
                   yield return null;
                }
            EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraBtnClicked;
            EtceteraAndroidManager.alertCancelledEvent -= EtceteraBtnCancelled;

            UnsupportedPopupShown = true; 
        }
        Status = StepStatus.COMPLETE;
        yield return null;
    }

    private void EtceteraBtnCancelled()
    {
        dialogclosed = true;
    }

    private void EtceteraBtnClicked(string s)
    {
        dialogclosed = true;
    }

    private void DialogClosed(object sender, PopUpDialogBox.PopUpDialogEventArgs e )
        {
        dialogclosed = true;
        }

    public override bool IsReadyToStart()
    {
        return true;
    }
}
