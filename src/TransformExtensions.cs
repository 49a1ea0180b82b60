/*
 * Puts a transform at its parent's origin, unrotated and unscaled.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void LocalPRSReset(this Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localScale = Vector3.one;
        t.localRotation = Quaternion.identity;
    }
}
