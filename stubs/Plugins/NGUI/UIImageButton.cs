// NGUI stand-in: UIImageButton swaps its target sprite between normal, hover, pressed and disabled sprite names.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite = "";
	public string hoverSprite = "";
	public string pressedSprite = "";
	public string disabledSprite = "";
	public bool pixelSnap = true;

	/// <summary>Enabled means its collider (if any) is on; changing it shows the normal or disabled sprite.</summary>
	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return col != null ? col.enabled : enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) {
				if (col.enabled == value) return;
				col.enabled = value;
			} else {
				enabled = value;
			}
			UpdateImage();
		}
	}

	void OnEnable()
	{
		if (target == null) target = GetComponentInChildren<UISprite>();
		UpdateImage();
	}

	void UpdateImage()
	{
		if (target == null) return;
		SetSprite(isEnabled ? normalSprite : disabledSprite);
	}

	void OnHover(bool isOver)
	{
		if (isEnabled && target != null) SetSprite(isOver ? hoverSprite : normalSprite);
	}

	void OnPress(bool pressed)
	{
		if (pressed) {
			SetSprite(pressedSprite);
		} else {
			UpdateImage();
		}
	}

	void SetSprite(string sprite)
	{
		if (target == null || string.IsNullOrEmpty(sprite)) return;
		target.spriteName = sprite;
		if (pixelSnap) target.MakePixelPerfect();
	}
}
