/*
 * Runs an account-linking dialog as three panels: choosing a device, generating a code, and
 * entering a code. dialogState records which panel is visible. Each Show method switches the panel
 * containers and sets that state, and Back reads it to return to device selection or, from there,
 * to the settings panel. Generating a code sends a server request, shows the token in groups of
 * four and starts a countdown to its expiry. Entering a code strips the grouping, sends the code,
 * and shows a restart dialog on success or an acknowledgement dialog on failure.
 */
using System;
using System.Collections;
using GarleVel.Utils;
using UnityEngine;

public class DeviceLinkDialog : HUDPrefabItem
{
	[Serializable]
	public class DeviceSelectObjects
	{
		public GameObject container;

		public ELNERO_UILabel tipLabel;

		public ELNERO_UILabel bodyLabel;

		public void SetActive(bool active)
		{
			container.gameObject.SetActive(active);
		}
	}

	[Serializable]
	public class GenerateCodeObjects
	{
		public GameObject container;

		public GameObject progressWheelContainer;

		public UISprite movingWedge;

		public ELNERO_UILabel expireyLabel;

		public GameObject codeContainer;

		public ELNERO_UILabel codeLabel;

		public ELNERO_UILabel bodyLabel;

		public ELNERO_UILabel tipLabel;

		public float animLength = 0.25f;

		public void SetActive(bool active)
		{
			container.SetActive(active);
		}
	}

	[Serializable]
	public class EnterCodeObjects
	{
		public GameObject container;

		public UIInput codeInputBox;

		public ELNERO_UIButton submitButton;

		public void SetActive(bool active)
		{
			container.SetActive(active);
		}
	}

	public enum DialogState
	{
		DEVICE_SELECT = 0,
		GENERATE_CODE = 1,
		ENTER_CODE = 2
	}

	/// <summary>
	/// Starts as DEVICE_SELECT until a Show method sets it. Back relies on it matching the visible
	/// panel.
	/// </summary>
	private DialogState dialogState;

	public DeviceSelectObjects deviceSelectObjects;

	public GenerateCodeObjects generateCodeObjects;

	/// <summary>
	/// Time of the last wheel step; 0 means no step has been timed yet.
	/// </summary>
	private float lastRotation;

	public EnterCodeObjects enterCodeObjects;

	public string tipColor = "color.heading.yellow";

	public string timeColor = "color.text.beige";

	private DateTime codeExpireTime;

	/// <summary>
	/// The running countdown, kept so a new code can stop the old one before starting its own.
	/// </summary>
	private IEnumerator expireRoutine;

	/// <summary>
	/// One WaitForSeconds is reused for every countdown tick instead of a new one each second.
	/// </summary>
	private WaitForSeconds waitFor1Secs = new WaitForSeconds(1f);

	private void Start()
	{
		SetupCodeInputField();
	}

	public override void Show()
	{
		base.Show();
		// Every opening of the dialog starts on the device choice.
		ShowDeviceSelect();
	}

	public void Back()
	{
		switch (dialogState)
		{
		case DialogState.DEVICE_SELECT:
		{
			// From the first panel, Back leaves the dialog by swapping it for settings in the
			// parent HUD manager. Without such a parent, nothing happens.
			RealmViewHUDManager componentInParents = GameObjectExtensions.GetComponentInParents<RealmViewHUDManager>(base.gameObject);
			if (componentInParents != null)
			{
				componentInParents.Swap(RealmViewHUDManager.Panels.DeviceLinkDialog, RealmViewHUDManager.Panels.Settings);
			}
			break;
		}
		case DialogState.GENERATE_CODE:
			ShowDeviceSelect();
			break;
		case DialogState.ENTER_CODE:
			ShowDeviceSelect();
			break;
		}
	}

	private string GetLabelMarkup(string colorCode)
	{
		return Singleton<LabelTextStyles>.Instance.GetColorStyle(colorCode).GetNGUIColorMarkup();
	}

	private void Update()
	{
		UpdateProgressWheel();
	}

	public void ShowDeviceSelect()
	{
		dialogState = DialogState.DEVICE_SELECT;
		enterCodeObjects.SetActive(false);
		generateCodeObjects.SetActive(false);
		deviceSelectObjects.SetActive(true);
		string text = "{0}TIP:{1} If you're attempting to link multiple iOS devices, you can also login to your Game Center account on your new device and then start the game.";
		// Either form of the text takes the color markup as {0} and '[-]', which ends the color,
		// as {1}.
		text = LanguageManager.TryAndGetLocString("popup.linkDevices.intro.tip.gameCenter", text);
		deviceSelectObjects.tipLabel.text = string.Format(text, GetLabelMarkup(tipColor), "[-]");
		deviceSelectObjects.bodyLabel.text = string.Format(Localization.Get("popup.linkDevices.intro.body"), GetLabelMarkup(tipColor), "[-]", GetLabelMarkup(tipColor), "[-]");
	}

	public void ShowGenerateCode()
	{
		dialogState = DialogState.GENERATE_CODE;
		deviceSelectObjects.SetActive(false);
		enterCodeObjects.SetActive(false);
		generateCodeObjects.SetActive(true);
		generateCodeObjects.bodyLabel.text = Localization.Get("popup.linkDevices.generateCode.inprogress");
		// Until the server answers, only the progress wheel shows, while the code and the expiry
		// label stay hidden.
		generateCodeObjects.codeContainer.SetActive(false);
		generateCodeObjects.expireyLabel.gameObject.SetActive(false);
		generateCodeObjects.progressWheelContainer.SetActive(true);
		generateCodeObjects.tipLabel.text = string.Format(Localization.Get("popup.linkDevices.generateCode.tip"), GetLabelMarkup(tipColor), "[-]");
		StartCoroutine(DoGenerateCode());
	}

	private void UpdateProgressWheel()
	{
		// The first call only records the time. After that, the wedge turns by -45 degrees once
		// more than animLength seconds have passed since the last step. With the default 0.25 s, a
		// full turn of eight steps takes about two seconds.
		if (lastRotation == 0f)
		{
			lastRotation = Time.time;
		}
		else if (Time.time - lastRotation > generateCodeObjects.animLength)
		{
			generateCodeObjects.movingWedge.transform.Rotate(0f, 0f, -45f);
			lastRotation = Time.time;
		}
	}

	private IEnumerator UpdateExpireTimeLabel()
	{
		// Starting at 0 makes the loop body run at least once. Each pass recomputes the remaining
		// seconds from server time. The pass where the value drops below zero still writes the
		// label, and about a second later the expired text replaces it.
		int expireSeconds = 0;
		while (expireSeconds >= 0)
		{
			expireSeconds = (int)(codeExpireTime - ServerTime.ServerNow).TotalSeconds;
			generateCodeObjects.expireyLabel.text = string.Format(Localization.Get("popup.linkDevices.generateCode.expiresIn"), GetLabelMarkup(timeColor), TimeUtils.TimeDurationToString(expireSeconds), "[-]");
			yield return waitFor1Secs;
		}
		generateCodeObjects.expireyLabel.text = Localization.Get("popup.linkDevices.generateCode.expired");
	}

	private IEnumerator DoGenerateCode()
	{
		// The using block disposes the request once the coroutine runs past the block.
		using (GenerateAcctLinkTokenRequest accLink = new GenerateAcctLinkTokenRequest())
		{
			accLink.SendToServer();
			// Checked once per frame until the request reports that it is complete.
			while (!accLink.IsComplete)
			{
				yield return null;
			}
			// A missing response counts as failure, the same as success being false.
			bool success = accLink.response != null && accLink.response.success;
			if (success)
			{
				// The token is shown upper-cased in groups of four, so 'abcdefghij' appears as
				// 'ABCD EFGH IJ'.
				string code = Pretty(accLink.response.token);
				codeExpireTime = ServerTime.ParseServerTime(accLink.response.expiryMS);
				generateCodeObjects.codeLabel.text = code;
				generateCodeObjects.bodyLabel.text = Localization.Get("popup.linkDevices.generateCode.body");
				generateCodeObjects.progressWheelContainer.gameObject.SetActive(false);
				generateCodeObjects.codeContainer.SetActive(true);
				generateCodeObjects.expireyLabel.gameObject.SetActive(true);
				// Stops any countdown from an earlier code so only one countdown updates the
				// label.
				if (expireRoutine != null)
				{
					StopCoroutine(expireRoutine);
				}
				StartCoroutine(expireRoutine = UpdateExpireTimeLabel());
			}
			else
			{
				StartCoroutine(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(Localization.Get("popup.linkDevices.generateCode.error.title"), Localization.Get("popup.linkDevices.generateCode.error.msg"), Localization.Get("popup.linkDevices.generateCode.error.button")));
				// The state is still GENERATE_CODE here, so Back returns to device selection.
				Back();
			}
		}
	}

	public void ShowEnterCode()
	{
		dialogState = DialogState.ENTER_CODE;
		deviceSelectObjects.SetActive(false);
		generateCodeObjects.SetActive(false);
		enterCodeObjects.SetActive(true);
		enterCodeObjects.codeInputBox.value = string.Empty;
		// Submit stays disabled until ValidateInput sees text that is not blank.
		enterCodeObjects.submitButton.isEnabled = false;
		enterCodeObjects.codeInputBox.isSelected = true;
	}

	public void SubmitCode()
	{
		StartCoroutine(DoSubmitCode());
	}

	private IEnumerator DoSubmitCode()
	{
		// Raw normalizes the typed code before it is sent, undoing the grouping and upper case
		// that Pretty adds.
		using (AccountSwitchRequest accLink = new AccountSwitchRequest(Raw(enterCodeObjects.codeInputBox.value)))
		{
			accLink.SendToServer();
			// An in-progress dialog covers the wait and is hidden before any result dialog
			// appears.
			Singleton<ErrorSystemManager>.Instance.ShowInProgressDialog(Localization.Get("popup.linkDevices.enterCode.wait.title"), Localization.Get("popup.linkDevices.enterCode.wait.msg"));
			while (!accLink.IsComplete)
			{
				yield return null;
			}
			Singleton<ErrorSystemManager>.Instance.HideInProgressDialog();
			bool success = accLink.response != null && accLink.response.success;
			// Success asks for a restart. A failure with error code 129 gets the already-linked
			// messages. Any other failure, including one with no error, gets the generic failure
			// messages.
			if (success)
			{
				Singleton<ErrorSystemManager>.Instance.ShowRestartDialog(Localization.Get("popup.linkDevices.enterCode.success.title"), Localization.Get("popup.linkDevices.enterCode.success.msg"), Localization.Get("popup.linkDevices.enterCode.success.button"));
			}
			else if (accLink.error != null && accLink.error.errorCode == 129)
			{
				StartCoroutine(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(Localization.Get("popup.linkDevices.enterCode.alreadyLinkedError.title"), Localization.Get("popup.linkDevices.enterCode.alreadyLinkedError.msg"), Localization.Get("popup.linkDevices.enterCode.alreadyLinkedError.button")));
			}
			else
			{
				StartCoroutine(Singleton<ErrorSystemManager>.Instance.ShowAcknowledgementDialog(Localization.Get("popup.linkDevices.enterCode.fail.title"), Localization.Get("popup.linkDevices.enterCode.fail.msg"), Localization.Get("popup.linkDevices.enterCode.fail.button")));
			}
		}
	}

	private void SetupCodeInputField()
	{
		// Set replaces any earlier delegates, so both typing and submitting check again whether
		// submit may be enabled.
		EventDelegate.Set(enterCodeObjects.codeInputBox.onChange, ValidateInput);
		EventDelegate.Set(enterCodeObjects.codeInputBox.onSubmit, ValidateInput);
	}

	public void ValidateInput()
	{
		// Input made only of whitespace counts as empty.
		enterCodeObjects.submitButton.isEnabled = !string.IsNullOrEmpty(enterCodeObjects.codeInputBox.value.Trim());
	}

	public string Pretty(string raw)
	{
		string text = string.Empty;
		// Steps through four characters at a time; the last group takes whatever is left, and the
		// final Trim drops the trailing space.
		for (int i = 0; i < raw.Length; i += 4)
		{
			text = text + raw.Substring(i, Math.Min(4, raw.Length - i)) + " ";
		}
		return text.Trim().ToUpper();
	}

	public string Raw(string pretty)
	{
		// Reverses Pretty, so 'ABCD EFGH IJ' gives 'abcdefghij'. Every space is removed, not just
		// the ones used for grouping.
		return pretty.Replace(" ", string.Empty).Trim().ToLower();
	}
}
