/*
 * Slides the realm builder filter panel in and out with a position tween, and re-enables the
 * building bar on enable. The panel counts as open while its local x is negative. ToggleFilterView
 * ignores clicks during a tween. On first use it creates a tween that moves the panel left by its
 * width; after that it plays the tween forward or in reverse. OnDisable stops a running tween and
 * sets an open panel's x to half its width.
 */
using UnityEngine;

public class RealmBuilderFilterController : ELNERO_MonoBehaviour {

	#region Private Members
	UIWidget filterRoot;
	TweenPosition toggleTween;
	bool hideButtons = false;
	bool tweening = false;
	#endregion
	
	#region Public Members
	public RealmBuilderBarHUDPrefabItem realmBuilderHud;
	public GameObject buildingBar;
	
	public bool HideButtons
	{
		get
		{
			return hideButtons;
		}
	}
	
	public bool IsOpen
	{
		get{
			// Example: with width 200 and x = 100, the first toggle tweens to x = -100, which then
			// reads as open.
			return this.filterRoot.transform.localPosition.x < 0;
		}
	}
	#endregion
	
	#region Protected Members
	protected override void Awake ()
	{
		base.Awake ();
		// The UISprite on this object is the panel whose position is tweened and whose width sets
		// the slide distance.
		filterRoot = GetComponent<UISprite>();
	}
	#endregion

	#region Mono Behavior
    public void OnEnable()
    {
        ResetFilters();
    }

	void OnDisable()
	{
		if(tweening)
		{
			toggleTween.ResetToBeginning();
			tweening = false;
		}
		
		if(IsOpen)
		{
			Vector3 localPosition = filterRoot.transform.localPosition;
			localPosition.x = filterRoot.width/2;
			filterRoot.transform.localPosition = localPosition;
		}
	}
	#endregion
	
	#region Public Methods
	public void ToggleFilterView()
	{
		if(tweening)
		{
			return;
		}
		
		bool open = !IsOpen;
		
		tweening = true;
		
		if(toggleTween == null)
		{
			Vector3 localPosition = filterRoot.transform.localPosition;
			localPosition.x = localPosition.x - filterRoot.width;
			toggleTween = TweenPosition.Begin(filterRoot.gameObject, Singleton<Tweakables>.Instance.UI.dialog.scaleTime, localPosition);
			toggleTween.AddOnFinished(new EventDelegate(ToggleFinished));
		}
		else if(open)
		{
			toggleTween.PlayForward();
		}
		else
		{
			toggleTween.PlayReverse();
		}
	}
	
	void ToggleFinished()
	{
		tweening = false;
	}
	
	public void HelpClicked()
	{
		if(Singleton<GUIRealmBuilderBar>.Exists() && Singleton<GUIRealmBuilderBar>.Instance.helpDialog != null)
			Singleton<GUIRealmBuilderBar>.Instance.helpDialog.Show();
	}
	

	public void ResetFilters()
	{
		if(buildingBar != null)
		{
			buildingBar.SetActive(true);
		}
		hideButtons = false;
       
	}
	
	#endregion
}
