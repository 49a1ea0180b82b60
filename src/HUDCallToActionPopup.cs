/*
 * Shows a call-to-action marker on a building and fades its background, arrow and label in each
 * time it becomes visible. Each manager update sets visibility from the building's collect effect
 * and from any building placement in progress, then raises UpdateStatusEvent with that building.
 * CleanUp finishes any running fade and drops all handlers before the popup goes back to the pool.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using System;
using GameData;

public class HUDCallToActionPopup : HUDPopup
{
	public class HUDCallToActionUpdateEventArgs : EventArgs
	{
		public Building building;
		public HUDCallToActionUpdateEventArgs(Building b)
		{
			building = b;
		}
	}

	protected GoTween tweenBGSpriteFade;
	protected GoTween tweenArrowSpriteFade;
	protected GoTween tweenTextFade;

	protected GoTweenConfig tweenSpriteConfigFade;
	protected GoTweenConfig tweenTextConfigFade;

	public UISprite backgroundSprite;
	public UISprite arrowSprite;
	public ELNERO_UILabel textMesh;
	public float tweenFadeSecs = 0.75f;

	/// <summary>
	/// One args instance is reused for every raise of UpdateStatusEvent, with only its building
	/// changed, so it holds the current building only during the call.
	/// </summary>
	private HUDCallToActionUpdateEventArgs updateArgs = new HUDCallToActionUpdateEventArgs(null);

	private const int X_PADDING = 16;

	public event EventHandler<HUDCallToActionUpdateEventArgs> UpdateStatusEvent;

	public string text
	{
		get
		{
			return textMesh.text;
		}
		set
		{
			if (textMesh.text == value)
			{
				return;
			}
			textMesh.text = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (backgroundSprite != null)
		{
			var colour = backgroundSprite.color;
			// Each fade config tweens to the colour the sprite or label has at Awake, so those
			// inspector colours are the fully faded-in look.
			tweenSpriteConfigFade = new GoTweenConfig()
					   .colorProp("color", colour)
					   .setEaseType(GoEaseType.QuadOut);
		}

		if (textMesh != null)
		{
			var colour = textMesh.color;
			tweenTextConfigFade = new GoTweenConfig()
					   .colorProp("color", colour)
					   .setEaseType(GoEaseType.QuadOut);
		}
	}

	public void FadeIn()
	{
		if (tweenBGSpriteFade != null && tweenBGSpriteFade.isValid())
		{
			return;
		}

		// All three start fully transparent in the background's colour. The arrow then tweens with
		// the background's config, and the label tweens with its own.
		Color newColour = backgroundSprite.color;
		newColour.a = 0;
		backgroundSprite.color = newColour;
		arrowSprite.color = newColour;
		textMesh.color = newColour;

		tweenBGSpriteFade = new GoTween(backgroundSprite, tweenFadeSecs, tweenSpriteConfigFade);
		Go.addTween(tweenBGSpriteFade);

		tweenArrowSpriteFade = new GoTween(arrowSprite, tweenFadeSecs, tweenSpriteConfigFade);
		Go.addTween(tweenArrowSpriteFade);

		tweenTextFade = new GoTween(textMesh, tweenFadeSecs, tweenTextConfigFade);
		Go.addTween(tweenTextFade);
	}

	public override void CleanUp()
	{
		base.CleanUp();

		if (tweenBGSpriteFade != null && tweenBGSpriteFade.isValid())
		{
			// Jumping each tween to its end before destroying it leaves the colours at their full
			// targets, so a pooled popup is not reused while half transparent.
			tweenBGSpriteFade.goTo(tweenFadeSecs);
			Go.removeTween(tweenBGSpriteFade);
			tweenBGSpriteFade.destroy();
		}

		if (tweenArrowSpriteFade != null && tweenArrowSpriteFade.isValid())
		{
			tweenArrowSpriteFade.goTo(tweenFadeSecs);
			Go.removeTween(tweenArrowSpriteFade);
			tweenArrowSpriteFade.destroy();
		}

		if (tweenTextFade != null && tweenTextFade.isValid())
		{
			tweenTextFade.goTo(tweenFadeSecs);
			Go.removeTween(tweenTextFade);
			tweenTextFade.destroy();
		}

		if (UpdateStatusEvent != null)
		{
			UpdateStatusEvent = null;
		}
	}

	/// <summary>
	/// Hidden while the building's collect effect is playing or while a new building is being
	/// placed.
	/// </summary>
	private bool ShouldShowPopup()
	{
		bool show = true;
		if (tile.AmountCollectEffect != null)
		{
			show = !tile.AmountCollectEffect.IsPlaying();
		}
		if (show && BaseInitialBuildingPlacementStateController.Instance != null)
		{
			show = !BaseInitialBuildingPlacementStateController.Instance.PlacingNewBuilding;
		}
		return show;
	}

	public override void UpdateStatus(Building tile)
	{
		base.UpdateStatus(tile);

		bool t = ShouldShowPopup();
		IsShowing = t;

		if (this.UpdateStatusEvent != null)
		{
			this.updateArgs.building = tile;
			this.UpdateStatusEvent(this, this.updateArgs);
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		FadeIn();
	}
}
