/*
 * Holds inspector references to a header label, a body label and a widget, and has no behaviour of
 * its own.
 */
using UnityEngine;

public class HelpContent : ELNERO_MonoBehaviour
{
	public ELNERO_UILabel header;
	public ELNERO_UILabel body;
    public UIWidget widget;
}
