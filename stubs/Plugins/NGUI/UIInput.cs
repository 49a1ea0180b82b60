// NGUI stand-in: UIInput, a text field that keeps its value, shows it on its label and runs onChange and onSubmit.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum Validation
	{
		None,
		Integer,
		Float,
		Alphanumeric,
		Username,
		Name,
	}

	public delegate char OnValidate(string text, int charIndex, char addedChar);

	/// <summary>The input whose onChange or onSubmit delegates are running.</summary>
	public static UIInput current;
	/// <summary>The selected input (the one that receives typing).</summary>
	public static UIInput selection;

	public UILabel label;
	public Validation validation = Validation.None;
	public int characterLimit = 0;
	public Color activeTextColor = Color.white;
	public Color caretColor = new Color(1f, 1f, 1f, 0.8f);
	public Color selectionColor = new Color(1f, 223f / 255f, 141f / 255f, 0.5f);
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnValidate onValidate;

	[SerializeField] protected string mValue;
	string mDefaultText = "";

	/// <summary>The text; setting it applies the character limit, shows it on the label and runs onChange when it changed.</summary>
	public string value
	{
		get { return mValue ?? ""; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			if (mValue == v) return;
			mValue = v;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (!value) {
				if (isSelected) {
					selection = null;
					UICamera.selectedObject = null;
				}
			} else {
				UICamera.selectedObject = gameObject;
				selection = this;
			}
		}
	}

	void Start()
	{
		// The label's text at start is the field's default text, shown while the field is empty.
		if (label != null) mDefaultText = label.text;
		UpdateLabel();
	}

	void OnSelect(bool isSelected)
	{
		if (isSelected) {
			selection = this;
		} else if (selection == this) {
			selection = null;
		}
	}

	void OnDisable()
	{
		if (selection == this) selection = null;
	}

	/// <summary>
	/// Adds typed text the way a keyboard would: "\b" erases the last character, each other character passes validation
	/// and the limit, "\n" submits whatever the limit.
	/// </summary>
	public void Insert(string text)
	{
		StringBuilder sb = new StringBuilder(value);
		for (int i = 0; i < text.Length; ++i) {
			char c = text[i];
			if (c == '\n' || c == '\r') {
				value = sb.ToString();
				Submit();
				return;
			}
			if (c == '\b') {
				if (sb.Length > 0) sb.Length--;
				continue;
			}
			if (characterLimit > 0 && sb.Length >= characterLimit) continue;
			if (onValidate != null) {
				c = onValidate(sb.ToString(), sb.Length, c);
			} else if (validation != Validation.None) {
				c = Validate(sb.ToString(), sb.Length, c);
			}
			if (c != 0) sb.Append(c);
		}
		value = sb.ToString();
	}

	/// <summary>Runs the onSubmit delegates with UIInput.current set to this input.</summary>
	public void Submit()
	{
		if (current == null) {
			current = this;
			try {
				EventDelegate.Execute(onSubmit);
			} finally {
				current = null;
			}
		}
	}

	char Validate(string text, int pos, char ch)
	{
		switch (validation) {
			case Validation.Integer:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
				return (char)0;
			case Validation.Float:
				if (ch >= '0' && ch <= '9') return ch;
				if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
				if (ch == '.' && !text.Contains(".")) return ch;
				return (char)0;
		}
		return ch;
	}

	void UpdateLabel()
	{
		if (label != null) label.text = value.Length > 0 ? value : mDefaultText;
	}

	void ExecuteOnChange()
	{
		if (current == null && EventDelegate.IsValid(onChange)) {
			current = this;
			try {
				EventDelegate.Execute(onChange);
			} finally {
				current = null;
			}
		}
	}
}
