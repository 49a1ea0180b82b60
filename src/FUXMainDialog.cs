/*
 * Holds inspector references for the tutorial's main dialog, namely labels, a button, a panel
 * widget and an anchor, plus three preset panel positions.
 */
using UnityEngine;

public class FUXMainDialog : HUDPrefabItem
{
	public ELNERO_UILabel title = null;
	public ELNERO_UILabel text = null;
	public ELNERO_UILabel text2 = null;
	public ELNERO_UIButton button1 = null;
	public UIWidget panelWidget;
	public UIAnchor leftAnchor;
    
	public Vector3 panelTopPos = new Vector3(330, 355, 0);
	public Vector3 panelBotPos = new Vector3(330, 155, 0);
	public Vector3 panelBotRightPos = new Vector3(-330, 155, 0);
}
