using UnityEngine;

/// <summary>
/// A collection of utilities for detecting if objects are inside the colliders for other objects 
/// </summary>
public static class ColliderUtils 
{
    /// <summary>
    /// Tests if a point is within a polygon (using the x/y only)
    /// </summary>
    /// <param name="polyPoints"></param>
    /// <param name="point"></param>
    /// <returns></returns>
    public static bool MeshColliderContainsPoint(Vector3[] polyPoints, Vector3 point)
    {
        int j = polyPoints.Length - 1;
        bool inside = false;
        // Even-odd ray test along +x: j trails i, so every edge is visited, including the one from
        // the last point back to the first. An empty array returns false, and z is ignored.
        for (int i = 0; i < polyPoints.Length; j=i++)
        {
            // The half-open y test skips horizontal edges, so the division below never has a zero
            // denominator. Points exactly on an edge may land on either side.
            if ((polyPoints[i].y <= point.y && point.y < polyPoints[j].y || polyPoints[j].y <= point.y && point.y < polyPoints[i].y) &&
                (point.x < (polyPoints[j].x - polyPoints[i].x) * (point.y - polyPoints[i].y) / (polyPoints[j].y - polyPoints[i].y) + polyPoints[i].x))
            {
                inside = !inside;
            }
        }

        return inside;
    }
}
