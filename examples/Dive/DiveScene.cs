/*
 * Sets up the submarine scene in code and plays it through Engine, one frame call at a time. The
 * constructor resets Engine and creates every object as an inactive root or as a child of one. It
 * fills each script's fields by reflection with Set, and only then activates the roots, so Awake
 * and OnEnable see fully wired scripts. Play holds keys for a whole number of frames and puts the
 * camera on the submarine before each Engine.Frame. Run matches one command line against its
 * patterns, changes the scene or plays keys, and answers with Report's snapshot of positions,
 * sound, effects and UI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using static System.FormattableString;

/// <summary>
/// Does Unity's part: builds in code the submarine scene that a scene file would hold, with the
/// scripts' serialized fields set as the scene would, and plays it at 60 frames a second.
/// </summary>
public class DiveScene
{
    /// <summary>
    /// Length of one played frame. Play turns seconds into a whole count of these with Math.Round,
    /// so 1.5 s is 90 frames and 0.005 s is none.
    /// </summary>
    public const float FrameTime = 1 / 60f;

    public readonly Readme readme = ScriptableObject.CreateInstance<Readme>();
    public readonly Camera camera;
    public readonly Rigidbody submarine;
    public readonly PlayerController controller;
    public readonly PlayerAnimationHandler animationHandler;
    public readonly Animator animator;
    public readonly Transform propeller;
    public readonly ParticleSystem propellerParticles;
    /// <summary>
    /// The propeller script gets this same instance, so tests can evaluate it. It rises straight
    /// from 0 at speed 0 to 100 at 0.2, and Evaluate holds it at 0 for any negative speed.
    /// </summary>
    public readonly AnimationCurve speedToEmission = AnimationCurve.Linear(0, 0, 0.2f, 100);
    public readonly AudioSource engine;
    /// <summary>
    /// Runs from 0.8 at speed 0 to 1.6 at 0.2, so a speed of 0.1 gives a pitch of 1.2.
    /// </summary>
    public readonly AnimationCurve speedToPitch = AnimationCurve.Linear(0, 0.8f, 0.2f, 1.6f);
    public readonly AudioReverbZone reverb;
    public readonly GameObject splashIn, splashOut;
    public readonly CanvasGroup fader;
    public readonly CanvasGroup[] tips;
    public readonly SteamAudio steam;
    public readonly AudioSource steamSource;
    /// <summary>
    /// Steam value 0 to 1 maps straight to pitch 0.6 to 1.6, so 0.8 gives 1.4.
    /// </summary>
    public readonly AnimationCurve steamToPitch = AnimationCurve.Linear(0, 0.6f, 1, 1.6f);

    public DiveScene()
    {
        // Empties Engine's shared lists and clock left by any earlier scene, so this scene starts
        // at time 0 with only the objects made below.
        Engine.Reset();
        readme.title = "Dive";
        readme.icon = new Texture2D(1, 1);
        readme.sections = new[]
        {
            new Readme.Section { heading = "Drive", text = "KEYS SECONDS (w a s d, - for none), e.g. wd 1.5; look PITCH YAW" },
            new Readme.Section { heading = "Events", text = "freeze on|off, anim STATE, steam VALUE, steam off" },
        };

        camera = Add("Camera").AddComponent<Camera>();

        var sub = Add("Submarine");
        sub.tag = "Player";
        // Three units under the surface: the water trigger spans y from -100 to 0, so the
        // submarine starts inside it.
        sub.transform.position = new Vector3(0, -3, 0);
        submarine = sub.AddComponent<Rigidbody>();
        sub.AddComponent<BoxCollider>();
        animator = sub.AddComponent<Animator>();
        var propellers = new List<GameObject> { Add("Propeller L", sub), Add("Propeller R", sub) };
        foreach (var p in propellers) Add("Bubbles", p).AddComponent<ParticleSystem>();
        propeller = propellers[0].transform;
        propellerParticles = propeller.GetComponentInChildren<ParticleSystem>();
        animationHandler = Set(sub.AddComponent<PlayerAnimationHandler>(), ("_animator", animator), ("_propellers", propellers),
            ("_speedToParticleEmission", speedToEmission), ("_propellerTargetingSpeed", 90f));
        engine = sub.AddComponent<AudioSource>();
        // Added before the controller and filled in only after it, since each of the two scripts
        // has a field pointing at the other.
        var submarineAudio = sub.AddComponent<SubmarineAudio>();
        controller = Set(sub.AddComponent<PlayerController>(), ("_forward", Key("w")), ("_left", Key("a")), ("_back", Key("s")), ("_right", Key("d")),
            ("_strength", 20f), ("_playerRotationSpeed", 60f), ("_camera", camera), ("player", submarine), ("_playerAnimationHandler", animationHandler), ("_submarineAudio", submarineAudio));
        Set(submarineAudio, ("_audioSource", engine), ("_playerController", controller), ("_startAudio", Clip("EngineStart", 1)),
            ("_continualAudio", Clip("EngineRun", 2)), ("_stopAudio", Clip("EngineStop", 1.5f)), ("_speedToPitch", speedToPitch));

        var water = Add("Water");
        // The water object sits at the origin, so center (0, -50, 0) and size (1000, 100, 1000)
        // put the trigger's top face at y = 0, the surface.
        var volume = water.AddComponent<BoxCollider>();
        (volume.isTrigger, volume.center, volume.size) = (true, new Vector3(0, -50, 0), new Vector3(1000, 100, 1000));
        reverb = water.AddComponent<AudioReverbZone>();
        splashIn = Splash("SplashIn", 1.5f, 2);
        splashOut = Splash("SplashOut", 2.5f, 1);
        Set(water.AddComponent<WaterVolumeHandler>(), ("_linearDampingWater", 3f), ("_angularDampingWater", 8f), ("_linearDampingAir", 0.1f),
            ("_angularDampingAir", 0.5f), ("_waterPlane", water), ("_waterReverbZone", reverb), ("_playerCamera", camera), ("_waterSplashFXIn", splashIn),
            ("_waterSplashFXOut", splashOut), ("_fxCooldown", 0.5f), ("_playerController", controller), ("_playerPosition", sub.transform), ("_playerRB", submarine));

        var screen = Add("Fader");
        fader = screen.AddComponent<CanvasGroup>();
        Set(screen.AddComponent<ScreenFader>(), ("_fadeInTime", 2f));
        var tooltips = Add("Tooltips");
        tips = Enumerable.Range(1, 3).Select(i => Add($"Tip {i}", tooltips).AddComponent<CanvasGroup>()).ToArray();
        Set(tooltips.AddComponent<TooltipHandler>(), ("_tipDuration", 2f), ("_initialDelay", 3f), ("_delayBetween", 0.5f));

        var vent = Add("SteamVent");
        steamSource = vent.AddComponent<AudioSource>();
        steam = Set(vent.AddComponent<SteamAudio>(), ("_audioSource", steamSource), ("_startAudio", Clip("SteamStart", 0.5f)),
            ("_continualAudio", Clip("SteamLoop", 1)), ("_stopAudio", Clip("SteamStop", 0.8f)), ("_steamToPitch", steamToPitch));

        // Loaded: the roots become active, with their scripts' fields set.
        foreach (var root in Engine.objects.Where(o => !o.activeSelf).ToList()) root.SetActive(true);
    }

    /// <summary>A root stays inactive until the scene is loaded.</summary>
    static GameObject Add(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        // A child keeps activeSelf true, so activating its root brings the whole tree to life in
        // one SetActive call.
        if (parent != null) go.transform.parent = parent.transform;
        else go.SetActive(false);
        return go;
    }

    static T Set<T>(T script, params (string field, object value)[] fields)
    {
        // Fields are looked up on the static type T, public or private. A misspelled name makes
        // GetField return null and the call throw, and a value of the wrong type makes SetValue
        // throw.
        foreach (var (field, value) in fields)
            typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(script, value);
        return script;
    }

    static InputAction Key(string key) => new(key, binding: "<Keyboard>/" + key);

    /// <summary>
    /// A mono clip at 44100 Hz whose sample count sets its length: 1.5 s gives 66150 samples, which
    /// reads back as 1.5 s.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    static GameObject Splash(string name, float lifetime, float clipSeconds)
    {
        var fx = Engine.Prefab(name);
        fx.AddComponent<ParticleSystem>().main.startLifetime = lifetime;
        fx.AddComponent<AudioSource>().clip = Clip(name, clipSeconds);
        fx.AddComponent<SeppukuFX>();
        return fx;
    }

    public string Usage() => $"{readme.title}\n" + string.Concat(readme.sections.Select(s => $"{s.heading}: {s.text}\n"));

    /// <summary>Holds the keys (w a s d, - for none) for that long, at 60 frames a second.</summary>
    public void Play(string keys, float seconds)
    {
        // Only letters are held, so "-" holds nothing and "wd" holds both w and d for the whole
        // span.
        foreach (var key in keys.Where(char.IsLetter)) Keyboard.held.Add(key.ToString());
        for (var i = 0; i < Math.Round(seconds / FrameTime); i++)
        {
            // The follow camera's part: it stays at the submarine.
            camera.transform.position = submarine.transform.position;
            Engine.Frame(FrameTime);
        }
        // Released at the end, so the next Play or Run starts with no keys down.
        Keyboard.held.Clear();
    }

    /// <summary>
    /// Clones of the splash prefabs, because Instantiate copies the SeppukuFX component; the two
    /// prefabs themselves are left out.
    /// </summary>
    public IEnumerable<GameObject> Splashes => Engine.objects.Where(o => o.GetComponent<SeppukuFX>() != null && o != splashIn && o != splashOut);

    /// <summary>Plays one command line and tells the state after it.</summary>
    public string Run(string line)
    {
        // Empty entries are dropped, so extra spaces between words are harmless.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Invariant culture makes 1.5 read the same in any locale; text that is not a number
        // throws FormatException, which becomes the skipped message.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        try
        {
            switch (words)
            {
                // PITCH turns the camera about x and YAW about y: "look 0 90" swings forward from
                // +z to +x, and a negative pitch tips it upward.
                case ["look", _, _]: camera.transform.rotation = Quaternion.Euler(new Vector3(Number(1), Number(2), 0)); break;
                case ["freeze", "on" or "off"]: controller.movementDisabled = words[1] == "on"; break;
                case ["anim", var state]: animationHandler.HandleAnimation(state); break;
                // Comes before the steam VALUE case, so "off" is never parsed as a number.
                case ["steam", "off"]: steam.StopAudio(); break;
                // Number(1) is read before anything is assigned, so a bad value leaves the steam
                // untouched.
                case ["steam", _]: steam.steamValue = Number(1); steam.StartAudio(); break;
                // Last, so words taken by the cases above never count as keys. The key word must
                // be "-" or only the letters w, a, s and d, e.g. "ww 0.5".
                case [var keys, _] when keys == "-" || keys.All("wasd".Contains): Play(keys, Number(1)); break;
                default: return $"can't read '{line}', skipped";
            }
        }
        catch (FormatException)
        {
            return $"can't read '{line}', skipped";
        }
        return Report();
    }

    string Report()
    {
        var (steering, spin) = (propeller.localRotation.eulerAngles.y, propeller.localRotation.eulerAngles.z);
        var splashes = Splashes.Any() ? string.Join(", ", Splashes.Select(s => $"{s.name} at {s.transform.position}")) : "none";
        // Invariant writes every number with a dot. Steering above 180 is folded below zero, e.g.
        // 315 shows as -45.00.
        return Invariant($"""
            t={Time.time:F2}s
            submarine: position {submarine.transform.position}, speed {controller.speed:F3}, signedSpeed {controller.signedSpeed:F3}, underwater {controller.underwater}
            water: fog {RenderSettings.fog}, reverb {reverb.enabled}
            engine: clip {engine.clip?.name}, playing {engine.isPlaying}, pitch {engine.pitch:F2}
            propeller: steering {(steering > 180 ? steering - 360 : steering):F2}, spin {spin:F1}, emission {propellerParticles.emission.rateOverDistanceMultiplier:F1}, start speed {propellerParticles.main.startSpeedMultiplier:F2}
            animator: isWalking {animator.GetBool("isWalking")}, isRunning {animator.GetBool("isRunning")}, isBurrowed {animator.GetBool("isBurrowed")}
            splashes: {splashes}
            fader: alpha {fader.alpha:F2}
            tips: {string.Join(" ", tips.Select(t => t.alpha.ToString("F2", CultureInfo.InvariantCulture)))}
            steam: clip {steamSource.clip?.name}, playing {steamSource.isPlaying}, pitch {steamSource.pitch:F2}
            """);
    }
}
