using System;
using UnityEngine;

/// <summary>
/// The confirm (Yes) or cancel (No) button floating over a building being placed. Both are clones
/// of one prototype; Type picks which art layer shows. A disabled button is greyed out and its
/// Click is not fired.
/// </summary>
public class HUDYesNoPopup : HUDPopup
{
	public enum HUDYesNoPopupType
	{
		Yes,
		No
	}

	public GameObject yesLayer;
	public GameObject noLayer;
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	public float pressedScale = 0.9f;

	public event EventHandler Click;

	private HUDYesNoPopupType type;
	private bool isEnabled = true;

	public HUDYesNoPopupType Type
	{
		get { return type; }
		set {
			type = value;
			if (yesLayer != null) {
				yesLayer.SetActive(type == HUDYesNoPopupType.Yes);
			}
			if (noLayer != null) {
				noLayer.SetActive(type == HUDYesNoPopupType.No);
			}
		}
	}

	public bool IsEnabled
	{
		get { return isEnabled; }
		set {
			isEnabled = value;
			tk2dBaseSprite[] sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
			for (int i = 0; i < sprites.Length; i++) {
				sprites[i].color = isEnabled ? Color.white : disabledColor;
			}
			if (!isEnabled) {
				OnPress(false);
			}
		}
	}

	/// <summary>
	/// Shrinks the button a little while it is held down.
	/// </summary>
	public void OnPress(bool pressed)
	{
		GameObject layer = type == HUDYesNoPopupType.Yes ? yesLayer : noLayer;
		if (layer != null) {
			layer.transform.localScale = pressed ? new Vector3(pressedScale, pressedScale, 1f) : Vector3.one;
		}
	}

	public void FireClick()
	{
		if (isEnabled && Click != null) {
			Click(this, EventArgs.Empty);
		}
	}
}
