using System; // for EventHandler
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easing flipping around the local X-axis from a front-facing side to a back-facing side
/// or vice versa. Designed to tie into future animations as well as events fired when
/// the flip is finished, or started.
/// </summary>
[AddComponentMenu("GarleVel/UI/Flippable Card")]
public class FlippableCard : ELNERO_MonoBehaviour
{

	/// <summary>
	/// Objects facing you before the flip. To help calculate mirroring.
	/// </summary>
	public List<GameObject> frontSideItems;
	/// <summary>
	/// Objects facing away from you before the flip. To help calculate mirroring.
	/// </summary>
	public List<GameObject> backSideItems;
	/// <summary>
	/// Objects with correct mirroring on both sides. To help calculate mirroring.
	/// </summary>
	public List<GameObject> bothSideItems;
	/// <summary>
	/// If true, then panel will flip to face back towards you when spinning is complete. If true on both dwo sides, then the back of UI will remain readable.
	/// </summary>
	public bool mirrorCorrection;
		
	// state
    /// <summary>
    /// Flip state of the card
    /// </summary>
	public enum FlipState
	{
		/// <summary>
        /// Card is on the front side
        /// </summary>
        Front,
        /// <summary>
        /// Card is on the back side
        /// </summary>
        Back,
        /// <summary>
        /// Card is leaving the front side
        /// </summary>
        LeavingFront,
        /// <summary>
        /// Card is entering the back side
        /// </summary>
        EnteringBack,
        /// <summary>
        /// Card is leaving the back side
        /// </summary>
        LeavingBack,
        /// <summary>
        /// Card is eneting the front side
        /// </summary>
        EnteringFront,
	}

    /// <summary>
    /// Arguments for flip events
    /// </summary>
	public class FlipEventArgs : EventArgs
    {
        /// <summary>
        /// Whether the flip will be delayed. If you check this, then subscribers should delay the
        /// animation of the flippable card's items, as needed. 
        /// </summary>
		public bool delayFlip;
	}

	// flip events
    /// <summary>
    /// List of subscribers that want to know when a flip has been completed or cancelled
    /// </summary>
	public event EventHandler<FlipEventArgs> Flipped;
	
	// OPTIONAL: Use this state to time your other animations windows screen
	FlipState flipState = FlipState.Front;		///< State of current flip
    /// <summary>
    /// Returns the whether the card is trying to flip
    /// </summary>
	public FlipState Flip { get { return flipState; } }

	/// <summary>
	/// Tracks the side whose items are currently enabled. Update changes it when the rotation
	/// crosses edge-on, not when a flip is requested.
	/// </summary>
	protected bool showingFront = true;			///< Whether we're currently showing front or back
    /// <summary>
    /// Returns whether we're currently showing front or back
    /// </summary>
	public bool ShowingFront {
		get { return showingFront; }
		// Setting the current value does nothing; any other value starts an animated flip.
		set { 
			if ( value != showingFront )
				ShowFront( value ); 
		}
	}

	#region Sounds
	[HideInInspector]
	public bool useCustomSounds = false;
	
	[HideInInspector]
	public string showFrontSound = string.Empty;
	
	[HideInInspector]
	public string showBackSound = string.Empty;
	#endregion
	
	#region MonoBehavior
	/// <summary>
	/// Each enable snaps the card back to its front with no animation.
	/// </summary>
	protected virtual void OnEnable() {
		// Set state
		SetFront();
	}

    /// <summary>
    /// Checks whether the card should be showing the front side against the direction the camera is facing
    /// </summary>
    protected bool ShouldShowFront
    {
        get
        {
            // Dot is positive while the card's forward axis points along world +Z. Mathf.Sign
            // returns 1 for 0, so an exactly edge-on card counts as front.
            return Mathf.Sign(Vector3.Dot(transform.forward, Vector3.forward)) >= 0f;   
        }
    }

    protected virtual void Update()
	{
        bool shouldShowFront = ShouldShowFront;

		// This runs once per side change, at the midpoint of the rotation, where the swap is
		// hidden by the card being edge-on.
		if (shouldShowFront != showingFront) 
		{			
			showingFront = shouldShowFront;
			
			// First static change of GUI panels and such
			foreach( GameObject go in frontSideItems )
			{
				if(go != null)
				{
					go.SetActive( showingFront );
                    if (!showingFront)
                    {
                        // Hidden widgets are taken out of their NGUI panel so the panel stops
                        // drawing or batching them while inactive.
                        RemoveChildrenFromPanel(go);
                    }
				}
			}
			
			foreach( GameObject go in backSideItems ){
				if(go != null)
				{
					go.SetActive( !showingFront );
                    if (showingFront)
                    {
                        RemoveChildrenFromPanel(go);
                    }
					if( mirrorCorrection ){
						// Back items are turned 180° about Y so they read correctly once the card
						// has turned over.
						go.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
					}
				}
			}
			
			foreach( GameObject go in bothSideItems ){
				if(go != null)
				{
					if( mirrorCorrection ){
						if( showingFront ){
							go.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
						} else {
							go.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
						}	
					}
				}
			}

			// A Leaving state means a flip tween is running and FlipFinished will notify subscribers.
			bool flipPending = flipState == FlipState.LeavingFront || flipState == FlipState.LeavingBack;

			// This is only the midpoint state. FlipFinished later settles it to Front or Back.
			flipState = ( showingFront ) ? FlipState.EnteringFront : FlipState.EnteringBack;

            // With the AtEnd trigger, Flipped fires here only for side changes that no flip
            // tween will finish, so subscribers are notified once per flip.
            if (!flipPending && Singleton<Tweakables>.Instance.UI.itemCards.unflipTrigger == Tweakables.UITweaks.ItemCardUnflipTrigger.AtEnd)
            {
                FireFlipped();
            }
		}
	}
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Set panel show state without animation
	/// </summary>
	public void SetFront(  )
	{
		transform.localRotation = Quaternion.identity;
		// Update is called directly so the side items match the reset rotation immediately. Then
		// the Entering state that Update sets is overwritten with Front.
		Update();
		flipState = FlipState.Front;
	}

	/// <summary>
	/// Show front side of panel
	/// </summary>
	public void ShowFront(  ){
		ShowFront( true );
	}

	/// <summary>
	/// Show back side of panel
	/// </summary>
	public void ShowBack(  ){

        // Pressing to see the back counts as user input for the popup manager, when one exists.
        if (Singleton<FUXPopupDialogManager>.Exists())
        {
            Singleton<FUXPopupDialogManager>.Instance.InputReceived = true;
        }

		ShowFront( false );
	}

	/// <summary>
	/// Flip to other side of panel
	/// </summary>
	public void FlipOver( ){
		// Requests made mid-flip are ignored, because only the settled Front or Back states start
		// a flip.
		if ( Flip == FlipState.Front ) {
			ShowBack();
		} else if ( Flip == FlipState.Back ) {
			ShowFront();
		}
	}
	#endregion
	
	#region Internal Methods
    /// <summary>
    /// Specifies whether the next card to show is the front
    /// </summary>
    /// <param name="show"></param>
	protected void ShowFront( bool show ){
		if ( show != showingFront ) {
			flipState = ( show ) ? FlipState.LeavingBack : FlipState.LeavingFront;		
			
			var uiTweaks = Singleton<Tweakables>.Instance.UI.itemCards;
			
			// The tween rotates about Y to an absolute 0° or 180°, not relative to the current
			// rotation.
			var flipTween = TweenRotation.Begin( gameObject, uiTweaks.flipDuration, Quaternion.AngleAxis( (show)?0:180, Vector3.up));

			if(show)
			{
				SoundManager.PlaySoundAndForget(useCustomSounds ? showFrontSound : Singleton<Tweakables>.Instance.UI.itemCards.showFrontSound);
            }	
			else
			{
				SoundManager.PlaySoundAndForget(useCustomSounds ? showBackSound : Singleton<Tweakables>.Instance.UI.itemCards.showBackSound);
            }		

            if(uiTweaks.unflipTrigger == Tweakables.UITweaks.ItemCardUnflipTrigger.AtStart)
                FireFlipped();
			
			// The final argument makes this a one-shot callback, so reusing the tween object for
			// later flips does not pile up handlers.
			EventDelegate.Add( flipTween.onFinished, FlipFinished, true );
		}
	}

    protected void FireFlipped()
    {
        if (Flipped != null)
        {
            Flipped(this, new FlipEventArgs());
        }
    }

	void FlipFinished( ) {
        // The settled state comes from the actual final rotation, not the requested side, so it is
        // correct even if another tween interrupted this one.
        bool showFront = Mathf.Sign(Vector3.Dot(transform.forward, Vector3.forward)) >= 0f;
        flipState = showFront ? FlipState.Front : FlipState.Back;

        if (Singleton<Tweakables>.Instance.UI.itemCards.unflipTrigger == Tweakables.UITweaks.ItemCardUnflipTrigger.AtEnd)
        {
            FireFlipped();
        }
	}

    /// <summary>
    /// The search includes inactive children, because the object was just deactivated before this
    /// call.
    /// </summary>
    private static void RemoveChildrenFromPanel(GameObject go)
    {
        var widgets = go.GetComponentsInChildren<UIWidget>(true);
        if (widgets != null && widgets.Length > 0)
        {
            for (int i = 0; i < widgets.Length; ++i)
            {
                var widget = widgets[i];
                if (widget.panel != null)
                {
                    widget.panel.RemoveWidget(widget);
                }
            }
        }
    }
	#endregion
}
