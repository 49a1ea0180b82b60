/*
 * Flies a pooled projectile along a quadratic Bezier curve from a launch point to where its target
 * stood at launch, then applies the ability. Play sets up the curve and the flight time, or
 * resolves the hit at once when the target is no farther from the attacker than the launch point.
 * Update then moves the projectile each frame and calls HitTarget when the time runs out or, for
 * direct fire, when it comes within HitTolerance of the target. Subclasses override
 * ProjectileImpact to change what a hit does.
 */
using UnityEngine;
using System;
using GarleVel.Utils;
using GarleVel.Battle;

public class ProjectileBasic : AttackEffect
{
	public float Speed = 1.0f;
	public bool DirectFire = true;
	public float HitTolerance = 1.0f;
	public bool ballistic = true;	

    protected float start_time;
    protected float flight_time;
    protected ICombatEntity launcher_entity;
    ICombatEntity projectile_target;
    protected Vector3 start_pos;
    protected Vector3 angle_point;
    protected Vector3 end_pos;
	
	public string launchEffect;
	public string launchSound;
	public string hitEffect;
	public string targetEffect;
	public string targetSound;
	
	Ability hitAbility;
	
	public override void Play(ICombatEntity launcher, Ability ability, Transform launchPoint, ICombatEntity target)
	{		
		if(target == null)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(gameObject);
			return;
		}
		
		hitAbility = ability;

        transform.position = launchPoint.position;
        // Restarts each child particle system from time zero so that a reused projectile starts
        // fresh.
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            ps.Simulate(0, false, true);
            ps.Play(false);
        }

        // remember spawning source
        launcher_entity = launcher;
        start_time = Time.time;
        projectile_target = target;
        start_pos = launchPoint.position;
        // end_pos is fixed here, so the flight does not follow a target that moves afterwards.
        end_pos = target.GetGameObject().transform.position;

		if (!string.IsNullOrEmpty(launchEffect))
		{
			GameObject tmpObject = Singleton<ObjectManager>.Instance.GetObject(launchEffect);
			tmpObject.transform.position = start_pos;
            tmpObject.transform.up = launchPoint.right;
			ParticleSystem ps = tmpObject.GetComponentInChildren<ParticleSystem>();
            if (ps != null)
            {
                ps.startRotation = Mathf.Deg2Rad * (-90f - tmpObject.transform.localEulerAngles.z);
            }
            
            // A flipped launcher animator turns the launch effect, and its particle start
            // rotation, by half a turn.
            if (launcher_entity is Unit && launcher_entity.GetGameObject().GetComponentInChildren<UnitAnimator>().flipped)
            {
                if (ps != null)
                {
                    ps.startRotation += (float)Math.PI;
                }
                tmpObject.transform.Rotate(new Vector3(0, 0, 1), 180);
            }
		}

		SoundManager.PlaySoundAndForget(launchSound);
        Vector3 attackerPos = launcher.GetGameObject().transform.position;
        float distAttackerToProjectile = (attackerPos - launchPoint.position).magnitude;

        // The projectile flies only when the launch point is nearer the attacker than the target
        // is, or lies within HitTolerance of the attacker. Otherwise the target is no farther away
        // than the launch point and is hit at once.
        if (distAttackerToProjectile < (attackerPos - target.GetGameObject().transform.position).magnitude ||
            distAttackerToProjectile < HitTolerance)
        {
            // move projectile back to original position
            transform.position = start_pos;
            transform.up = launchPoint.right;

            // allow launcher to adjust landing position
            Vector3 desiredDirection = launchPoint.right;
            // Straight north or south shots start the curve straight up or down. Non-ballistic
            // shots aim along the chord itself, which puts the control point on the chord's
            // midpoint and makes the path a straight line.
            var direction = DirectionUtils.determine8WayDirection(start_pos, end_pos);
            if (direction == Facing.NORTH)
            {
                desiredDirection = Vector3.up;
            }
            else if (direction == Facing.SOUTH)
            {
                desiredDirection = Vector3.down;
            }

            if (ballistic == false)
            {
                desiredDirection = (end_pos - start_pos).normalized;
            }

            angle_point = determineMiddlePoint(start_pos, desiredDirection, end_pos);

            // projectile has to stay above straight line from start to end.
            // or at least the y, if start > end, x if not
            Vector3 midPoint = start_pos + (end_pos - start_pos) / 2.0f;
            Vector3 minPoint = midPoint - (angle_point - midPoint);

            // Mirrors the control point through the chord's midpoint when it lies lower, so the
            // arc bows upward. For example, start (0,0), end (4,0) and control (2,-1) give a
            // mirror of (2,1), and that point is used.
            if (angle_point.y < minPoint.y)
            {
                angle_point = minPoint;
            }

            // A control point reaching past the end in x is pulled back along the same direction
            // from the midpoint. Since a1 has unit length, hyp1 equals adjacent1 / |a1.x|: with
            // midpoint (2,0), end (4,0) and a1 (0.6,0.8), the new point is (4, 2.67).
            if (Mathf.Abs(angle_point.x - start_pos.x) > Mathf.Abs(end_pos.x - start_pos.x))
            {
                Vector3 a1 = angle_point - midPoint;
                a1.Normalize();

                float adjacent1 = Mathf.Abs(end_pos.x - midPoint.x);
                float angle1 = Mathf.Atan(a1.y / a1.x);
                float hyp1 = adjacent1 / Mathf.Cos(angle1);
                angle_point = midPoint + a1 * hyp1;
            }

            // Speed multiplies the curve length, so it acts as seconds per world unit. A length of
            // 5 with Speed 0.2 flies for 1 second, and a larger Speed means a slower projectile.
            flight_time = Speed*MathHelperUtils.QuadraticBezierCurveLength(start_pos, angle_point, end_pos, 10);
        }
        else
        {
            // move projectile all the way forward - it will hit anyways
            transform.position = end_pos;
            ProjectileImpact(hitAbility, target);
            Singleton<ObjectManager>.Instance.ReturnObject(gameObject);
        }
	}
	
	/// <summary>
	/// Returns the point along startAngle from start whose projection onto the chord lands on its
	/// midpoint, for use as the curve's control point. For example, start (0,0), end (4,0) and
	/// direction (0.707,0.707) give an angle of 45 degrees, d1 = 2.83 and a result of (2,2);
	/// startAngle must have unit length for this.
	/// </summary>
	public static Vector3 determineMiddlePoint(Vector3 start, Vector3 startAngle, Vector3 end)
	{      
		/* Determines the distance of the middle point M above BC
		 * using angle(BAM) and half the distance |BC| as:
		 * cos(BAM) = 0.5 * |BC| / d1
		 * where again d1 is |AM|
		 */
		Vector3 bcDir = (end - start).normalized;
		
		float halfBC = (end - start).magnitude * 0.5f;
		float bam = Vector3.Angle(bcDir, startAngle);

		float d1 = halfBC / Mathf.Cos(Mathf.Deg2Rad *  bam);
		
		return start + startAngle * d1;
	}
	
	/// <summary>
	/// Spawns the hit effect and sound at the current position, resolves the impact against the
	/// stored target and returns the projectile to the pool.
	/// </summary>
	void HitTarget()
	{
		if (!string.IsNullOrEmpty(hitEffect))
		{
			GameObject tmpObject = Singleton<ObjectManager>.Instance.GetObject(hitEffect);
			tmpObject.transform.position = transform.position;
		}
		if (!string.IsNullOrEmpty(HitSound))
		{
			SoundManager.PlaySoundAndForget(HitSound);
		}

		ProjectileImpact(hitAbility, projectile_target);
		Singleton<ObjectManager>.Instance.ReturnObject(gameObject);
	}
	
	public void Update()
	{
		// Have target - dead or not?
		if (projectile_target == null || projectile_target.GetGameObject() == null)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(gameObject);			
			return;
		}

		// Already flew to time?
		if (Time.time > start_time + flight_time)
		{
            HitTarget();
		}
		else
		{
            // normal flying
            float fraction = (Time.time - start_time) / flight_time;
            if (fraction < 0.0f)
            {
                return;
            }
            else if (fraction > 1.0f)
            {
                HitTarget();
            }
            else
            {
                transform.position = MathHelperUtils.QuadraticBezierCurve(start_pos, angle_point, end_pos, fraction);

                //helping to set the rotation in its forward vector

                Vector3 tangent = MathHelperUtils.QuadraticBezierCurveTangent(start_pos, angle_point, end_pos, fraction);
                transform.up = tangent.normalized;

                // if we are directfire, then we need to check dist to the target, if too close, we should destroy ourself
                if (DirectFire == true)
                {
                    // Measured against the target's current position, so a direct-fire shot can
                    // hit early when the target is on its path.
                    if ((projectile_target.GetGameObject().transform.position - transform.position).magnitude < HitTolerance)
                    {
                        HitTarget();
                    }
                }
            }
		}
	}
	
	protected virtual void ProjectileImpact(Ability ability, ICombatEntity target)
	{
		if (target == null)
            return;

		// is launcher_target still alive?
		if (target == null || target.GetGameObject() == null)
		{
			Singleton<ObjectManager>.Instance.ReturnObject(gameObject);			
			return;
		}
		
		// continued flying, after target was moved, so direct fire projectile fires wide
		Vector3 actualPos = target.GetGameObject().transform.position;
        // Compares the target's position now with end_pos from launch, so a target that moved more
        // than HitTolerance away during the flight is unaffected.
        if ((actualPos - end_pos).magnitude < HitTolerance)
            ability.Apply(launcher_entity, target);
	}
}
