/*
 * Plays one sprite clip as part of a building's animation. Awake caches the sibling sprite and
 * sprite animator. Enabling and disabling registers and deregisters it for sorting with the
 * TileItem found by GetComponentInParents.
 */
using UnityEngine;

public class BuildingAnimatorSpriteSubordinate : BuildingAnimatorSubordinate {
	public bool AddFacing;

	public string AnimationName = "idle";

	public GameData.DrawOrderings DrawOrder = GameData.DrawOrderings.MAIN_SPRITES;
	public int SortingOffset = 1;

	private ELNERO_SpriteAnimator animator;
	public ELNERO_SpriteAnimator Animator {
		get { return animator; }
	}

	private ELNERO_Sprite sprite;
	public ELNERO_Sprite Sprite {
		get { return sprite; }
	}

	protected override void Awake() {
		base.Awake();
		sprite = GetComponent<ELNERO_Sprite>();
		animator = GetComponent<ELNERO_SpriteAnimator>();
	}

	public void OnEnable() {
		TileItem tileItem = gameObject.GetComponentInParents<TileItem>();
		if (tileItem != null) {
			tileItem.RegisterSortedSprite(this);
		}
	}

    public void OnDisable() {
		TileItem tileItem = gameObject.GetComponentInParents<TileItem>();
		if (tileItem != null) {
			tileItem.DeregisterSortedSprite(this);
		}
	}

    /// <summary>
    /// When AddFacing is set, SetRoot must have run first; for example "idle" plays "idle_"
    /// followed by Root.Facing's text. An empty name or a missing animator plays nothing.
    /// </summary>
    public override void Play() {
		if (AnimationName == string.Empty || animator == null) { return; }

		if (AddFacing) {
			animator.Play(AnimationName + "_" + Root.Facing.ToString());
		}
		else {
			animator.Play(AnimationName);
		}
	}

	/// <summary>
	/// Leaves the current clip running.
	/// </summary>
	public override void Stop() {
		// Do nothing.
	}

}
