/*
 * Computes launch velocities and positions along a projectile path for three trajectory kinds.
 * GetLaunchTrajectory returns an initial velocity, and GetCurrentPosition takes that same vector
 * and elapsed time, so both calls must use the same TrajectoryType. Direct moves in a straight
 * line at constant speed, while Low and High solve the launch angle for a fixed speed and add
 * gravity over time.
 */
using UnityEngine;

using System;

public static class Ballistics
{
	public enum TrajectoryType
	{
		Direct,
		Low,
		High
	}

	/// <summary>
	/// Copied once from Physics.gravity when the class is first used; GetCurrentPosition uses the
	/// whole vector, LaunchVector only its y component.
	/// </summary>
	public static Vector3 gravity = Physics.gravity;

	public static Vector3 GetLaunchTrajectory(Vector3 source, Vector3 target, float speed, TrajectoryType type)
	{
		switch (type)
		{
			case TrajectoryType.Low:
				return LaunchVector(source, target, speed, false);
			case TrajectoryType.High:
				return LaunchVector(source, target, speed, true);
			case TrajectoryType.Direct:
			default:
				return speed * (target - source).normalized;
		}
	}

	public static Vector3 GetCurrentPosition(Vector3 source, Vector3 trajectory, float t, TrajectoryType type)
	{
		switch (type)
		{
			case TrajectoryType.Low:
			case TrajectoryType.High:
				return source + (trajectory * t) + (0.5f * gravity * t * t);
			case TrajectoryType.Direct:
			default:
				return source + (trajectory * t);
		}
	}

	static Vector3 LaunchVector(Vector3 source, Vector3 target, float speed, bool useHighArc)
	{
		double root;
		
		var delta = target - source;
		var horizontalVector = new Vector3(delta.x, 0, delta.z);
		var deltaDir = horizontalVector.normalized;
		var r = horizontalVector.magnitude;

		var deltaY = delta.y;
		var v = speed;
		var g = gravity.y;
		
		var v2 = v * v;

		// Discriminant of the fixed-speed angle equation; if it is negative the target is out of
		// reach. For example, r = 10, deltaY = 0, v = 10 and g = -10 give 10000 - 10000 = 0, a
		// single solution.
		root = v2 * v2 - g * (g * r * r - 2 * deltaY * v2);

		if (root >= 0)
		{
			root = System.Math.Sqrt(root);

			var denom = g * r;
			if (denom != 0)
			{
				// In that example atan(100 / -100) = -45°, and the horizontal direction is rotated
				// in the vertical plane by that angle; the + root branch gives the steeper arc.
				var angle = System.Math.Atan( (v2 + (useHighArc ? root : -root)) / denom );
				deltaDir = Quaternion.AngleAxis(-(float)angle * Mathf.Rad2Deg, Vector3.Cross(deltaDir, Vector3.up)) * deltaDir;
			}
			return deltaDir * speed;
		}

		// A zero vector is how callers learn that no arc reaches the target.
		return Vector3.zero;
	}
}
