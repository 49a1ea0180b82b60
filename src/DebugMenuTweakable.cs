/*
 * One row of the debug menu. ValueChanged parses the row's input according to the field's type and
 * writes it back into the target object through reflection.
 */
using System;
using UnityEngine;

public class DebugMenuTweakable : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel nameLabel;

	public ELNERO_UILabel valueLabel;

	public UIToggle checkbox;

	public DebugType field;

	public void ValueChanged()
	{
		DebugEditableField debugEditableField = field as DebugEditableField;
		if (debugEditableField == null)
		{
			// Only editable fields can be written, so other entries, such as plain type entries,
			// are ignored.
			return;
		}
		Type fieldType = debugEditableField.field.FieldType;
		if (fieldType == typeof(float))
		{
			float result;
			// Text that fails to parse leaves the field unchanged and logs nothing.
			if (float.TryParse(valueLabel.text, out result))
			{
				Debug.Log("Setting " + debugEditableField.field.Name + " to " + result);
				debugEditableField.field.SetValue(debugEditableField.target, result);
			}
		}
		else if (fieldType == typeof(double))
		{
			double result2;
			if (double.TryParse(valueLabel.text, out result2))
			{
				Debug.Log("Setting " + debugEditableField.field.Name + " to " + result2);
				debugEditableField.field.SetValue(debugEditableField.target, result2);
			}
		}
		else if (fieldType == typeof(int))
		{
			int result3;
			if (int.TryParse(valueLabel.text, out result3))
			{
				Debug.Log("Setting " + debugEditableField.field.Name + " to " + result3);
				debugEditableField.field.SetValue(debugEditableField.target, result3);
			}
		}
		else if (fieldType == typeof(bool))
		{
			// Booleans come from the checkbox, not from the label text.
			bool flag = checkbox.value;
			Debug.Log("Setting " + debugEditableField.field.Name + " to " + flag);
			debugEditableField.field.SetValue(debugEditableField.target, flag);
		}
	}
}
