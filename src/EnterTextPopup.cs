/*
 * Popup with one text field. Every change or submit strips profanity, updates the
 * remaining-character counter and enables OK only when the trimmed text is non-empty.
 */
using UnityEngine;
using GarleVel.Utils;

public class EnterTextPopup : SpecialPopupDialogBox 
{
	public UIInput messageInput;		// Contains information from the message input field
	
	public ELNERO_UILabel remainingCharCount;	// how many chars are left
	
	public ELNERO_UIButton okButton;
	
	protected override void Awake()
	{
		base.Awake();
		
		EventDelegate.Set(this.messageInput.onChange, ValidateInput);
		EventDelegate.Set(this.messageInput.onSubmit, this.ValidateInput);
	}
	
	public override void Show ()
	{
		base.Show ();
		
		RefreshOkButton();
		
		messageInput.isSelected = true;
	}
	
	public void ValidateInput()
	{
		// The filtered text is written back first so that the count and OK check below see the
		// cleaned value.
		messageInput.value = LanguageManager.Instance.RemoveProfanity(messageInput.value);
		
		int remaining = messageInput.characterLimit - messageInput.value.Length;
		
		remainingCharCount.text = remaining.ToString();
		
		RefreshOkButton();
	}
	
	void RefreshOkButton()
	{
		okButton.isEnabled = !string.IsNullOrEmpty(messageInput.value.Trim());
	}
	
	/// <summary>
	/// Returns the text trimmed the same way RefreshOkButton tests it.
	/// </summary>
	public string GetText()
	{
		return messageInput.value.Trim();
	}
}
