using UnityEngine;

/// <summary>
/// Used on to allow certain UI elements to be passable. Understand that if there's anything else behind the object
/// tagged with GUITouchPassThrough that gets triggered automatically when pressing on this object. It's only
/// intended for visual UI elements that are not going to be interacted with.
/// </summary>
public class GUITouchPassThrough : ELNERO_MonoBehaviour
{
}
