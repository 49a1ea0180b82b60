/*
 * Wraps one field of a target object, reached through reflection, as an entry in the debug
 * tweakables menu, and sets up its row for editing.
 */
using System;
using System.Reflection;

public class DebugEditableField : DebugType
{
	public FieldInfo field;

	public object target;

	public override string Name
	{
		get
		{
			return Indent(indentLevel) + CamelNameToWords(field.Name);
		}
	}

	public object Value
	{
		get
		{
			// Read on every access, so the row always shows the field's current value.
			return field.GetValue(target);
		}
	}

	public DebugEditableField(FieldInfo fi, object t, int indent)
		: base(fi.GetType(), indent)
	{
		field = fi;
		target = t;
	}

	public override void SetupLabel(DebugMenuTweakable item)
	{
		base.SetupLabel(item);
		item.valueLabel.text = Value.ToString();
		Type fieldType = field.FieldType;
		// Float, int and double fields get a text input that validates while typing and calls the
		// row's ValueChanged on submit. Bool fields swap the label for a checkbox. Other types
		// stay a read-only label.
		if (fieldType.IsPrimitive)
		{
			if (fieldType == typeof(float) || fieldType == typeof(int) || fieldType == typeof(double))
			{
				// Reuses a UIInput that is already on the label, if there is one.
				UIInput uIInput = NGUITools.AddMissingComponent<UIInput>(item.valueLabel.gameObject);
				if (uIInput != null)
				{
					uIInput.characterLimit = 10;
					uIInput.label = item.valueLabel;
					uIInput.value = Value.ToString();
					EventDelegate.Add(uIInput.onSubmit, item.ValueChanged);
					switch (fieldType.ToString())
					{
					case "System.Single":
					case "System.Double":
						uIInput.validation = UIInput.Validation.Float;
						break;
					case "System.Int32":
						uIInput.validation = UIInput.Validation.Integer;
						break;
					}
				}
			}
			else if (fieldType == typeof(bool))
			{
				item.valueLabel.gameObject.SetActive(false);
				item.checkbox.gameObject.SetActive(true);
				item.checkbox.value = (bool)field.GetValue(target);
			}
		}
	}

	public override string ToString()
	{
		return Name + " : " + Value;
	}
}
