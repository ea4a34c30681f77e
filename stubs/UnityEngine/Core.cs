// Stand-in for the Unity engine: scene objects, script messages, coroutines and the player loop,
// written from Unity's documented behaviour for what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var clone = original.Clone(null, "(Clone)");
        (clone.transform.position, clone.transform.rotation) = (position, rotation);
        clone.LiveBehaviours().ForEach(Engine.Enable);
        return clone;
    }

    /// <summary>Done at the end of the frame.</summary>
    public static void Destroy(GameObject obj) => Engine.destroyQueue.Add(obj);

    public static T FindAnyObjectByType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
}

public sealed class GameObject : Object
{
    public string tag = "Untagged";
    public readonly Transform transform;
    internal readonly List<Component> components = new();
    internal bool prefab;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Engine.objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

    /// <summary>Active and in the scene: a prefab and its children get no messages.</summary>
    internal bool Live => activeInHierarchy && !InPrefab;
    bool InPrefab => prefab || (transform.parent?.gameObject.InPrefab ?? false);
    internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);
    internal List<MonoBehaviour> LiveBehaviours() => GetComponentsInChildren<MonoBehaviour>().Where(b => b.gameObject.Live).ToList();

    public void SetActive(bool value)
    {
        var before = LiveBehaviours();
        activeSelf = value;
        var after = LiveBehaviours();
        before.Except(after).ToList().ForEach(Engine.Disable);
        after.Except(before).ToList().ForEach(Engine.Enable);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        if (c is MonoBehaviour b && Live) Engine.Enable(b);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Includes inactive child objects, unlike Unity, whose GetComponentsInChildren without
    /// includeInactive skips them.
    /// </summary>
    public T[] GetComponentsInChildren<T>() => Tree().SelectMany(o => o.components.OfType<T>()).ToArray();

    /// <summary>Copies the object, its children and its components' field values.</summary>
    internal GameObject Clone(Transform parent, string suffix)
    {
        var clone = new GameObject(name + suffix) { tag = tag, activeSelf = activeSelf };
        (clone.transform.position, clone.transform.rotation, clone.transform.parent) = (transform.position, transform.rotation, parent);
        clone.components.AddRange(components.Select(c => c.CloneTo(clone)));
        foreach (var child in transform.children.ToList()) child.gameObject.Clone(clone.transform, "");
        return clone;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    internal Component CloneTo(GameObject owner)
    {
        var c = (Component)MemberwiseClone();
        c.gameObject = owner;
        return c;
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// Setting enabled here sends no OnEnable or OnDisable, unlike Unity, which sends them when a
    /// live script is switched.
    /// </summary>
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awake, started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var c = new Coroutine(this, routine);
        Engine.routines.Add(c);
        c.Advance();
        return c;
    }

    public void StopCoroutine(Coroutine routine) => routine.done = true;
}

public class Transform : Component
{
    Transform _parent;
    internal readonly List<Transform> children = new();
    /// <summary>
    /// Moving a parent leaves its children where they were, unlike Unity, where children move with
    /// their parent.
    /// </summary>
    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;
    /// <summary>Parent and child transforms are not composed here: local is the same as world.</summary>
    public Quaternion localRotation { get => rotation; set => rotation = value; }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Transform parent
    {
        get => _parent;
        set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
    }
}

public sealed class Coroutine
{
    internal readonly MonoBehaviour owner;
    readonly IEnumerator _routine;
    internal bool done;
    double _until;
    int _frame;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) => (this.owner, _routine) = (owner, routine);

    /// <summary>Not in the frame that it last ran in: null waits a frame.</summary>
    internal bool Ready => !done && _frame < Engine.frame && _routine.Current switch
    {
        WaitForSeconds => Engine.now >= _until - 1e-6,
        Coroutine c => c.done,
        _ => true,
    };

    internal void Advance()
    {
        _frame = Engine.frame;
        try { done = !_routine.MoveNext(); }
        catch (Exception e)
        {
            done = true;
            Console.Error.WriteLine(e);
        }
        if (!done && _routine.Current is WaitForSeconds w) _until = Engine.now + w.seconds;
    }
}

public sealed class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    /// <summary>
    /// Fixed at 0.02 s and read-only here; Unity's also defaults to 0.02 but can be set.
    /// </summary>
    public static float fixedDeltaTime => 0.02f;
    public static float time { get; internal set; }
}

/// <summary>Not Unity's API: the host's side, running the player loop as Unity would.</summary>
public static class Engine
{
    /// <summary>The scene's objects, prefabs included.</summary>
    public static readonly List<GameObject> objects = new();
    internal static readonly List<Coroutine> routines = new();
    internal static readonly List<GameObject> destroyQueue = new();
    static readonly HashSet<(BoxCollider, Rigidbody)> _inside = new();
    internal static double now;
    static double _fixedTime;
    internal static int frame;

    /// <summary>Clears the scene and the clock, for a new scene.</summary>
    public static void Reset()
    {
        objects.Clear();
        routines.Clear();
        destroyQueue.Clear();
        _inside.Clear();
        now = _fixedTime = frame = 0;
        Time.time = Time.deltaTime = 0;
    }

    /// <summary>An object that only Instantiate copies: it and its children get no messages.</summary>
    public static GameObject Prefab(string name) => new(name) { prefab = true };

    /// <summary>Plays one frame of the given length.</summary>
    public static void Frame(float deltaTime)
    {
        frame++;
        now += deltaTime;
        while (_fixedTime + Time.fixedDeltaTime <= now + 1e-6)
        {
            _fixedTime += Time.fixedDeltaTime;
            (Time.time, Time.deltaTime) = ((float)_fixedTime, Time.fixedDeltaTime);
            Send("FixedUpdate");
            Physics();
        }
        (Time.time, Time.deltaTime) = ((float)now, deltaTime);
        Send("Update");
        foreach (var c in routines.ToList().Where(c => c.Ready)) c.Advance();
        routines.RemoveAll(c => c.done);
        Live<AudioSource>().ForEach(source => source.Advance(deltaTime));
        foreach (var o in destroyQueue.SelectMany(o => o.Tree()).Distinct().ToList())
        {
            // Destroyed scripts get OnDisable but never OnDestroy, which Unity also sends.
            if (o.Live) o.components.OfType<MonoBehaviour>().ToList().ForEach(Disable);
            objects.Remove(o);
        }
        destroyQueue.Clear();
    }

    internal static List<T> Live<T>() => objects.Where(o => o.Live).SelectMany(o => o.components).OfType<T>().ToList();

    /// <summary>Start goes first, once, to any script that has not had it.</summary>
    static void Send(string message)
    {
        foreach (var b in Live<MonoBehaviour>().Where(b => !b.started && b.enabled))
        {
            b.started = true;
            Call(b, "Start");
        }
        foreach (var b in Live<MonoBehaviour>().Where(b => b.enabled)) Call(b, message);
    }

    static void Physics()
    {
        var bodies = Live<Rigidbody>();
        bodies.ForEach(body => body.Step(Time.fixedDeltaTime));
        foreach (var box in Live<BoxCollider>().Where(b => b.isTrigger))
            foreach (var body in bodies.Where(r => r.GetComponent<Collider>() != null))
            {
                var inside = box.Contains(body.transform.position);
                if (inside ? !_inside.Add((box, body)) : !_inside.Remove((box, body))) continue;
                // Only the trigger's own scripts are told, unlike Unity, which also tells the
                // scripts on the entering body.
                foreach (var b in box.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList())
                    Call(b, inside ? "OnTriggerEnter" : "OnTriggerExit", body.GetComponent<Collider>());
            }
    }

    internal static void Enable(MonoBehaviour b)
    {
        // A disabled script gets no Awake here, unlike Unity, which calls Awake once its object is
        // active whether or not the script is enabled.
        if (!b.enabled) return;
        if (!b.awake) Call(b, "Awake");
        b.awake = true;
        Call(b, "OnEnable");
    }

    internal static void Disable(MonoBehaviour b)
    {
        if (!b.enabled) return;
        Call(b, "OnDisable");
        routines.ForEach(c => c.done |= c.owner == b);
    }

    /// <summary>Calls a message, private or public; its exception is written out and the frame goes on.</summary>
    static void Call(MonoBehaviour b, string message, params object[] args)
    {
        try
        {
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, args);
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine(e.InnerException);
        }
    }
}

public sealed class SerializeField : Attribute { }

public sealed class HideInInspector : Attribute { }

public sealed class HeaderAttribute(string header) : Attribute
{
    public readonly string header = header;
}

public sealed class SpaceAttribute : Attribute { }
