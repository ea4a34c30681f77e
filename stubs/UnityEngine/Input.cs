// Stand-in for the Unity engine: input actions bound to keys of a stand-in keyboard.
using System.Collections.Generic;

namespace UnityEngine.InputSystem;

public class InputAction
{
    readonly string _key;
    bool _enabled;

    /// <summary>The binding names a key, such as "&lt;Keyboard&gt;/w".</summary>
    public InputAction(string name = null, string binding = null) => _key = binding?[(binding.LastIndexOf('/') + 1)..];

    public void Enable() => _enabled = true;
    public void Disable() => _enabled = false;
    public bool IsPressed() => _enabled && Keyboard.held.Contains(_key);
}

/// <summary>Not Unity's API: the keys that the host holds down, by name ("w").</summary>
public static class Keyboard
{
    public static readonly HashSet<string> held = new();
}
