/*
 * Forwards drag and press input from a quest button to an assigned HUDSpringPosition, and logs an
 * error at start if none is assigned.
 */
using UnityEngine;

public class HUDQuestButton : MonoBehaviour
{
	public HUDSpringPosition HUDSpring;
	//used for QUE-526 - weirdness with scroll view's dragging
	private void Start()
	{
		if(HUDSpring == null)
		{
			Debug.LogError("HUDQuestButton: No reference to HUDSpring script.");
		}
	}

	public void OnDrag(Vector2 delta)
	{
		if(HUDSpring != null)
		{
			HUDSpring.Drag();
		}
	}

	public void OnPress(bool pressed)
	{

		if(HUDSpring != null)
		{
			HUDSpring.Press(pressed);
		}
	}

}
