/*
 * Holds what a battle actor is aiming at: a combat entity or, when no entity is set, a map
 * waypoint. The static factories fill in the entity, the waypoint and a remembered last location.
 * IsLocationChanged compares the current location with that memory, so a caller can detect that
 * the target has moved since its last check.
 */
using UnityEngine;

namespace GarleVel.Battle
{
    public class Target
    {
        /// <summary>
        /// The one-argument entity factory stores this placeholder as the waypoint. If the entity
        /// is later cleared with SetEntity(null), the target becomes a waypoint at this location.
        /// </summary>
        public static Vector2 emptyVector2 = new Vector2(-1000f, -1000f);
        private ICombatEntity entity;
        private Vector2 waypoint;
        private Vector2 lastTargetLocation;

        public override string ToString()
        {
            return string.Format("[Target]: {0}", entity == null ? waypoint.ToString() : entity.ToString());
        }

        public bool IsCombatEntity()
        {
            return entity != null;
        }

        public ICombatEntity GetEntity()
        {
            return entity;
        }

        public void SetEntity(ICombatEntity e)
        {
            entity = e;
        }

        public bool IsWaypoint()
        {
            return entity == null;
        }

        public Vector2 GetWaypointLocation()
        {
            return waypoint;
        }

        public void SetWaypoint(Vector2 location)
        {
            waypoint = location;
        }

        public static Target CreateForWaypoint(Vector2 loc)
        {
            Target t = new Target();
            t.waypoint = loc;
            t.lastTargetLocation = loc;

            return t;
        }

        public static Target CreateForCombatEntity(ICombatEntity tEntity)
        {
            Target t = new Target();
            t.entity = tEntity;
            t.waypoint = emptyVector2;
            t.lastTargetLocation = tEntity.GetTileMapBaseLoc();

            return t;
        }

        public static Target CreateForCombatEntity(ICombatEntity tEntity, Vector2 targetTile)
        {
            Target t = new Target();
            t.entity = tEntity;
            t.waypoint = targetTile;
            t.lastTargetLocation = tEntity.GetTileMapBaseLoc();

            return t;
        }

        /// <summary>
        /// Example: for a waypoint target created at (3,4), the first call returns false. After
        /// SetWaypoint((5,4)), one call returns true and later calls return false until the
        /// location changes again. For an entity target the waypoint is ignored and the entity's
        /// tile base location is tracked.
        /// </summary>
        public bool IsLocationChanged()
        {
            Vector2 loc;

            if (IsWaypoint())
            {
                loc = waypoint;
            }
            else
            {
                loc = entity.GetTileMapBaseLoc();
            }

            if (loc != lastTargetLocation)
            {
                lastTargetLocation = loc;
                return true;
            }

            return false;
        }

    }
}
