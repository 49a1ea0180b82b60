using UnityEngine;

/// <summary>
/// Per-finger press state. fingerId -1 marks an unused slot. inputDownSuccessful is true only
/// between an accepted press and its release.
/// </summary>
public class ClickClass
{
	public int fingerId;
	public Vector2 position;
	public Vector2 deltaPosition;
	public bool inputDownSuccessful;
	
	public ClickClass()
	{
		fingerId = -1;
		inputDownSuccessful = false;
	}
}

public abstract class InputStateController : ELNERO_MonoBehaviour
{
	protected int touchCount;
	public int TouchCount
	{
		get
		{
			return touchCount;
		}
		set
		{
			touchCount = value;
		}
	}
	
	/// <summary>
	/// Five slots, indexed directly by fingerId; ids outside 0 to 4 are ignored by the input
	/// manager.
	/// </summary>
	protected ClickClass[] clicks = new ClickClass[5];
	public ClickClass[] Clicks
	{
		get
		{
			return clicks;
		}
	}
	
	public bool ClicksFingerIdIsValid(int fingerId)
	{
		if (fingerId >= clicks.Length || fingerId < 0)
		{
			return false;
		}
		return true;
	}
	
	public int GetValidTouchCount()
	{
		int validTouchCount = 0;
		for (int i = 0; i < clicks.Length; i++)
		{
			// A slot counts only if it holds a real finger and its press was accepted, not merely
			// because it is non-null.
			if (clicks[i] != null && clicks[i].fingerId != -1 && clicks[i].inputDownSuccessful)
			{
				validTouchCount++;
			}
		}
		return validTouchCount;
	}
	
	/// <summary>
	/// Runs on both pause and resume, clearing every slot so a press cut off by backgrounding never
	/// gets a release.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus)
	{
		//Need to reinitialize the clicks class when the application enter background or foreground since this information is invalid
		//but the data is still stored
		for (int i = 0; i < clicks.Length; i++)
		{
			clicks[i] = new ClickClass();
		}
	}
	
	public abstract void InitFromTileMap();
	public abstract void ClickDown(ClickClass click);
	public abstract void ClickStationary(ClickClass click);
	public abstract void ClickDrag(ClickClass click);
	public abstract void ClickUp(ClickClass click);
	
	public abstract void MouseScroll();
	/// <summary>
	/// This is the method to process constant push events that everyframe we know the user is not touching the screen
	/// </summary>
	public abstract void ProcessNoInput();
	
	/// <summary>
	/// Called right after the state controller starts being used
	/// </summary>
	public virtual void EnterState()
	{
	}

	/// <summary>
	/// Called right before a new state controller replaces the current
	/// </summary>
	public virtual void ExitState()
	{
	}
}
