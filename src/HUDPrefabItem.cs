/*
 * Base component for HUD panels that shows and hides them in one of two ways: through an assigned
 * NGUI tween, or, when there is none, by activating the object and optionally scaling and fading
 * it. Show deselects buildings and may hide the chat HUD and the realm builder filter, then
 * reports through ShowFinished. Hide either plays the tween in reverse or deactivates the object.
 * OnHideFinished restores chat and filter visibility and raises HideFinished. Manager, Chat and
 * RealmBuilderFilter are found in the hierarchy the first time they are read and cached after
 * that.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class HUDPrefabItem : ELNERO_MonoBehaviour
{
	public delegate void DeactivatedEventHandler (object sender, EventArgs e);
	public delegate void ShowFinishedEventHandler (object sender, EventArgs e);
	public delegate void HideFinishedEventHandler (object sender, EventArgs e);

	/// <summary>
	/// Callback run once ScaleWithBounce has reached its end scale.
	/// </summary>
	public delegate void OnScalingFinished();

	public event DeactivatedEventHandler Deactivated;
	public event ShowFinishedEventHandler ShowFinished;
	public event HideFinishedEventHandler HideFinished;

	/// <summary>
	/// When assigned, this tween takes over showing and hiding, and its own gameObject, not this
	/// one, is what gets activated and deactivated.
	/// </summary>
	public UITweener transitionTween;
	public bool useBounce;
	public bool activateOnShow;
	public bool deactivateOnHide;
	/// <summary>
	/// Widget whose alpha follows the bounce scale; it is filled in by SetUpFade only when a bounce
	/// first runs.
	/// </summary>
	private UIWidget alphaTween;
	public bool deselectBuildingsOnShow = true;
	private Transform trans;
	/// <summary>
	/// True while ScaleWithBounce runs; BounceIn ignores calls during that time, but BounceOut does
	/// not check it.
	/// </summary>
	private bool isScaling;
	public bool hideChatWhenVisible = true;	//True by default, but there are exceptions (SPL-3459)

	private RealmViewHUDManager _manager;
	private ChatUIController _chat;
	private RealmBuilderFilterController _realmBuilderFilter;

	public RealmViewHUDManager Manager
	{
		get
		{
			// Looks up the hierarchy first, then falls back to GameManager's children; a null
			// result is searched for again on the next read.
			if(_manager == null)
			{
				_manager = gameObject.GetComponentInParents<RealmViewHUDManager>();
			}

			if(_manager == null)
			{
				_manager = GameManager.Instance.gameObject.GetComponentInChildren<RealmViewHUDManager>();
			}

			return _manager;
		}
	}

	public RealmViewHUDManager.PanelState CurrentState
	{
		get
		{
			return Manager.GetPanelState(this);
		}
	}
	public virtual ChatUIController Chat
	{
		get
		{
			// Searched only while the GameManager singleton exists, and inactive children are
			// included so a hidden chat is still found.
			if(_chat == null && Singleton<GameManager>.Exists())
			{
				_chat = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<ChatUIController>(true);
			}
			return _chat;
		}
	}

	public virtual RealmBuilderFilterController RealmBuilderFilter
	{
		get
		{
			if(_realmBuilderFilter == null && Singleton<GameManager>.Exists())
			{
				_realmBuilderFilter = Singleton<GameManager>.Instance.gameObject.GetComponentInChildren<RealmBuilderFilterController>(true);
			}
			return _realmBuilderFilter;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		this.trans = base.transform;
		// Makes sure a UIWidget exists so alpha can later be faded; SetUpFade picks up this same
		// component.
		NGUITools.AddMissingComponent<UIWidget>(this.gameObject);
	}

	private void SetUpFade()
	{
		if (this.alphaTween == null)
		{
			this.alphaTween = NGUITools.AddMissingComponent<UIWidget>(this.gameObject);
		}
	}

	public virtual void BounceIn(params OnScalingFinished[] whenFinished)
	{
		if (!this.isScaling)
		{
			// Starts at a tenth of full size so the object is not shown at full size before the
			// coroutine's first frame.
			this.trans.localScale = Vector3.one * 0.1f;
			StartCoroutine(this.ScaleWithBounce(1f, 
			                                    Singleton<Tweakables>.Instance.UI.dialog.scaleTime,
			                                    false,
			                                    whenFinished));
		}
	}

	public virtual void BounceOut(params OnScalingFinished[] whenFinished)
	{
		// Uses the current x scale as the target and runs the time backwards, so the ease moves
		// from the current size down toward zero.
		StartCoroutine(this.ScaleWithBounce(this.trans.localScale.x,
		                                    Singleton<Tweakables>.Instance.UI.dialog.scaleTime,
		                                    true,
		                                    whenFinished));
	}

	/// <summary>
	/// Moves a time value forward or backward by unscaled frame time and eases scale and alpha from
	/// it. Each frame the time is clamped to the range 0 to duration. The frame on which it hits
	/// either end still applies the ease and then ends the loop, so the final frame uses the exact
	/// end value.
	/// </summary>
	private IEnumerator ScaleWithBounce(float targetScale, float duration, bool reverse = false, params OnScalingFinished[] whenFinished)
	{
		this.isScaling = true;

		// If true, start scale a very short time after 0 to stop vector from being [0,0,0]
		float scaleTime = reverse ? duration - 0.0001f : 0.0001f;
		float startScale = 0f;
		float currentScale = startScale;

		this.SetUpFade();

		while (scaleTime > 0 && scaleTime < duration)
		{
			if (reverse)
			{
				// NGUI's RealTime ignores Time.timeScale, so the bounce still plays while the game
				// is paused.
				scaleTime -= RealTime.deltaTime;
			}
			else
			{
				scaleTime += RealTime.deltaTime;
			}

			if (scaleTime > duration)
			{
				scaleTime = duration;
			}
			else if (scaleTime < 0)
			{
				scaleTime = 0f;
			}

			currentScale = EasingUtils.BackEaseOut(scaleTime, startScale, targetScale, duration, Singleton<Tweakables>.Instance.UI.dialog.overshoot);

			this.trans.localScale = new Vector3(currentScale, currentScale, currentScale);
			// Clamping keeps overshoot above 1 from exceeding full opacity, while the object fades
			// out as it shrinks toward zero.
			this.alphaTween.alpha = Mathf.Clamp01(currentScale);

			yield return null;
		}

		this.isScaling = false;

		// Callbacks run in order after isScaling is cleared; a null array or null entries are
		// skipped.
		for (int i = 0; whenFinished != null && i < whenFinished.Length; i++)
		{
			if (whenFinished[i] != null)
			{
				whenFinished[i]();
			}
		}

		// Only the reverse direction deactivates the object and resets its scale and alpha
		// afterwards.
		if (reverse)
		{
			DeactiveWhenFinished();
		}

		// For widget alpha in the children to force update for references.
		UIWidget[] children = this.trans.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < children.Length; i++)
		{
			children[i].MarkAsChanged();
		}
	}
	
	/// <summary>
	/// Acts only when the current input state is a building controller or an initial placement
	/// controller; any other state is left alone, and the flag reaches only the building
	/// controller.
	/// </summary>
	public void DeselectBuildings(bool dontPlaceSelectedBuildings = false)
	{
		InputStateController inputStateController = InputManager.Instance.CurrentStateController;
		
		if (inputStateController != null)
		{
			BaseBuildingInputStateController stateController = inputStateController as BaseBuildingInputStateController;
			
			if (stateController != null)
			{
				stateController.DeselectBuildings(dontPlaceSelectedBuildings);
			}
			else
			{
				BaseInitialBuildingPlacementStateController initalBuildingStateController = inputStateController as BaseInitialBuildingPlacementStateController;

				if (initalBuildingStateController != null)
				{
					initalBuildingStateController.DeselectBuilding();
				}
			}
		}
	}

	public virtual void Show()
	{
		if (this.deselectBuildingsOnShow == true)
		{
			DeselectBuildings();
		}

		// Hide the chat HUD
		if(Chat != null)
		{
			// Chat is hidden when this panel opts in, or whenever FUXManager reports it is not
			// complete, even if the panel does not opt in.
			if(hideChatWhenVisible || (FUXManager.Exists() && !FUXManager.Instance.IsComplete))
			{
				this.Chat.SetVisible(false);
			}
		}
		// Hide the realm filter HUD
		if (RealmBuilderFilter != null)
		{
			if (hideChatWhenVisible || (FUXManager.Exists() && !FUXManager.Instance.IsComplete))
			{
				this.RealmBuilderFilter.gameObject.SetActive(false);
			}
		}

		if (this.transitionTween != null)
		{
			// activateOnShow only switches the tween object on when it is inactive; PlayForward
			// then runs either way.
			if (this.activateOnShow && !NGUITools.GetActive(this.transitionTween.gameObject))
			{
				NGUITools.SetActive(this.transitionTween.gameObject, true);
			}
			this.transitionTween.PlayForward();
		}
		else
		{
			// Without a tween, an object that is already active counts as shown: it finishes at
			// once with no bounce.
			if (this.gameObject.activeSelf)
			{
				OnShowFinished();
				return;
			}

			if (this.activateOnShow)
			{
				NGUITools.SetActive(this.gameObject, true);
			}

			// With bounce, ShowFinished fires only after scaling ends; otherwise it fires right
			// away.
			if (this.useBounce)
			{
				BounceIn(
					new OnScalingFinished(
						OnShowFinished
					)
				);
			}
			else
			{
				OnShowFinished();
			}
		}
	}


	public virtual void Hide()
	{
		if (this.transitionTween != null)
		{
			if (this.deactivateOnHide)
			{
				// Registered as one-shot so the deactivation runs once, after this reverse play
				// finishes.
				EventDelegate.Add(this.transitionTween.onFinished, new EventDelegate.Callback(this.DeactiveWhenFinished), true);
			}
			this.transitionTween.PlayReverse();
		}
		else
		{
			// An object already inactive in the hierarchy counts as hidden, so only the finish
			// handling runs.
			if (!this.gameObject.activeInHierarchy)
			{
				OnHideFinished();
				return;
			}

			// Both useBounce and deactivateOnHide deactivate right away; this path plays no
			// BounceOut.
			if (this.useBounce)
			{
				DeactiveWhenFinished();
			}
			else if (this.deactivateOnHide)
			{
				DeactiveWhenFinished();
			}
			else
			{
				OnHideFinished();
			}
		}
	}
	
	/// <summary>
	/// Deactivates the tween's object if there is one, otherwise this object. It then resets scale
	/// and alpha to full, so the next Show or bounce starts from a normal state, and ends with
	/// OnHideFinished.
	/// </summary>
	private void DeactiveWhenFinished()
	{
		GameObject go;
		if (this.transitionTween != null)
		{
			go = this.transitionTween.gameObject;
		}
		else
		{
			go = this.gameObject;
		}

		// Deactivated is raised while the object is still active.
		OnDeactivated ();
		
		NGUITools.SetActive(go, false);
		
		go.transform.localScale = Vector3.one;
		
		if (alphaTween != null)
		{
			alphaTween.alpha = 1f;
		}

		OnHideFinished();
	}

	public virtual void OnDeactivated()
	{
		if (Deactivated != null)
			Deactivated (this, EventArgs.Empty);
	}

	public virtual void OnShowFinished()
	{
		if (ShowFinished != null)
			ShowFinished (this, EventArgs.Empty);
	}

	public virtual void OnHideFinished()
	{
		// Show the chat HUD
		if(Chat != null && hideChatWhenVisible)
		{
			// Chat is restored only by panels that opted into hiding it, and it becomes visible
			// only when FUXManager is absent or complete; panels that did not opt in leave chat as
			// it is on hide.
			this.Chat.SetVisible(!FUXManager.Exists() || FUXManager.Instance.IsComplete);
		}

		// Show the realm filter HUD
		if (RealmBuilderFilter != null && hideChatWhenVisible && GameManager.Exists() && GameManager.Instance.IsInRealmBuilderMode)	//SPL-5991: Don't change the active state of the realm filter HUD unless in RBM
		{
			this.RealmBuilderFilter.gameObject.SetActive (!FUXManager.Exists () || FUXManager.Instance.IsComplete);
		}

		if (HideFinished != null)
			HideFinished (this, EventArgs.Empty);
	}

	/// <summary>
	/// Empty hook that HUDPrefabManager calls on each created item at start; subclasses override it
	/// for setup.
	/// </summary>
	public virtual void Initialize()
	{
	}

}
