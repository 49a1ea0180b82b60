/*
 * Wraps Unity distance calls; DistanceTileBased truncates the straight-line distance toward zero,
 * so 2.9 becomes 2.
 */
using UnityEngine;

namespace GarleVel.Utils
{
    public static class TileMapUtils
    {
        public static int DistanceTileBased(Vector2 startPoint, Vector2 endPoint)
        {
            float distance = Vector2.Distance(startPoint, endPoint);
            return (int)distance;
        }

        public static float DistanceWorldBased(Vector3 startPoint, Vector3 endPoint)
        {
            return Vector3.Distance(startPoint, endPoint);
        }
    }
}
