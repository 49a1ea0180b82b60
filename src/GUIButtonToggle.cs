/*
 * Toggles sets of GameObjects when clicked. Objects in toggleObjects flip their own active flag,
 * while setActive and setInactive follow State, which Awake takes from toggleStateObject's active
 * flag. Before an object is first changed, its active flag is stored in a static dictionary shared
 * by every toggle. ResetObjectAndChildren uses that dictionary to restore a hierarchy and rewind
 * its tweens.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIButtonToggle : ELNERO_MonoBehaviour
{
	public enum ToggleState
	{
		Undefined,
		Active,
		Inactive
	}

	private ToggleState state;
	public ToggleState State
	{
		get { return state; }
		set
		{
			// Without toggleStateObject, State never changes, so ToggleObjects falls back to
			// forcing setActive objects on and setInactive objects off.
			if (toggleStateObject == null)
			{
				Debug.LogWarning("Toggle object not set. Can't set state");
				return;
			}
			state = value;
			SetActiveOnState();
		}
	}
	public GameObject toggleStateObject;

	public GameObject[] toggleObjects;
	public GameObject[] setActive;
	public GameObject[] setInactive;

	// Stores the default state of elements the GUIButtonToggle modifies
	private static Dictionary<GameObject, bool> defaultStates = new Dictionary<GameObject, bool>();

	[HideInInspector]
	public bool useCustomSounds;
	[HideInInspector]
	public string setActiveSound;
	[HideInInspector]
	public string setInactiveSound;

    protected override void Awake()
    {
        base.Awake();
		if (toggleStateObject != null)
		{
			// Going through the State setter also syncs the dependent objects to
			// toggleStateObject's starting flag.
			State = toggleStateObject.activeSelf ? ToggleState.Active : ToggleState.Inactive;
		}
	}

	void SetActiveOnState()
	{
		foreach (GameObject setActiveObj in setActive)
		{
			if (setActiveObj == null)
				continue;
			RecordDefaultState(setActiveObj);
			setActiveObj.SetActive(State == ToggleState.Active);
		}
		foreach (GameObject setInactiveObj in setInactive)
		{
			if (setInactiveObj == null)
				continue;
			RecordDefaultState(setInactiveObj);
			setInactiveObj.SetActive(State == ToggleState.Inactive);
		}
	}

	// This allows us to hook into UIButton OnClick
	public void OnClick()
	{
		ToggleObjects();
		// State is read after ToggleObjects has run, so the sound matches the new state.
		if (State == ToggleState.Active)
		{
			SoundManager.PlaySoundAndForget(useCustomSounds?(setActiveSound):(Singleton<Tweakables>.Instance.UI.button.defaultToggleActiveSound));
		}
		else
		{
			SoundManager.PlaySoundAndForget(useCustomSounds ? (setInactiveSound) : (Singleton<Tweakables>.Instance.UI.button.defaultToggleInactiveSound));
		}
	}

	public void ToggleObjects()
	{
		foreach (GameObject go in toggleObjects)
		{
			if (go == null)
				continue;
			RecordDefaultState(go);
			go.SetActive(!go.activeSelf);
		}

		// An Undefined state also takes the fallback branch.
		if (toggleStateObject != null && State != ToggleState.Undefined)
		{
			State = State == ToggleState.Active ? ToggleState.Inactive : ToggleState.Active;
		}
		else
		{
			foreach (GameObject go in setActive)
			{
				if (go == null)
					continue;
				RecordDefaultState(go);
				go.SetActive(true);
			}
			foreach (GameObject go in setInactive)
			{
				if (go == null)
					continue;
				RecordDefaultState(go);
				go.SetActive(false);
			}
		}
	}

	void RecordDefaultState(GameObject obj)
	{
		if (obj == null)
			return;
		// Only the first value seen is kept, so the default is the state from before any toggle
		// touched the object; entries are never removed.
		if (!defaultStates.ContainsKey(obj))
		{
			defaultStates[obj] = obj.activeSelf;
		}
	}

	public static void ResetObjectAndChildren(GameObject obj)
	{
		// Inactive children are included, and objects that were never recorded are left as they
		// are.
		foreach (Transform objTrans in obj.GetComponentsInChildren<Transform>(true))
		{
			if (defaultStates.ContainsKey(objTrans.gameObject))
			{
				objTrans.gameObject.SetActive(defaultStates[objTrans.gameObject]);
			}
		}

        // Scale tweens driven by a UIButtonScale, found on its tweenTarget or else on the button
        // itself, are collected here and skipped below.
        var goodUITweens=new List<UITweener>();
        foreach(var tgt in obj.GetComponentsInChildren<UIButtonScale>(true)) {
            TweenScale scaleTween;
            if(tgt.tweenTarget!=null) {
                scaleTween=tgt.tweenTarget.GetComponent<TweenScale>();
            } else {
                scaleTween=tgt.GetComponent<TweenScale>();
            }
            if(scaleTween!=null) {
                goodUITweens.Add(scaleTween);
            }
        }

		foreach (UITweener tweenObj in obj.GetComponentsInChildren<UITweener>(true))
		{
            if(!goodUITweens.Contains(tweenObj)) {
                // Playing forward and then resetting returns each tween to its start values before
                // it is disabled.
                tweenObj.PlayForward();
                tweenObj.ResetToBeginning();
                tweenObj.enabled = false;
            }
		}
	}
}
