// Stand-in for the Unity engine: the built-in components and assets that src/ uses, doing their
// part plainly: no rendering, no sound output, rigid bodies as points.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum ForceMode { VelocityChange = 2 }

public class Rigidbody : Component
{
    public Vector3 velocity, angularVelocity;
    public bool useGravity = true;
    public float linearDamping, angularDamping = 0.05f;

    /// <summary>
    /// The mode is ignored and the force is added to the velocity as is, which Unity does only for
    /// VelocityChange; Unity scales the other modes by mass or by the time step.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;

    internal void Step(float dt)
    {
        if (useGravity) velocity += new Vector3(0, -9.81f, 0) * dt;
        velocity *= 1 / (1 + dt * linearDamping);
        angularVelocity *= 1 / (1 + dt * angularDamping);
        transform.position += velocity * dt;
        var turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
        if (turn > 0) transform.rotation = Quaternion.AngleAxis(turn, angularVelocity) * transform.rotation;
    }
}

public class Collider : Component
{
    public bool isTrigger;
}

public class BoxCollider : Collider
{
    public Vector3 center, size = new(1, 1, 1);

    internal bool Contains(Vector3 point)
    {
        var d = point - transform.position - center;
        // The box is tested axis-aligned at the object's position, ignoring rotation and scale,
        // unlike Unity's collider, which turns and scales with its transform.
        return Math.Abs(d.x) <= size.x / 2 && Math.Abs(d.y) <= size.y / 2 && Math.Abs(d.z) <= size.z / 2;
    }
}

public class AudioClip : Object
{
    public float length { get; private set; }

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, length = (float)lengthSamples / frequency };
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool loop;
    public float pitch = 1;
    float _time;
    public bool isPlaying { get; private set; }

    public void Play()
    {
        _time = 0;
        isPlaying = clip != null;
    }

    internal void Advance(float dt)
    {
        if (!isPlaying) return;
        _time += dt * pitch;
        if (_time < clip.length) return;
        if (loop) _time %= clip.length;
        else isPlaying = false;
    }
}

public class AudioReverbZone : Behaviour { }

public class Camera : Behaviour { }

public static class RenderSettings
{
    public static bool fog { get; set; }
}

public class CanvasGroup : Behaviour
{
    public float alpha = 1;
    public bool interactable = true, blocksRaycasts = true;
}

public class Texture2D : Object
{
    public Texture2D(int width, int height) { }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
}

public class Animator : Behaviour
{
    readonly Dictionary<string, bool> _bools = new();

    /// <summary>The stand-in has no animation clips, so a state has nothing to play.</summary>
    public void Play(string stateName) { }

    public void SetBool(string name, bool value) => _bools[name] = value;
    public bool GetBool(string name) => _bools.GetValueOrDefault(name);
}

public class ParticleSystem : Component
{
    /// <summary>Classes here, so that a module taken from the system writes through to it, as Unity's do.</summary>
    public MainModule main { get; } = new();
    public EmissionModule emission { get; } = new();

    public class MainModule
    {
        public MinMaxCurve startLifetime = 5;
        public float startSpeedMultiplier = 1;
    }

    public class EmissionModule
    {
        public float rateOverDistanceMultiplier = 1;
    }

    public struct MinMaxCurve
    {
        public float constant;
        public static implicit operator MinMaxCurve(float constant) => new() { constant = constant };
    }
}
