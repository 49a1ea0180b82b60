/*
 * Makes a workshop sprite pulse: a ping-pong tween that loops without end fades the sprite's color
 * toward transparent white while active, and the renderer is hidden whenever the tween is stopped.
 */
using UnityEngine;

public class BuildingAnimatorWorkshopSubordinate : BuildingAnimatorSpriteSubordinate {
	public float TweenDuration = 0.8f;

	private GoTween tween;
	private bool tweensetup = false;

	private bool tweenactive = false;

	GoTweenConfig gc = new GoTweenConfig()
	.colorProp("color", new Color(1f, 1f, 1f, 0f), false)
		.setIterations(-1, GoLoopType.PingPong)
		.setEaseType(GoEaseType.SineInOut);

	/// <summary>
	/// Builds and registers the tween with Go only on the first call; later calls restart the same
	/// tween.
	/// </summary>
	public void PlayTween() {
  		if (!tweensetup) {
			tweensetup = true;
			tween = new GoTween(Sprite, TweenDuration, gc);
			Go.addTween(tween);
		}
 		tweenactive = true;
		tween.restart();
		gameObject.GetComponent<Renderer>().enabled = true;
	}

	public void StopTween() {
  		if (tweensetup) {
			tween.pause();
  		}
 	 	tweenactive = false;
	  	gameObject.GetComponent<Renderer>().enabled = false;
 	}

	/// <summary>
	/// Hides the renderer again every frame while inactive.
	/// </summary>
	void Update () {
  		if (!tweenactive) {
			gameObject.GetComponent<Renderer>().enabled = false;
  		}
	}

	public override void Stop() {
  		StopTween();
		base.Stop();
	}

	void OnDestroy () {
		Stop();
	}
}
