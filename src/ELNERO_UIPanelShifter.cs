/*
 * Pages through a list of child panels inside a UIPanel with a swing effect. The outgoing panel
 * hangs on one edge pivot and rotates away, while the incoming one hangs on the opposite edge and
 * rotates into place. Awake measures the panel centre and creates the two edge pivots, and
 * OnEnable shows the first panel. NextPanel and PreviousPanel wrap around, skip panels flagged
 * Skip, set the title from Localization using the panel object's name, and call the OnHide and
 * OnShow callbacks. RefreshArrows hides both buttons when fewer than two panels can be shown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ELNERO_UIPanelShifter : ELNERO_MonoBehaviour
{
	/// <summary>
	/// A page entry. OnShow and OnHide are optional, and Skip leaves the page out of Next, Previous
	/// and RefreshArrows.
	/// </summary>
	[Serializable]
	public class ShiftPanel
	{
		public delegate void PanelActivated();

		public delegate void PanelDeactivated();
	
		public PanelActivated OnShow;
    	public PanelDeactivated OnHide;
    	public GameObject gameObject;
    	public bool Skip;
	}

    public ELNERO_UILabel title;
    public UIPanel target;
    public List<ShiftPanel> panels;
    public float duration = 0.1f;
    public ELNERO_UIButton previousButton;
    public ELNERO_UIButton nextButton;
    private GameObject leftEdge;
    private GameObject rightEdge;
    private Vector3 offset;
    private Vector3 centreTarget;
    private int currentPanel = 0;    
    /// <summary>
    /// The centre is the midpoint of corners 0 and 2. The offset is half the view width on x, so an
    /// 800-wide view gives (400, 0, 0). The edges sit at the left and right x, at centre height.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        Vector2 viewSize = target.GetViewSize();
        Vector3[] localCorners = target.localCorners;
        centreTarget = new Vector3((localCorners[2].x + localCorners[0].x) / 2f, (localCorners[2].y + localCorners[0].y) / 2f);
        Vector3 vector2 = new Vector3(centreTarget.x + viewSize.x, centreTarget.y, 0f);

        offset = (vector2 - centreTarget) / 2f;
        leftEdge = new GameObject("leftEdge");
        leftEdge.transform.parent = target.transform;
        leftEdge.transform.localScale = Vector3.one;
        leftEdge.transform.localPosition = new Vector3(localCorners[0].x, centreTarget.y);
        rightEdge = new GameObject("rightEdge");
        rightEdge.transform.parent = target.transform;
        rightEdge.transform.localScale = Vector3.one;
        rightEdge.transform.localPosition = new Vector3(localCorners[2].x, centreTarget.y);
    }


	/// <summary>
	/// Needs at least one panel. Panel 0 is shown even if Skip is set, and since no previous panel
	/// is passed, only OnShow runs.
	/// </summary>
	private void OnEnable()
    {
        currentPanel = 0;
        for (int i = 0; i < (panels.Count); i++)
		{
			ResetPanel(panels[i].gameObject);
			panels[i].gameObject.SetActive(false);
		}
		panels[currentPanel].gameObject.SetActive(true);
		title.text = Localization.Get((panels[currentPanel]).gameObject.name);
        PanelSwitched(currentPanel);        
    }

    /// <summary>
    /// Steps forward modulo the count until it finds a panel not skipped. With 4 panels, current 3
    /// and panel 0 skipped, it goes 0, then 1. If every other panel is skipped, it stops on the
    /// current one: the transition returns early, but the title update and both OnHide and OnShow
    /// still run for that panel.
    /// </summary>
    public void NextPanel()
    {
        int prevPanel = currentPanel;
        int newPanel = currentPanel;
        do
        {
            newPanel = (newPanel + 1) % (panels.Count);
            if (newPanel == currentPanel)
            {
                break;
            }
        } while (panels[newPanel].Skip);

        GameObject currentPanelGo = panels[currentPanel].gameObject;
        GameObject newPanelGo = panels[newPanel].gameObject;
        // The outgoing panel swings on the left edge to -90°, and the incoming one starts at 90°
        // on the right edge. An offset sign of -1 puts it half a width inward from that edge,
        // which is back at the centre.
        StartTransition(currentPanelGo, newPanelGo, leftEdge, rightEdge, -90f, 90f, -1);
        currentPanel = newPanel;
        title.text = Localization.Get((panels[currentPanel]).gameObject.name);
        PanelSwitched(currentPanel, prevPanel);
    }

    public void PreviousPanel()
    {
        int prevPanel = currentPanel;
        int newPanel = currentPanel;
        do
        {
            // Adding the count keeps the result non-negative, since C#'s % keeps the sign of the
            // left operand: from panel 0 of 4 it gives 3.
            newPanel = (newPanel + (panels.Count) - 1) % (panels.Count);
            if (newPanel == currentPanel)
            {
                break;
            }
        } while (panels[newPanel].Skip);
        GameObject currentPanelGo = panels[currentPanel].gameObject;
        GameObject newPanelGo = panels[newPanel].gameObject;
        // Mirror of NextPanel: the outgoing panel leaves from the right edge, and the incoming one
        // arrives on the left edge at +offset.
        StartTransition(currentPanelGo, newPanelGo, rightEdge, leftEdge, 90f, -90f, 1);
        currentPanel = newPanel;
        title.text = Localization.Get((panels[currentPanel]).gameObject.name);
        PanelSwitched(currentPanel, prevPanel);
    }

    /// <summary>
    /// The currentPanel parameter hides the field. A prevPanel of -1, as passed by OnEnable, skips
    /// OnHide.
    /// </summary>
    private void PanelSwitched(int currentPanel, int prevPanel = -1)
    {
        if (prevPanel >= 0 && prevPanel < panels.Count && panels[prevPanel].OnHide != null)
        {
            panels[prevPanel].OnHide();
        }
            
        if (panels[currentPanel].OnShow != null)
        {
            panels[currentPanel].OnShow();
        }
    }

    /// <summary>
    /// Both panels first go back to the centre under the target, so a tween cut short does not
    /// leave a panel rotated or hanging from an edge. EventDelegate.Set replaces the tween's
    /// earlier finish callbacks, so only the latest outgoing panel is hidden. With ignoreTimeScale
    /// off, the tweens follow Time.timeScale.
    /// </summary>
    private void StartTransition(GameObject cp, GameObject np, GameObject leavingEdge, GameObject arrivingEdge, float leavingEndAngle, float arrivingStartAngle, int offsetSign)
    {
        if (cp == np )
        {
            return;
        }

        ResetPanel(cp);
        ResetPanel(np);
        leavingEdge.transform.localRotation = Quaternion.identity;
        cp.transform.parent = leavingEdge.transform;
        cp.transform.localRotation = Quaternion.identity;
        TweenRotation tw1 = TweenRotation.Begin(leavingEdge, duration, Quaternion.AngleAxis(leavingEndAngle, Vector3.up));
        EventDelegate.Set(tw1.onFinished, () =>
        {
            cp.gameObject.SetActive(false);
        });
        tw1.ignoreTimeScale = false;
        arrivingEdge.transform.localRotation = Quaternion.AngleAxis(arrivingStartAngle, Vector3.up);
        np.transform.parent = arrivingEdge.transform;
        np.transform.localRotation = Quaternion.identity;
        np.transform.localPosition = offsetSign * offset;
        np.SetActive(true);
        TweenRotation.Begin(arrivingEdge, duration, Quaternion.identity).ignoreTimeScale = false;
    }

    /// <summary>
    /// The parent setter keeps the world pose, so the local rotation and position are then set
    /// explicitly to the centre.
    /// </summary>
    private void ResetPanel(GameObject panel)
    {
        panel.transform.parent = target.transform;
        panel.transform.localRotation = Quaternion.identity;
        panel.transform.localPosition = centreTarget;
    }


    /// <summary>
    /// The arrows show only when more than one panel has Skip unset.
    /// </summary>
    public void RefreshArrows()
    {
        bool showButtons = panels.FindAll(p => !p.Skip).Count > 1;
        previousButton.gameObject.SetActive(showButtons);
        nextButton.gameObject.SetActive(showButtons);
    }
}
