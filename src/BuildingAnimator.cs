/*
 * Plays a building's sprite animations and keeps its attached effect objects, the subordinates, in
 * step with them. Most Play methods first return any pooled upgrade gantry, then pick a
 * facing-specific clip name through BuildAnimationName and call SetSubordinates. SetSubordinates
 * lazily maps each animation type to its subordinates, stops the ones the new type doesn't share
 * and starts the new type's manual ones. SetDamagePercentage turns damage-driven subordinates on
 * or off as the percentage crosses their ranges. PlayRotate turns the building across 16 facings
 * by playing the "rotate" or "rotate_back" clip from an offset while a coroutine steps Facing
 * until FinishedRotating stops it.
 */
using System.Collections;
using System.Collections.Generic;
using GarleVel.Utils;
using UnityEngine;

public class BuildingAnimator : ELNERO_MonoBehaviour 
{
	/// <summary>
	/// Each value is a distinct bit, but GetAnimationName maps only single values; NONE or any
	/// combination gives an empty string.
	/// </summary>
	public enum AnimationTypes
	{
		NONE = 0,
		Idle = 1<<0,
		Attack = 1<<1,
		Upgrade = 1<<2,
		Work = 1<<3,
		Build = 1<<4,
		Destroy = 1<<5,
		Death = 1<<6,
        Boost = 1<<7,
	}
	
	public const string UpgradePrefabName = "Gantry";
	
	/// <summary>
	/// Local scales for the upgrade gantry, chosen by building size in PlayUpgrade.
	/// </summary>
	private static Vector3 UpgradeScale3x3 = new Vector3(.55f, .55f, .55f);
	private static Vector3 UpgradeScale4x4 = new Vector3(.75f, .75f, .75f);
	private static Vector3 UpgradeScale5x5 = new Vector3(.95f, .95f, .95f);
	private GameObject upgradeEffect;
	
	private Building mBuilding;
	private Building building
	{
		get
		{
			if (mBuilding == null)
			{
				mBuilding = GetComponent<Building>();
			}
			return mBuilding;
		}
	}
	
	public ELNERO_SpriteAnimator animator;
	public string buildingId;
	
	private Dictionary<AnimationTypes, List<BuildingAnimatorSubordinate>> subordinates;
	private AnimationTypes currentAnimationType;
	/// <summary>
	/// Per-facing step times for the rotate clips, set in Start; they stay null if the animator
	/// lacks those clips.
	/// </summary>
	private WaitForSeconds rotateWaitForSecs;
	private WaitForSeconds rotateBackWaitForSecs;
	/// <summary>
	/// Rotates keeps its answer in these three fields; see Rotates for when it is reused.
	/// </summary>
	private bool rotatecheckcached = false;
	private bool rotatecheckafterdeathcached = false;
	private bool rotatecheck = false;
	
	protected GarleVel.Utils.Facing currentFacing = GarleVel.Utils.Facing.EAST;
	
	/// <summary>
	/// Starts at 1.0; SetDamagePercentage compares each new value against this one to detect range
	/// crossings.
	/// </summary>
	private float CurrentDamagePercentage = 1.0f;
	private WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
	
	public string GetAnimationName(AnimationTypes type)
	{
		switch(type)
		{
		case AnimationTypes.NONE: { break; }
		case AnimationTypes.Idle: { return "idle"; }
		case AnimationTypes.Attack: { return "attack"; }
		case AnimationTypes.Upgrade: { return "upgrade"; }
		case AnimationTypes.Work: { return "work"; }
		case AnimationTypes.Build: { return "build"; }
		case AnimationTypes.Destroy: { return "destroy"; }
		case AnimationTypes.Death: { return "death"; }
        case AnimationTypes.Boost: { return "boost"; }
		}
		return string.Empty;
	}
	
	public GarleVel.Utils.Facing Facing
	{
		get
		{
			return currentFacing;
		}
		set
		{
			// NONE is ignored, so Facing keeps the last real direction.
			if (currentFacing != value && value != GarleVel.Utils.Facing.NONE)
			{
				currentFacing = value;
			}
		}
	}

	public AnimationTypes CurrentAnimation
	{
		get
		{
			return currentAnimationType;
		}
	}

	public void Start()
	{
		float duration;
		if (animator != null && animator.HasAnimation("rotate"))
		{
			// The rotate clip covers all 16 facings, so one step is a sixteenth of it; a 1.6 s
			// clip gives 0.1 s per facing.
			duration = animator.GetAnimationDuration("rotate") / 16;
			rotateWaitForSecs = new WaitForSeconds(duration);
		}
		
		if (animator != null && animator.HasAnimation("rotate_back"))
		{
			duration = animator.GetAnimationDuration("rotate_back") / 16;
			rotateBackWaitForSecs = new WaitForSeconds(duration);
		}
	}
	
	//Can pass in a callback delegate to be invoked when the animation sequence is complete
	public void PlayAttack(GarleVel.Utils.Callback cb = null)
	{
		// There is no check against the current type here, so every call restarts the attack;
		// currentAnimationType stays Attack after the clip falls back to idle, so a later PlayIdle
		// still runs.
		AnimCleanup();
		if (animator == null)
		{
			return;
		}
		
		animator.PlaySequence(
			new string[]{
				BuildAnimationName(AnimationTypes.Attack),
				BuildAnimationName(AnimationTypes.Idle)
			},
			cb
		);
		
		SetSubordinates(AnimationTypes.Attack);
		currentAnimationType = AnimationTypes.Attack;
	}
	
	public void PlayIdle()
	{
		AnimCleanup();
		// When already idle nothing is replayed, though AnimCleanup above has still returned the
		// gantry.
		if (currentAnimationType == AnimationTypes.Idle)
		{
			return;
		}
		
		string name = BuildAnimationName(AnimationTypes.Idle);
		if (animator != null && !animator.IsPlaying(name))
		{
			if (animator.HasAnimation(name))
			{
				animator.Play(name);
			}
			else
			{
				// With no idle clip the animator is stopped rather than left on the previous clip.
				animator.Stop();
			}
		}
		
		SetSubordinates(AnimationTypes.Idle);
		currentAnimationType = AnimationTypes.Idle;
	}
	
	public void PlayWorking()
	{
		AnimCleanup();
		if (currentAnimationType == AnimationTypes.Work)
		{
			return;
		}
		
		string name = BuildAnimationName(AnimationTypes.Work);
		if (animator != null && !animator.IsPlaying(name) && animator.HasAnimation(name))
		{
		    animator.Play(name);
		}
		
		SetSubordinates(AnimationTypes.Work);
		currentAnimationType = AnimationTypes.Work;
	}

    public void PlayBoost()
    {
        AnimCleanup();
        if (currentAnimationType == AnimationTypes.Boost)
        {
            return;
        }

        string name = BuildAnimationName(AnimationTypes.Boost);
        if (animator != null && !animator.IsPlaying(name) && animator.HasAnimation(name))
        {
            animator.Play(name);
        }

        SetSubordinates(AnimationTypes.Boost);
        currentAnimationType = AnimationTypes.Boost;
    }

    //Can pass in a callback delegate to be invoked when the animation has finished
    public void PlayUpgrade(GarleVel.Utils.Callback cb = null, int buildingSize = 4)
	{
		// Unlike the other Play methods there is no AnimCleanup, and a repeat call while upgrading
		// returns before a second gantry is fetched.
		if (currentAnimationType == AnimationTypes.Upgrade)
		{
			return;
		}
		
		string name = BuildAnimationName(AnimationTypes.Upgrade);
		if (animator != null && !animator.IsPlaying(name) && animator.HasAnimation(name))
		{
			animator.Play(name, cb);
		}
		else if(cb != null)
		{
			// With no playable upgrade clip the callback runs at once, so it still fires.
			cb.Invoke();
		}
		
		SetSubordinates(AnimationTypes.Upgrade);
		currentAnimationType = AnimationTypes.Upgrade;
		
		upgradeEffect = Singleton<ObjectManager>.Instance.GetObject(UpgradePrefabName);
		// If the pool gives nothing back, the clip and subordinates have still changed but no
		// gantry is shown.
		if(!upgradeEffect)
			return;
		upgradeEffect.transform.parent = transform;
		upgradeEffect.transform.LocalPRSReset();
		
		// Size 4 uses .75, size 5 uses .95, and 3 or any other size uses .55.
		switch(buildingSize)
		{
			case 4:
				upgradeEffect.transform.localScale = UpgradeScale4x4; break;
			case 5:
				upgradeEffect.transform.localScale = UpgradeScale5x5; break;
			default:
				upgradeEffect.transform.localScale = UpgradeScale3x3; break;
		}
		// These are enabled here and disabled again in AnimCleanup before the gantry goes back to
		// the pool.
		foreach(BuildingAnimatorSpriteSubordinate anim in upgradeEffect.GetComponentsInChildren<BuildingAnimatorSpriteSubordinate>())
		{
			anim.enabled = true;
		}
	}

	/// <summary>
	/// Returns the gantry from PlayUpgrade to the pool if one is out; PlayAttack, PlayIdle,
	/// PlayWorking, PlayBoost, PlayDestroy and PlayDeath call it first.
	/// </summary>
	void AnimCleanup()
	{
		if (upgradeEffect != null)
		{
			foreach(BuildingAnimatorSpriteSubordinate anim in upgradeEffect.GetComponentsInChildren<BuildingAnimatorSpriteSubordinate>())
			{
				anim.enabled = false;
			}

			Singleton<ObjectManager>.Instance.ReturnObject(upgradeEffect);
			upgradeEffect = null;
		}
	}
	//Can pass in a callback delegate to be invoked when the animation has finished
	public void PlayDestroy(GarleVel.Utils.Callback cb = null)
	{
		AnimCleanup();
		if (currentAnimationType == AnimationTypes.Destroy)
		{
			return;
		}
		
		string name = BuildAnimationName(AnimationTypes.Destroy);
		if (animator != null && !animator.IsPlaying(name) && animator.HasAnimation(name))
		{
			animator.Play(name, cb);
		}
		else if(cb != null)
		{
			cb.Invoke();
		}
		else
		{
			// Logged only when there is neither a clip nor a callback.
			Debug.LogWarning(string.Format("{0} has no death anim named {1}", NGUITools.GetHierarchy(gameObject), name));
		}
		
		SetSubordinates(AnimationTypes.Destroy);
		currentAnimationType = AnimationTypes.Destroy;
	}
	
	//Can pass in a callback delegate to be invoked when the death animation sequence has finished
	public void PlayDeath(GarleVel.Utils.Callback cb = null)
	{
		AnimCleanup();
		if (currentAnimationType == AnimationTypes.Death)
		{
			return;
		}
		
		string name = BuildAnimationName(AnimationTypes.Death);
		if (animator != null && !animator.IsPlaying(name) && animator.HasAnimation(name))
		{
			animator.Play(name, cb);
		}
		else if(cb != null)
		{
			cb.Invoke();
		}
		
		SetSubordinates(AnimationTypes.Death);
		
		var building = this.building;
		// The dead building is drawn at debris order, its shadow is hidden and its sprite is moved
		// back to the local origin.
		building.MySprite.SortingOrder = (int)GameData.DrawOrderings.BUILDING_DEBRIS;
		
		if(building.ShadowSprite != null)
			building.ShadowSprite.gameObject.SetActive(false);

        building.MySprite.transform.localPosition = Vector3.zero;
        
        currentAnimationType = AnimationTypes.Death;
	}
	
	private string BuildAnimationName(AnimationTypes type)
	{
		string baseName = GetAnimationName(type);
		// For example the attack clip is looked up as "attack_" plus the facing string, and plain
		// "attack" is used if the animator has no such clip.
		string withFacing = baseName + "_" + GarleVel.Utils.DirectionUtils.FacingToString(Facing);
		
		if (animator != null && animator.HasAnimation(withFacing))
		{
			return withFacing;
		}
		return baseName;
	}
	
	private void SetSubordinates(AnimationTypes type)
	{
		if (subordinates == null)
		{
			FindSubordinates();
		}
		
		// When the type hasn't changed, nothing is stopped or started.
		if (currentAnimationType == type)
		{
			return;
		}
		
		//Stop/Disable previous type, except for the ones we're supposed to keep showing
		if (currentAnimationType != AnimationTypes.NONE)
		{
			if (subordinates.ContainsKey(currentAnimationType))
			{
				for (int i = 0; i < subordinates[currentAnimationType].Count; i ++)
				{
					BuildingAnimatorSubordinate sub = subordinates[currentAnimationType][i];
					// Subordinates listed for both the old and the new type keep running across
					// the switch.
					if (!sub.AnimationTypes.Contains(type))
					{
						sub.Stop();
						sub.gameObject.SetActive(false);
					}
				}
			}
		}
		//Activate type
		if (subordinates.ContainsKey(type))
		{
			foreach(BuildingAnimatorSubordinate sub in subordinates[type])
			{
				// A subordinate is placed on the animator's attach point with the matching name
				// (if none matches, its parent is left as is), else on AttachPointGO, else on the
				// animator's own transform.
				if (animator != null && sub.AttachPointName != string.Empty)
				{
					IList<UnityEngine.Transform> attachPoints = animator.GetAttachmentPoints();
					for (int j = 0; j < attachPoints.Count; j ++)
					{
						Transform att = attachPoints[j];
						if (att.name == sub.AttachPointName)
						{
							sub.transform.parent = att;
                            sub.transform.localPosition = Vector3.zero;
							break;
						}
					}
				}
				else if (sub.AttachPointGO != null)
				{
					sub.transform.parent = sub.AttachPointGO.transform;
				}
				else if(animator != null)
				{
					sub.transform.parent = animator.transform;
				}
				
				// Only ManualTriggerOnly subordinates are started here, and only if they weren't
				// already running for the previous type and the current damage lies within their
				// range; other trigger types are left to SetDamagePercentage.
				if (!sub.AnimationTypes.Contains(currentAnimationType) && sub.Trigger == BuildingAnimatorSubordinate.TriggerMethod.ManualTriggerOnly)
				{
					if (CurrentDamagePercentage < sub.MinDamagePercentage || CurrentDamagePercentage > sub.MaxDamagePercentage)
					{
						continue;
					}
					
					sub.gameObject.SetActive(true);
				    sub.Play();
				}
			}
		}
		
		currentAnimationType = type;
		
		// The value passed equals CurrentDamagePercentage, so no range crossing is seen and this
		// call starts nothing; it only switches off one-direction subordinates of the new type
		// whose range excludes the current value.
		SetDamagePercentage(CurrentDamagePercentage);
	}
	
	private void FindSubordinates()
	{
		subordinates = new Dictionary<AnimationTypes, List<BuildingAnimatorSubordinate>>();
		// Without includeInactive, Unity's GetComponentsInChildren skips inactive objects, so
		// subordinates that are already inactive at this point are not registered.
		BuildingAnimatorSubordinate[] allSubs = GetComponentsInChildren<BuildingAnimatorSubordinate>();
		
		for (int i = 0; i < allSubs.Length; i ++)
		{
			BuildingAnimatorSubordinate sub = allSubs[i];
			// A subordinate with several types is added to each of their lists, then stopped and
			// hidden until SetSubordinates or SetDamagePercentage starts it.
			sub.SetRoot(this);
			foreach(AnimationTypes type in sub.AnimationTypes)
			{
				if (!subordinates.ContainsKey(type))
				{
					subordinates[type] = new List<BuildingAnimatorSubordinate>();
				}
				subordinates[type].Add(sub);
			}
			sub.Stop();
			sub.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Used in conjunction with pooled objects. All subordinates in the object hierarchy will register here until the parent object is destroyed.
	/// </summary>
	/// <param name="sub"></param>
	public void AddSubordinate(BuildingAnimatorSubordinate sub)
	{
		sub.gameObject.SetActive(false);
		// The coroutine is started by name, so renaming add would break this only at run time; the
		// object is hidden now but registered later.
		StartCoroutine("add", sub);
		
	}
	
	//Wait until the end of the frame to add it so it's not added to lists before it's destroyed
	IEnumerator add(BuildingAnimatorSubordinate sub)
	{
		yield return waitForEndOfFrame;
		
		sub.SetRoot(this);
		
		if (subordinates == null)
		{
			FindSubordinates();
		}
		
		for (int i = 0; i < sub.AnimationTypes.Count; i ++)
		{
			AnimationTypes type = sub.AnimationTypes[i];
			// FindSubordinates runs first above if no Play method has built the lists yet.
			if (!subordinates.ContainsKey(type))
			{
				subordinates[type] = new List<BuildingAnimatorSubordinate>();
			}
			subordinates[type].Add(sub);
		}
	}
	
	public void RemoveSubordinate(BuildingAnimatorSubordinate sub)
	{
		StartCoroutine("remove", sub);
	}

	IEnumerator remove(BuildingAnimatorSubordinate sub)
	{
		yield return waitForEndOfFrame;
		// Expects each type the subordinate lists to already be a key in subordinates, as add
		// makes sure.
		for (int i = 0; i < sub.AnimationTypes.Count; i++)
		{
			subordinates[sub.AnimationTypes[i]].Remove(sub);
		}
	}

	
	public bool Rotates()
	{
		// While the building is alive the cached answer is reused; after death it is recomputed
		// once and then kept for good, so HasAnimation is asked at most twice. With no animator,
		// false is returned and nothing is cached.
		if (rotatecheckcached)
		{
			if (rotatecheckafterdeathcached || this.building.IsAlive())
			{
				return this.rotatecheck;
			}
		}

		if (animator == null)
		{
			return false;
		}
		
		this.rotatecheck = animator.HasAnimation("rotate");
		rotatecheckcached = true;
		if (!building.IsAlive())
		{
			rotatecheckafterdeathcached = true;
		}
		return rotatecheck;
	}
	
	public void PlayRotate(GarleVel.Utils.Facing newFacing)
	{
		if (!Rotates())
		{
			return;
		}
		
		// Any rotation in progress is cancelled first, by name, so these strings must match the
		// method names.
		CancelInvoke("FinishedRotating");
		StopCoroutine("UpdateFacingForwards");
		StopCoroutine("UpdateFacingBackwards");
		
		if (Facing == newFacing)
		{
			return;
		}
		if (newFacing == GarleVel.Utils.Facing.NONE)
		{
			throw new UnityException("Invalid rotation target: " + newFacing);
		}
		
		int startIndex = DirectionUtils.FacingTo16wayIndex(Facing);
		int count = DirectionUtils.FacingTo16wayIndex(newFacing);
		
		// The 16 facings are 22.5 degrees apart.
		float startRot = startIndex * 22.5f;
		float newRot = count * 22.5f;
		
		// Mathf.DeltaAngle gives the shortest signed turn: index 14 to 2 is 315° to 45°, +90, so
		// indexChange is 4 forwards; 2 to 14 is -90, so -4 backwards. An exact half turn gives
		// +180 and goes forwards.
		float delta = Mathf.DeltaAngle(
			startRot,
			newRot
		);
		
		int indexChange = (int)(delta / 22.5f);
		bool backwards = indexChange < 0;
		
		if (!backwards)
		{
			//Rotating forwards is the easy/normal way
			if (animator != null)
			{
				float duration = animator.GetAnimationDuration("rotate");
				
				// With a 1.6 s clip, turning 4 steps from index 14 starts playback at 1.4 s and
				// FinishedRotating stops it 0.4 s later.
				float secondsIn = (startIndex * duration) / 16;
				float secondsToCount = (indexChange * duration) / 16;
				
				animator.PlayFrom("rotate", secondsIn);
				
				Invoke("FinishedRotating", secondsToCount);
				StartCoroutine("UpdateFacingForwards");
			}
			
			return;
		}
		
		//Rotating backwards is done by playing "rotate" backwards
		if (animator != null)
		{
			float duration = animator.GetAnimationDuration("rotate_back");
			// The start offset is mirrored for the backwards clip: index 2 becomes 14, and index 0
			// goes to 16 and then back to 0.
			if (startIndex == 0)
			{
				startIndex = 16;
			}
			startIndex = 16 - startIndex;
			
			float secondsIn = (startIndex * duration) / 16;
			// indexChange is negative here, so it is negated to get a positive wait.
			float secondsToCount = -indexChange * (duration / 16);
			
			animator.PlayFrom("rotate_back", secondsIn);
			
			Invoke("FinishedRotating", secondsToCount);
			StartCoroutine("UpdateFacingBackwards");
		}
	}
	
	IEnumerator UpdateFacingForwards()
	{
		if (animator == null)
		{
			yield break;
		}
		int index = DirectionUtils.FacingTo16wayIndex(Facing);
		while (true)
		{
			// The first step happens before any wait, then one step per rotateWaitForSecs,
			// wrapping from 15 to 0; the loop runs until FinishedRotating or the next PlayRotate
			// stops it.
			index ++;
			if (index == 16)
			{
				index = 0;
			}
			
			Facing = DirectionUtils.Index16wayToFacing(index);
			
			yield return rotateWaitForSecs;
		}
	}
	
	IEnumerator UpdateFacingBackwards()
	{
		if (animator == null)
		{
			yield break;
		}
		int index = DirectionUtils.FacingTo16wayIndex(Facing);
		while (true)
		{
			// Mirrors UpdateFacingForwards, wrapping from 0 to 15.
			index --;
			if (index == -1)
			{
				index = 15;
			}
			
			Facing = DirectionUtils.Index16wayToFacing(index);
			
			yield return rotateBackWaitForSecs;
		}
	}
	/// <summary>
	/// Invoked after the computed turn time; stops the clip and whichever facing coroutine is
	/// running.
	/// </summary>
	void FinishedRotating()
	{
		if (animator != null)
		{
			animator.Stop();
		}
		StopCoroutine("UpdateFacingForwards");
		StopCoroutine("UpdateFacingBackwards");
	}
	
	public void SetDamagePercentage(float percentage)
	{
		if (subordinates == null || !subordinates.ContainsKey(currentAnimationType))
		{
			return;
		}
		
		// Negative values are clamped to 0. Only the current type's subordinates are checked, and
		// ManualTriggerOnly ones are left alone.
		if (percentage < 0)
		{
			percentage = 0f;
		}
		
		for (int i = 0; i < subordinates[currentAnimationType].Count; i ++)
		{
			BuildingAnimatorSubordinate sub = subordinates[currentAnimationType][i];
			switch (sub.Trigger)
			{
				// Starts when the value moves into [Min, Max] from either side and stops when it
				// moves out; with range 0.25–0.5, going from 0.6 to 0.4 starts it and from 0.4 to
				// 0.2 stops it.
				case BuildingAnimatorSubordinate.TriggerMethod.TriggerInBothDirections:
				{
					if (percentage <= sub.MaxDamagePercentage && percentage >= sub.MinDamagePercentage)
					{
						if (CurrentDamagePercentage > sub.MaxDamagePercentage || CurrentDamagePercentage < sub.MinDamagePercentage)
						{
							sub.gameObject.SetActive(true);
							sub.Play();
						}
					}
					else if(CurrentDamagePercentage <= sub.MaxDamagePercentage && CurrentDamagePercentage >= sub.MinDamagePercentage)
					{
						if (percentage > sub.MaxDamagePercentage || percentage < sub.MinDamagePercentage)
						{
							sub.gameObject.SetActive(false);
							sub.Stop();
						}
					}
					break;
				}
				case BuildingAnimatorSubordinate.TriggerMethod.TriggerOnlyWhenDecreasing:
				{
					// Starts only when the value drops into the range from above Max; leaving the
					// range either way stops it. With range 0.25–0.5, 0.6 to 0.4 starts it, but
					// 0.2 to 0.4 does not.
					if (CurrentDamagePercentage > sub.MaxDamagePercentage && percentage <= sub.MaxDamagePercentage && percentage >= sub.MinDamagePercentage)
					{
						sub.gameObject.SetActive(true);
						sub.Play();
					}
					else if (percentage > sub.MaxDamagePercentage || percentage < sub.MinDamagePercentage)
					{
						sub.gameObject.SetActive(false);
						sub.Stop();
					}
					break;
				}
				case BuildingAnimatorSubordinate.TriggerMethod.TriggerOnlyWhenIncreasing:
				{
					// The mirror case: starts only when the value rises into the range from below
					// Min.
					if (CurrentDamagePercentage < sub.MinDamagePercentage && percentage <= sub.MaxDamagePercentage && percentage >= sub.MinDamagePercentage)
					{
						sub.gameObject.SetActive(true);
						sub.Play();
					}
					else if (percentage > sub.MaxDamagePercentage || percentage < sub.MinDamagePercentage)
					{
						sub.gameObject.SetActive(false);
						sub.Stop();
					}
					break;
				}
			}
		}
		// Stored after the loop, so every comparison above uses the previous value.
		CurrentDamagePercentage = percentage;
	}
	
	public void listenForTrigger(ELNERO_SpriteAnimator.TriggerDelegate cb)
	{
		// Without an animator the delegate is not added; stopListeningForTrigger does the same.
		if (this.animator == null)
		{
			return;
		}
		this.animator.OnAnimationTrigger += cb;
	}

	public void stopListeningForTrigger(ELNERO_SpriteAnimator.TriggerDelegate cb)
	{
		if (this.animator == null)
		{
			return;
		}
		this.animator.OnAnimationTrigger -= cb;
	}
}
