/*
 * Moves a unit in one arcing hop from the first to the last point of its path instead of walking
 * each tile. Setting SmallerTilePath trims the path to its endpoints, derives the multi-tile path
 * from the unit and resets timing. Act lazily picks the path matching the unit's footprint and, on
 * its first call, inserts a raised apex and starts a scale tween. It then passes the timing and
 * path to unit.Jump on each call. Cancel ends the action, lets the unit finish jumping, and
 * empties the paths and tween.
 */
using System;
using System.Linq;
using UnityEngine;
using GarleVel.Utils;

namespace GarleVel.Battle
{
	/// <summary>
	/// Jump actions for enemies.
	/// </summary>
	public class JumpAction : BattleAction
	{
		public Target target;
		public Unit unit;
		public UnitAnimator animator;
		public Vector3 jumpStartLocation;
		public Vector3 jumpTargetLocation;
		private GoTweenChain jumpTweenChain;
		private GoTweenConfig tweenConfig;

		// Small velocities speed up the jump, large velocities slow it down.
		private static float SPEED_JUMP_MULTIPLIER = 0.5f;
		// Maximum jump this unit makes in Y axis (in Unity Units).
		private static float MAX_JUMP_HEIGHT_UNITY_UNITS = 2;

		~JumpAction()
		{
			smallerTilePath.Clear();
			smallerTilePath = null;
			biggerTilePath.Clear();
			biggerTilePath = null;
		}

		public ELNERO_List<Vector3> SmallerTilePath
		{
			get { return smallerTilePath; }
			set 
			{
				// The list is kept by reference and trimmed in place, so the caller's list changes
				// too. Resetting the times and the cached active path makes the next Act start a
				// fresh jump.
				smallerTilePath = value;
				jumpStartTime = -1f;
				jumpTotalTime = -1f;
				hasStarted = false;
				RemoveAllButStartAndEndFromPath(smallerTilePath);

				if (unit != null)
				{
					biggerTilePath = unit.CalculateBiggerPath( smallerTilePath );
				}
				actActivePath = null;
			}
		}

		public ELNERO_List<Vector3> BiggerTilePath
		{
			get { return biggerTilePath; }
		}

		public JumpAction(IActionManager m)
			: base(m)
		{
		}

		private ELNERO_List<Vector3> isCompleteActivePath;
		private ELNERO_List<Vector3> actActivePath;
		protected ELNERO_List<Vector3> smallerTilePath = new ELNERO_List<Vector3>();
		protected ELNERO_List<Vector3> biggerTilePath = new ELNERO_List<Vector3>();

		private bool hasStarted = false;
		private float jumpStartTime = -1;
		private float jumpTotalTime = -1;
		/// <summary>
		/// Re-picks by footprint on each call. Completes once that path is empty, which Cancel
		/// causes.
		/// </summary>
		public override bool IsComplete ()
		{
			isCompleteActivePath = unit != null && !unit.IsSingleTileFootprint ? BiggerTilePath : SmallerTilePath;
			bool complete = isCompleteActivePath.Count == 0;
			return complete;
		}
	
		private void RemoveAllButStartAndEndFromPath(ELNERO_List<Vector3> path)
		{
			// Paths of two points or fewer are left as they are, and the start and target
			// locations are then not updated.
			if (path.Count <= 2)
				return;

			jumpStartLocation = path[0];
			jumpTargetLocation = path[path.Count - 1];
			path.Clear();
			path.Add(jumpStartLocation);
			path.Add(jumpTargetLocation);
		}

		public override bool Think()
		{
			return true;
		}

		public ELNERO_List<Vector3> ActActivePath
		{
			get
			{
				if (actActivePath == null)
				{
					actActivePath = unit != null && !unit.IsSingleTileFootprint ? BiggerTilePath : SmallerTilePath;
				}
				return actActivePath;
			}
			private set { actActivePath = value; }
		}

		private Vector2 tweenSquishSize = new Vector2( 1.0f, 0.9f );
		private Vector2 tweenStretchSize = new Vector2( 1.0f, 1.15f );
		private float tweenSquishSecs = 0.05f;
		
		public override void Act()
		{
			hasStarted = true;
			if (ActActivePath.Count > 1)
			{
				animator.Facing = DirectionUtils.DetermineDirection(unit.MyTransform.position, ActActivePath[ActActivePath.Count - 1]);
				animator.PlayWalk();

				// jumpStartTime stays -1 until the first Act, so the apex and tween are set up
				// once per jump. Duration is speed times 0.5: a speed of 2 gives a 1 s jump.
				if (jumpStartTime == -1)
				{
					jumpStartTime = Time.time;
					if (unit != null)
					{
						jumpTotalTime = unit.GetSpeed() * SPEED_JUMP_MULTIPLIER;
					}
					else
					{
						jumpTotalTime = 1 * SPEED_JUMP_MULTIPLIER;
					}

					// Calculate a mid-point somewhere along the path to pop up from
					Vector3 midPoint = ( ActActivePath[0] + ActActivePath[ ActActivePath.Count - 1 ] ) / 2.0f;
					// Example: start (0,0,0) and end (4,0,2) give an apex of (2,2,1), and the path
					// becomes start, apex, end. This edits the shared path list itself.
					midPoint.y += MAX_JUMP_HEIGHT_UNITY_UNITS;
					ActActivePath.Insert( 1, midPoint ); // Insert somewhere early on

					// Add a tween to make the unit appear bigger in mid-air.
					CleanupTweens();
					tweenConfig = new GoTweenConfig().vector3Prop( "Scale", new Vector3( unit.MySprite.GetScale().x * tweenSquishSize.x, unit.MySprite.GetScale().y * tweenSquishSize.y, 1f ), false )
						.setEaseType( GoEaseType.QuadInOut );
					GoTween twSquish = new GoTween( unit.MySprite, tweenSquishSecs, tweenConfig );

					tweenConfig = new GoTweenConfig().vector3Prop( "Scale", new Vector3( unit.MySprite.GetScale().x * tweenStretchSize.x, unit.MySprite.GetScale().y * tweenStretchSize.y, 1f ), false )
						.setEaseType( GoEaseType.CircInOut );
					GoTween twStretch = new GoTween( unit.MySprite, jumpTotalTime - tweenSquishSecs, tweenConfig );

					tweenConfig = new GoTweenConfig().vector3Prop( "Scale", new Vector3( unit.MySprite.GetScale().x, unit.MySprite.GetScale().y, 1f ), false )
						.setEaseType( GoEaseType.Linear );
					jumpTweenChain = new GoTweenChain( new GoTweenCollectionConfig() );
					// Stretches to 115% height for all but the last 0.05 s, squashes to 90% for
					// 0.05 s, then returns to the scale captured at jump start in 0.01 s.
					jumpTweenChain.append( twStretch ).append( twSquish ).append( new GoTween( unit.MySprite, 0.01f, tweenConfig ) ).autoRemoveOnComplete = true;
					jumpTweenChain.play();
				}
				unit.Jump(jumpStartTime, jumpTotalTime, ActActivePath);
			}
		}

		public override void Cancel()
		{
			Complete();
			// FinishJumping is only called once Act has run.
			if (hasStarted && unit != null)
			{
				unit.FinishJumping(ActActivePath);
			}

			hasStarted = false;
			SmallerTilePath.Clear();
			BiggerTilePath.Clear();

			ActActivePath.Clear();
			// Dropping the cache lets ActActivePath pick again after new paths are set.
			actActivePath = null;

			animator.PlayIdle();

			CleanupTweens();
		}

		private void CleanupTweens()
		{
			// Nulling the chain avoids destroying it twice. Act calls this before building a new
			// chain.
			if (jumpTweenChain != null)
			{
				jumpTweenChain.destroy();
				jumpTweenChain = null;
			}
		}
	}
}
