/*
 * Singleton that runs the tutorial's overlay UI: the main dialog, a pointing arrow, the skip
 * button and the default mask. It survives scene loads, but in Start it destroys itself if no
 * FUXManager exists or the tutorial is complete. Start also caches the arrow's first child widget
 * and first FUXArrow, and the skip button's starting positions. The main dialog's button either
 * raises Button1ClickReplacer or tells FUXManager to move to the next stage.
 */
using System;
using UnityEngine;

public class FUXMainDialogManager : Singleton<FUXMainDialogManager>
{
	public FUXMainDialog fuxMainDialog = null;
	public FUXFullScreenMask defaultFullScreenMask = null;
	
	public GameObject pointyArrow = null;
	private UIWidget pointyArrowWidget = null;
	public event EventHandler<EventArgs> Button1ClickReplacer;
	private FUXArrow fuxPointyArrow = null;
	
	public GameObject topRightAnchorObj = null;
	public ELNERO_UIButton skipButton = null;
	
	public Vector3 defaultSkipButtonPos;
	public Vector3 defaultSkipButtonLocalPos;
	public ELNERO_UILabel detachedText = null;
	
	public GameObject lowerTouchBlocker = null;
	
	public UIWidget PointyArrowWidget
	{
		get{ return pointyArrowWidget; }
	}
	
	public FUXArrow FUXPointyArrow
	{
		get{ return fuxPointyArrow; }
	}
	
	/// <summary>
	/// Half the arrow widget's size, using integer division, so a 75x40 widget gives (37, 20); (0,
	/// 0) before Start has found a widget.
	/// </summary>
	public Vector2 PointArrowOffset
	{
		get{ 
			if (pointyArrowWidget != null){
				return new Vector2(pointyArrowWidget.width / 2, pointyArrowWidget.height / 2); }
			return Vector2.zero;
		}
	}
	
	protected override void SingletonAwake()
	{
	    DontDestroyOnLoad(gameObject);
	}
	
	public void Start()
	{
		if (!Singleton<FUXManager>.Exists() || Singleton<FUXManager>.Instance.IsComplete){
			Destroy(gameObject);
			return;
		}
		
		if (pointyArrow != null)
		{
			// The true argument includes inactive children, so the lookup works even while the
			// arrow is hidden.
			UIWidget[] widgets = pointyArrow.GetComponentsInChildren<UIWidget>(true);
			if (widgets.Length > 0){
				pointyArrowWidget = widgets[0];
			}
			FUXArrow[] fuxChildren = pointyArrow.GetComponentsInChildren<FUXArrow>(true);
			if (fuxChildren.Length > 0){
				fuxPointyArrow = fuxChildren[0];
			}
		}
		
		if (skipButton != null){
			// Both the world and local positions are recorded once, at startup.
			defaultSkipButtonPos = skipButton.transform.position;
			defaultSkipButtonLocalPos = skipButton.transform.localPosition;
		}
	}
	
	private void DisplayFUXMainDialog(bool show)
	{
		if (fuxMainDialog == null){
			return;
		}
		if (show){
			fuxMainDialog.Show();
		} else {
			fuxMainDialog.Hide();
		}
	}
	
	public void HideFUXMainDialog()
	{
		DisplayFUXMainDialog(false);
	}
	
	public void ShowFUXMainDialog()
	{
		DisplayFUXMainDialog(true);
	}
	
	public void ShowPointyArrow(Vector3 pos)
	{
		if (pointyArrow != null){
			pointyArrow.transform.localPosition = pos;
			pointyArrow.SetActive(true);
		}
	}
	
	public void HidePointyArrow()
	{
		if (pointyArrow != null){
			pointyArrow.SetActive(false);
			if (fuxPointyArrow != null){
				// Hiding the arrow also turns off its following.
				fuxPointyArrow.follow = false;
			}
		}
	}
	
	/// <summary>
	/// While any handler is attached to the replacer event, the click no longer advances the
	/// FUXManager stage.
	/// </summary>
	public void Button1Clicked()
	{
		if (Button1ClickReplacer != null){
            Button1ClickReplacer(this, EventArgs.Empty);
		}
		else if (Singleton<FUXManager>.Exists()){
			Singleton<FUXManager>.Instance.TransitionToNextStage();
		}
	}
	
	public int GetFullScreenMaskDepth()
	{
		// Returns 0 when the mask or its dark panel is not assigned.
		if (defaultFullScreenMask != null && defaultFullScreenMask.darkPanelfullscreen != null){
			return defaultFullScreenMask.darkPanelfullscreen.depth;
		}
		return 0;
	}
	
	/// <summary>
	/// Does nothing if no FUXManager exists.
	/// </summary>
	public void SkipTutorialClicked()
	{
        if ( Singleton<FUXManager>.Exists())
        {
            Singleton<FUXManager>.Instance.SkipTutorial(); 
        }
	}
}
