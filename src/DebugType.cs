/*
 * Base entry of the debug menu, which names a type with indentation. Subclasses override Name and
 * SetupLabel.
 */
using System;

public class DebugType
{
	public Type type;

	protected int indentLevel;

	public virtual string Name
	{
		get
		{
			return ToString();
		}
	}

	public DebugType(Type t, int indent)
	{
		type = t;
		indentLevel = indent;
	}

	public override string ToString()
	{
		return Indent(indentLevel) + CamelNameToWords(type.Name);
	}

	public virtual void SetupLabel(DebugMenuTweakable item)
	{
		item.field = this;
		item.nameLabel.text = Name;
		item.valueLabel.text = string.Empty;
	}

	/// <summary>
	/// Capitalizes the first letter and puts a space before every later capital, so 'attackRate'
	/// becomes 'Attack Rate'. An empty name gives an empty string.
	/// </summary>
	protected string CamelNameToWords(string camelName)
	{
		string text = string.Empty;
		int i = 0;
		int length = camelName.Length;
		for (; i < length; i++)
		{
			char c = camelName[i];
			if (i == 0)
			{
				text += camelName.Substring(0, 1).ToUpper();
				continue;
			}
			if (char.IsUpper(c))
			{
				text += " ";
			}
			text += c;
		}
		return text;
	}

	protected string Indent(int level)
	{
		// Four spaces per level, so level 2 gives eight.
		return string.Empty.PadLeft(level * 4);
	}
}
