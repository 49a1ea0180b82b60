// NGUI stand-in: UILocalize puts the localized text of its key on the label (or sprite name) of its object.
using System.Collections.Generic;
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	public string key = "";

	static readonly List<UILocalize> mActive = new List<UILocalize>();
	bool mStarted = false;

	public string value
	{
		set
		{
			if (string.IsNullOrEmpty(value)) return;
			UIWidget w = GetComponent<UIWidget>();
			UILabel lbl = w as UILabel;
			UISprite sp = w as UISprite;
			// A label that belongs to a UIInput gets its text set here; NGUI sets that input's
			// default text instead.
			if (lbl != null) {
				lbl.text = value;
			} else if (sp != null) {
				sp.spriteName = value;
				sp.MakePixelPerfect();
			}
		}
	}

	void OnEnable()
	{
		if (!mActive.Contains(this)) mActive.Add(this);
		if (mStarted) OnLocalize();
	}

	void OnDisable() { mActive.Remove(this); }

	void Start()
	{
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize()
	{
		if (string.IsNullOrEmpty(key)) {
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}

	internal static void RelocalizeAll()
	{
		UILocalize[] list = mActive.ToArray();
		for (int i = 0; i < list.Length; ++i) {
			if (list[i] != null && list[i].mStarted) list[i].OnLocalize();
		}
	}
}
