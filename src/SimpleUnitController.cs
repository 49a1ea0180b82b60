/*
 * Drives a Unit from the keyboard: on key release it changes the animator's facing and animation,
 * deals damage to the unit, or queues a move order to the next of four fixed waypoints. Only one
 * key is handled per frame, in the order the else-if chain lists them.
 */
using UnityEngine;

using GarleVel.Battle;
using GarleVel.Utils;
using System;

[RequireComponent(typeof(Unit))]
public class SimpleUnitController : MonoBehaviour
{
    private UnitAnimator animator;
    private Unit unit;

    Vector2[] wayPoints;
    int currentWayPoint = -1;

	public SimpleUnitController()
	{
	}
	
	void Awake()
	{
		wayPoints = new Vector2[4];
		wayPoints[0] = new Vector2(100, 100);
		wayPoints[1] = new Vector2(50, 10);
		wayPoints[2] = new Vector2(100, 75);
		wayPoints[3] = new Vector2(0, 0);
	}
	
    void Start()
    {
        // Animator and Unit come from the same GameObject; Start runs after Awake, so the
        // waypoints exist before any input is read.
        animator = gameObject.GetComponent<UnitAnimator>();
		animator.Facing = Facing.SE;
        unit = gameObject.GetComponent<Unit>();
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.UpArrow))
        {
            animator.Facing = Facing.NORTH;
            animator.PlayWalk();
        }
		else if (Input.GetKeyUp(KeyCode.DownArrow))
        {
            animator.Facing = Facing.SOUTH;
            animator.PlayWalk();
        }	
        else if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            animator.Facing = Facing.WEST;
            animator.PlayWalk();
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            animator.Facing = Facing.EAST;
            animator.PlayWalk();
        }	
        else if (Input.GetKeyUp(KeyCode.A))
        {
            // The callback names DoNothing on this GameObject, which only logs the parameter it
            // receives.
            animator.PlayAttack(new Callback(gameObject, "DoNothing"));
        }	
        else if (Input.GetKeyUp(KeyCode.D))
        {
            animator.Facing = Facing.SOUTH;
            animator.PlayDeath(new Callback(gameObject, "DoNothing"));
        }	
        else if (Input.GetKeyUp(KeyCode.S))
        {
            animator.PlayIdle();
        }
        else if (Input.GetKeyUp(KeyCode.H))
        {
            unit.Hit(1000, null);
        }
        else if (Input.GetKeyUp(KeyCode.M))
        {
            // currentWayPoint starts at -1, so the first M press goes to index 0, and after index
            // 3 it wraps back to 0.
            currentWayPoint = (currentWayPoint + 1) % wayPoints.Length;
            unit.AddOrder(OrderFactory.CreateMoveOrder(Target.CreateForWaypoint(wayPoints[currentWayPoint]), unit));
        }
    }

    void DoNothing(System.Object param)
    {
        Debug.Log("Callback - params: " + param);
    }
}
