/*
 * Maps between 3D vectors and the XZ ground plane, dropping or zeroing y, and rotates vectors
 * within that plane.
 */
using UnityEngine;

// Helper functions to use with extention method syntax

public static class Helpers
{

    public static Vector3 ToVector3(this Vector2 v)
    {
        return new Vector3(v.x, 0, v.y);
    }

    public static Vector2 ToVector2(this Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// Mathf.Sign gives 1 for zero, so zero counts as positive: 0 and 5 match, but 0 and -5 don't.
    /// </summary>
    public static bool IsSameSign(this float f, float other)
    {
        return Mathf.Sign(f) == Mathf.Sign(other);
    }

    public static Vector3 Rotate(this Vector3 v, float degrees)
    {
        return v.ToVector2().Rotate(degrees).ToVector3();
    }

    /// <summary>
    /// Counter-clockwise rotation: (1, 0) turned by 90 degrees becomes (0, 1). The Vector3 overload
    /// therefore turns (1, 0, 0) into (0, 0, 1) and loses y.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        var sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        var cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

        var tx = v.x;
        var ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }

    public static Vector3 RotateAroundPivot(this Vector3 v, Vector3 pivot, float degrees)
    {
        return Rotate(v - pivot, degrees) + pivot;
    }

    public static Vector2 RotateAroundPivot(this Vector2 v, Vector2 pivot, float degrees)
    {
        return Rotate(v - pivot, degrees) + pivot;
    }
}
