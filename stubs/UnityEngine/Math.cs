// Stand-in for the Unity engine: vectors, quaternions, Mathf and curves as Unity documents them.
using System;
using System.Linq;
using Q = System.Numerics.Quaternion;
using V = System.Numerics.Vector3;

namespace UnityEngine;

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => default;
}

/// <summary>
/// As a record struct, == compares exactly, unlike Unity's Vector3, whose == treats vectors closer
/// than about 1e-5 as equal.
/// </summary>
public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 right => new(1, 0, 0);
    public float magnitude => MathF.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    /// <summary>
    /// Only vector times number is defined here; Unity also accepts number times vector.
    /// </summary>
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    /// <summary>The unsigned angle in degrees, signed by which side of the axis the turn goes.</summary>
    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        var d = from.magnitude * to.magnitude;
        var angle = d < 1e-15f ? 0 : MathF.Acos(Math.Clamp(Dot(from, to) / d, -1, 1)) * Mathf.Rad2Deg;
        return angle * Mathf.Sign(Dot(axis, Cross(from, to)));
    }

    internal V N => new(x, y, z);
    internal static Vector3 From(V v) => new(v.X, v.Y, v.Z);
    public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
}

/// <summary>
/// Here == is exact as well, whereas Unity's Quaternion == treats nearly equal rotations as equal.
/// </summary>
public record struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion identity => new(0, 0, 0, 1);
    Q N => new(x, y, z, w);
    static Quaternion From(Q q) => new(q.X, q.Y, q.Z, q.W);

    public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.N * b.N);
    public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(V.Transform(v.N, q.N));

    /// <summary>Turns about z, then x, then y, in degrees.</summary>
    public static Quaternion Euler(Vector3 euler) =>
        AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);

    internal static Quaternion AngleAxis(float degrees, Vector3 axis) =>
        From(Q.CreateFromAxisAngle(V.Normalize(axis.N), degrees * Mathf.Deg2Rad));

    /// <summary>The angles that Euler takes back to this rotation, each in 0..360.</summary>
    public Vector3 eulerAngles => new(
        Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
        Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
        Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

    static float Degrees(float radians)
    {
        var d = radians * Mathf.Rad2Deg % 360;
        return d < 0 ? d + 360 : d;
    }

    public static Quaternion Inverse(Quaternion q) => From(Q.Inverse(q.N));

    public static float Angle(Quaternion a, Quaternion b)
    {
        var dot = MathF.Min(MathF.Abs(Q.Dot(a.N, b.N)), 1);
        return dot > 1 - 1e-6f ? 0 : MathF.Acos(dot) * 2 * Mathf.Rad2Deg;
    }

    /// <summary>The angle in 0..360 degrees about the axis.</summary>
    public void ToAngleAxis(out float angle, out Vector3 axis)
    {
        var q = Q.Normalize(N);
        angle = 2 * MathF.Acos(Math.Clamp(q.W, -1, 1)) * Mathf.Rad2Deg;
        var s = MathF.Sqrt(1 - q.W * q.W);
        axis = s < 1e-6f ? Vector3.right : new Vector3(q.X, q.Y, q.Z) / s;
    }

    public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
    {
        var angle = Angle(from, to);
        return angle == 0 ? to : From(Q.Slerp(from.N, to.N, MathF.Min(1, maxDegreesDelta / angle)));
    }
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
    public static float Sign(float f) => f >= 0 ? 1 : -1;
    public static float Abs(float f) => MathF.Abs(f);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    public static float MoveTowards(float current, float target, float maxDelta) =>
        MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;
}

public record struct Keyframe(float time, float value, float inTangent = 0, float outTangent = 0);

public class AnimationCurve
{
    readonly Keyframe[] _keys;
    public AnimationCurve(params Keyframe[] keys) => _keys = keys.OrderBy(k => k.time).ToArray();

    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
    {
        var slope = (valueEnd - valueStart) / (timeEnd - timeStart);
        return new(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
    }

    /// <summary>Hermite between keys by their tangents, held at the end values outside them.</summary>
    public float Evaluate(float time)
    {
        if (time <= _keys[0].time) return _keys[0].value;
        for (var i = 1; i < _keys.Length; i++)
        {
            if (time > _keys[i].time) continue;
            Keyframe a = _keys[i - 1], b = _keys[i];
            var d = b.time - a.time;
            var u = (time - a.time) / d;
            return (2 * u * u * u - 3 * u * u + 1) * a.value + (u * u * u - 2 * u * u + u) * d * a.outTangent
                + (3 * u * u - 2 * u * u * u) * b.value + (u * u * u - u * u) * d * b.inTangent;
        }
        return _keys[^1].value;
    }
}
