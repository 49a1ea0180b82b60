/*
 * Slides an item along its local x axis between a closed and an opened anchor, driven either by a
 * touch drag or by a spring animation. A press records the touch hit point and builds a plane
 * facing the item. Each drag raycasts the touch onto that plane and passes only the item-local x
 * part of the movement to MoveAbsolute. MoveAbsolute sets Opening or Closing from the direction of
 * movement and snaps to an end when the item overshoots it. On release, the trip transform's world
 * x is compared with the left and right trip transforms to choose Open, Close or the last drag
 * direction. Open and Close start a SpringPosition whose finish callback sets the final state and
 * raises FinishedOpening or FinishedClosing.
 */
using UnityEngine;
using System;

public class HUDSpringPosition : MonoBehaviour
{
	public enum PositionState
	{
		Opened = 0,
		Opening = 1,
		Closing = 2,
		Closed = 3
	}

	public Transform item;
	public Transform closedPosition;
	public Transform openedPosition;
	
	public Transform tripPosition;
	public Transform leftTripPosition;
	public Transform rightTripPosition;

	public bool startOpened =true;

	public event EventHandler<EventArgs> FinishedOpening;

	public event EventHandler<EventArgs> FinishedClosing;
	
	private SpringPosition spring;
	
	private Vector2 dragStartOffset = Vector2.zero;
	private bool dragStarted;
	
	/// <summary>
	/// This starting value is overwritten in Start, which snaps to one end according to
	/// startOpened.
	/// </summary>
	PositionState state = PositionState.Closed;
	
	public PositionState State
	{
		get
		{
			return state;
		}
	}
	
	public float springStrength = 3.0f;
	
	void Start()
	{
		if (startOpened)
		{
			SnapOpen();
		}
		else
		{
			SnapClosed();
		}
	}
	
	void OnDrag(Vector2 delta)
	{
		Drag();
	}
	
	/// <summary>
	/// -10 means no touch owns the drag. The first Drag claims the current touch id, and releasing
	/// that same touch sets the value back to -10.
	/// </summary>
	private int dragID = -10;
	private Vector3 lastPos;
	private Plane dragPlane;

	void OnPress(bool pressed)
	{
		Press(pressed);
	}
	
	/// <summary>
	/// True only when the item's x lies inclusively between closed x and opened x. This assumes
	/// closed x is no greater than opened x.
	/// </summary>
	public bool shouldMove
	{
		get
		{
			if (item.localPosition.x <= openedPosition.localPosition.x && item.localPosition.x >= closedPosition.localPosition.x)
			{
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Overshooting an end snaps to that end. The snap also sets the resting state and cancels any
	/// running spring.
	/// </summary>
	void ClampPosition()
	{
		if (item.localPosition.x > openedPosition.localPosition.x)
		{
			SnapOpen();
		}
		else if (item.localPosition.x < closedPosition.localPosition.x)
		{
			SnapClosed();
		}
	}
	
	public void MoveAbsolute(Vector3 absolute)
	{
		// The world offset is turned into item space by taking the difference between its
		// inverse-transformed point and the inverse-transformed origin.
		Vector3 a = item.InverseTransformPoint(absolute);
		Vector3 b = item.InverseTransformPoint(Vector3.zero);
		Vector3 v = a - b;
		item.localPosition += v;

		// A zero x movement leaves the state unchanged.
		if (v.x < 0)
		{
			state = PositionState.Closing;
		}
		else if (v.x > 0)
		{
			state = PositionState.Opening;
		}
		
		ClampPosition();
	}
	
	public void Press(bool pressed)
	{
		// Both press-down and release reset the drag-start tracking, so the next Drag records a
		// fresh start offset.
		dragStarted = false;
		dragStartOffset = Vector2.zero;
		
		if (enabled && item.gameObject.activeSelf) 
		{
			if (!pressed && dragID == UICamera.currentTouchID)
			{
				dragID = -10;
			}
            
			// Outside the open/closed range, a press sets up no drag and a release makes no
			// open/close decision.
			if (!shouldMove) return;
			
			if (pressed)
			{
				RemoveSpringComponent();

				// Store the remember the initial state
				lastPos = UICamera.lastHit.point;
				// The plane passes through the hit point, with its normal along the item's back
				// direction. Drag raycasts every touch onto this plane.
				dragPlane = new Plane(item.rotation * Vector3.back, lastPos);

				// Force second drag(first clamp) instantly to snap to position 0 or 1
				Vector3 newPos = item.localPosition;
				// For example, x 12.6 becomes 13 and y becomes 0.
				newPos.x = Mathf.Round(newPos.x);
				newPos.y = 0;
				
				item.localPosition = newPos;

			}
			else
			{
                float TripX, LeftTripX, RightTripX;
                TripX = tripPosition.position.x;
                LeftTripX = leftTripPosition.position.x;
                RightTripX = rightTripPosition.position.x;
                // Example: trip 5, left 10, right 20 opens; trip 15 follows the Opening/Closing
                // state and does nothing if the item is at rest; trip 25 closes. Ties with either
                // edge match no branch.
                if (TripX < LeftTripX && TripX < RightTripX)
                {
                    Open();
                }
                else if (TripX > LeftTripX && TripX < RightTripX)
                {
                    if (state == PositionState.Opening)
                    {
                        Open();
                    }
                    else if (state == PositionState.Closing)
                    {
                        Close();
                    }

                }
                else if (TripX > LeftTripX && TripX > RightTripX)
                {
                    Close();
                }
                
            }
        }
	}
	
	public void Drag()
	{
		if (enabled && item.gameObject.activeSelf)
		{
			// The first Drag after a release claims the current touch id.
			if (dragID == -10)
			{
				dragID = UICamera.currentTouchID;
			}

			// Prevent the press-and-hold tooltip from showing
			UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

			if (!dragStarted)
			{
				dragStarted = true;
				// The totalDelta at the moment the drag is recognised is subtracted from every
				// later touch position, so movement made before the drag began is not applied.
				dragStartOffset = UICamera.currentTouch.totalDelta;
			}
			
			Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos - dragStartOffset);
			float dist = 0.0f;
			
			if (dragPlane.Raycast(ray, out dist))
			{
				Vector3 currentPos = ray.GetPoint(dist);
				// lastPos advances on each call, so each Drag moves the item only by the change
				// since the previous hit.
				Vector3 offset = currentPos - lastPos;
				lastPos = currentPos;
				
				// When x is zero the offset skips conversion, and zeroing y and z then leaves a
				// zero vector.
				if (offset.x != 0f)
				{
					offset = item.InverseTransformDirection(offset);
				}
				
				offset.y = 0f;
				offset.z = 0f;
				
				// Only item-local x motion survives. It is converted back to a world direction for
				// MoveAbsolute.
				offset = item.TransformDirection(offset);
				MoveAbsolute(offset);
			}
		}
	}
	
	/// <summary>
	/// While open or opening the item closes; while closing or closed it opens.
	/// </summary>
	public void Toggle()
	{
		switch (state)
		{
		case PositionState.Opened: case PositionState.Opening: Close(); break;
		case PositionState.Closing: case PositionState.Closed: Open(); break;
		}
	}
	
	public void SnapOpen()
	{
		item.localPosition = openedPosition.localPosition;
		state = PositionState.Opened;
		RemoveSpringComponent();
	}
	
	public void SnapClosed()
	{
		item.localPosition = closedPosition.localPosition;
		state = PositionState.Closed;
		RemoveSpringComponent();
	}
	
	/// <summary>
	/// Destroying the spring stops an animation in progress from fighting a snap or a new drag.
	/// </summary>
	private void RemoveSpringComponent()
	{
		if (spring != null)
		{
			Destroy(spring);
			spring = null;
		}
	}
	
	public void Open()
	{
		// The spring is kept so that RemoveSpringComponent can cancel it. The final Opened state
		// is set only when the spring's onFinished fires.
		spring = SpringPosition.Begin(item.gameObject, openedPosition.localPosition, springStrength);
		spring.onFinished = OnFinishedOpening;
		state = PositionState.Opening;
	}
	
	public void Close()
	{
		spring = SpringPosition.Begin(item.gameObject, closedPosition.localPosition, springStrength);
		spring.onFinished = OnFinishedClosing;
		state = PositionState.Closing;
	}

	/// <summary>
	/// Runs from the spring's onFinished after Close.
	/// </summary>
	void OnFinishedClosing()
	{
		state = PositionState.Closed;
		
		if (FinishedClosing != null)
			FinishedClosing(this, EventArgs.Empty);
	}

	void OnFinishedOpening()
	{
		state = PositionState.Opened;
		
		if (FinishedOpening != null)
			FinishedOpening(this, EventArgs.Empty);
	}
}
