using UnityEngine;
using GarleVel.Utils;

public class PurchaseFailureDialog : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel titleLabel;
	public ELNERO_UILabel bodyLabel;
	public ELNERO_UILabel buttonLabel;
	
	Purchase purchase;
	DialogDismissed callback;
	
	bool systemDialogVisible;

	public void Init(string title, string bodyTxt, string buttonText, Purchase badPurchase, DialogDismissed callback)
	{
		titleLabel.text = title;
		bodyLabel.text = bodyTxt;
		buttonLabel.text = buttonText;
		
		
		purchase = badPurchase;
		this.callback = callback;
	}
	
	public void OnClick()
	{
		bool validTransaction = purchase.transaction != null;

		string title = string.Format("Tiny Realms - Purchase Error{0}{1}", 
		                              validTransaction ? ": " : string.Empty,
		                              validTransaction ? purchase.transaction.transactionIdentifier : string.Empty);
		
		AttributeMap attrMap = new AttributeMap();
		attrMap["purchase"] = purchase.Encode();
		
		StartCoroutine(MailHelper.PromptForIssueEmail(title, null, attrMap, OnMailComposerFinishedEvent));
	}

	public void OnMailComposerFinishedEvent()
	{
		if(gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
			if(callback != null) { callback(); }
		}
	}

	public void Show()
	{
#if UNITY_ANDROID
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent += EtceteraButtonClicked;

		systemDialogVisible = true;
		Prime31.EtceteraAndroid.showAlert(titleLabel.text, bodyLabel.text, buttonLabel.text);
#endif
	}
	
	public bool IsVisible() { return systemDialogVisible; }

#if UNITY_ANDROID
	void EtceteraButtonClicked(string button)
	{
		Prime31.EtceteraAndroidManager.alertButtonClickedEvent -= EtceteraButtonClicked;

		OnClick();
		systemDialogVisible = false;
	}
#endif
}
