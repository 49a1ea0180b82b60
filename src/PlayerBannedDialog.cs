/*
 * Holds the localized ban title, message and report label, and shows them as a native Android
 * alert through Prime31 Etcetera. Pressing the alert's button unsubscribes the handler, opens the
 * appeal email prompt and clears the visible flag.
 */
using UnityEngine;

public class PlayerBannedDialog : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel TitleLabel;
	public ELNERO_UILabel MessageLabel;
	public ELNERO_UILabel ReportBtnLabel;
	public ELNERO_UIButton ReportBtn;

	private bool systemDialogVisible = false;
	private const string TitleText = "errdialog.playerbanned.title";
	private const string MessageText = "errdialog.playerbanned.msg";
	private const string ReportBtnText = "errdialog.playerbanned.button";
	
	/// <summary>
	/// Must run before Show, because Show reads the label texts set here.
	/// </summary>
	public void Init()
	{
		this.TitleLabel.text = Localization.Get(TitleText);
		this.MessageLabel.text = Localization.Get(MessageText);
		this.ReportBtnLabel.text = Localization.Get(ReportBtnText);
	}

	public bool IsVisible()
	{
		return systemDialogVisible;
	}

	/// <summary>
	/// Disables the report button, if one is assigned, before opening the email prompt with a fixed
	/// subject.
	/// </summary>
	public void OnClickReport()
	{
		if(ReportBtn != null)
		{
			this.ReportBtn.isEnabled = false;
		}
		StartCoroutine(MailHelper.PromptForIssueEmail("Account Suspension Appeal", null, null, null));
	}

	/// <summary>
	/// Each call adds one click subscription, and only EtceteraButtonClicked removes it.
	/// </summary>
	public void Show()
	{
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent += EtceteraButtonClicked;
		systemDialogVisible = true;
		Prime31.EtceteraAndroid.showAlert(TitleLabel.text,
			MessageLabel.text,
			ReportBtnLabel.text);
	}
	
	private void EtceteraButtonClicked(string button)
	{
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraButtonClicked;
		OnClickReport();
		systemDialogVisible = false;
	}
}
