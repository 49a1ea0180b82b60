/*
 * Controls one movie segment, which is a GameObject switched on by Activate and off by Terminate.
 * Init gathers, once, its child UITexture objects whose names start with Layer. Activate can also
 * override the duration of every active UITweener under the segment with tweenDuration. The layer
 * list stays empty until Init runs, and calling Init again adds the same layers a second time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SegmentAnimationController: MonoBehaviour {

/***********************************************************************************************************/
/*** PUBLIC VARIABLES DECLARATION																		     ***/
/***********************************************************************************************************/
  public float tweenDuration;

/***********************************************************************************************************/
/*** PRIVATE VARIABLES DECLARATION																		     ***/
/***********************************************************************************************************/
  protected List<UITexture> layers = new List<UITexture>();
	
/***********************************************************************************************************/
/*** PUBLIC       METHODS 																				 ***/
/***********************************************************************************************************/
  public void Init() {
    // Passing true includes inactive children, so layers are found even while the segment is
    // hidden.
    UITexture[] candidates = this.gameObject.GetComponentsInChildren<UITexture>(true);

    for (var i=0; i <candidates.Length;i++) {
      if (candidates[i].name.StartsWith("Layer")) {
        layers.Add(candidates[i]);
      }
    }

    // Sorted by name with culture-aware string.CompareTo, character by character, so Layer10 sorts
    // before Layer2.
    layers.Sort(NameComparer.Comparer);
  }

  public void Activate() {
    this.gameObject.SetActive(true);

    // don't want a zero duration tween!
    if (tweenDuration > 1.0f) {
      // Only values above 1.0 override; at 1.0 or below, the tweeners keep their own durations.
      // The search runs after SetActive(true) without the include-inactive flag, so tweeners on
      // children that are still inactive keep their durations.
      UITweener[] uiTweeners = this.gameObject.GetComponentsInChildren<UITweener>();
      foreach (UITweener uiTweener in uiTweeners) {
        uiTweener.duration = tweenDuration;
      }
    }
  }

  public void Terminate() {
    this.gameObject.SetActive(false);
  }

/***********************************************************************************************************/
/*** PRIVATE      METHODS 																				 ***/
/***********************************************************************************************************/
  private class NameComparer : IComparer<UITexture> {
    public static readonly NameComparer Comparer = new NameComparer();

    public int Compare(UITexture o1, UITexture o2) {
      return o1.name.CompareTo(o2.name);
    }
  }
}
