/*
 * Checks the Dive scene end to end. Each test builds a fresh DiveScene, drives it with Run, Play
 * or direct Engine.Frame calls, and reads component state straight off the scene's fields. Every
 * DiveScene resets Engine's static lists, so tests must not run in parallel, which the assembly
 * attribute ensures. PlayUntil steps one frame at a time toward a condition, and Clip pairs an
 * audio source's clip name with whether it plays.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The stand-in's scene is one for the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DiveTests
{
    const float Frame = DiveScene.FrameTime;

    static void PlayUntil(DiveScene scene, string keys, Func<bool> done)
    {
        // At most 600 frames, 10 s at 60 fps. The assert then fails if the condition never came
        // true, rather than looping on.
        for (var i = 0; i < 600 && !done(); i++) scene.Play(keys, Frame);
        Assert.True(done());
    }

    static (string, bool) Clip(AudioSource source) => (source.clip?.name, source.isPlaying);

    // One test a job, in the order of shared/JOBS.md.

    [Fact]
    public void Drive_HoldingWPushesAlongTheCameraAndTurnsTheHullToIt()
    {
        var scene = new DiveScene();
        // Yaw 90 points the camera along +x, so 2 s of w should carry the hull along x while z
        // stays at 0.
        scene.Run("look 0 90");
        scene.Play("w", 2);
        Assert.True(scene.submarine.transform.position.x > 5);
        Assert.Equal(0, scene.submarine.transform.position.z, 3);
        Assert.InRange(Quaternion.Angle(scene.submarine.transform.rotation, scene.camera.transform.rotation), 0, 5);
        Assert.True(scene.controller.speed > 0 && scene.engine.isPlaying);

        // The hull's turn, overshoot included, is the same at any frame rate.
        static float MostYaw(int fps)
        {
            var turn = new DiveScene();
            turn.Run("look 0 90");
            var most = 0f;
            // Each run plays fps frames of 1/fps s, one second in all, through Engine.Frame
            // directly. It keeps the largest yaw seen, so an overshoot is caught.
            for (var i = 0; i < fps; i++, most = Math.Max(most, turn.submarine.transform.rotation.eulerAngles.y)) Engine.Frame(1f / fps);
            return most;
        }
        Assert.InRange(MostYaw(30) - MostYaw(120), -1, 1);
    }

    [Fact]
    public void Propellers_SteerClampedSpinWithSpeedAndAnimationStatesSetOneFlag()
    {
        var scene = new DiveScene();
        scene.Play("d", 4);
        // A turn of 90 degrees to the right, clamped to _maxAngle.
        Assert.InRange(scene.propeller.localRotation.eulerAngles.y, 44, 45.01f);
        var spin = scene.propeller.localRotation.eulerAngles.z;
        scene.Play("d", Frame);
        Assert.NotEqual(spin, scene.propeller.localRotation.eulerAngles.z);
        // Emission follows speedToEmission at the signed speed, and the particles' start speed is
        // ten times that speed.
        Assert.Equal(scene.speedToEmission.Evaluate(scene.controller.signedSpeed), scene.propellerParticles.emission.rateOverDistanceMultiplier, 2);
        Assert.Equal(scene.controller.signedSpeed * 10, scene.propellerParticles.main.startSpeedMultiplier, 3);

        // Each state sets at most one of the three flags: Run sets only isRunning, and Swim clears
        // them all.
        scene.Run("anim Run");
        Assert.Equal((false, true, false), Flags(scene));
        scene.Run("anim Swim");
        Assert.Equal((false, false, false), Flags(scene));
    }

    static (bool, bool, bool) Flags(DiveScene scene) =>
        (scene.animator.GetBool("isWalking"), scene.animator.GetBool("isRunning"), scene.animator.GetBool("isBurrowed"));

    [Fact]
    public void EngineSound_GoesStartRunStopWithThePitchFromTheCurve()
    {
        var scene = new DiveScene();
        // Half a second in, the start clip is playing; a second later the running clip is, at the
        // pitch speedToPitch gives for the current speed.
        scene.Play("w", 0.5f);
        Assert.Equal(("EngineStart", true), Clip(scene.engine));
        scene.Play("w", 1);
        Assert.Equal(("EngineRun", true), Clip(scene.engine));
        Assert.Equal(scene.speedToPitch.Evaluate(scene.controller.speed), scene.engine.pitch, 4);
        // The 1.5 s ramp winds down before the stop clip.
        scene.Play("-", 1.4f);
        Assert.Equal(("EngineRun", true), Clip(scene.engine));
        scene.Play("-", 0.2f);
        Assert.Equal(("EngineStop", true), Clip(scene.engine));
    }

    [Fact]
    public void SteamSound_GoesStartLoopStopWithThePitchFromSteamValue()
    {
        var scene = new DiveScene();
        // The start clip begins at once, before any frame, at pitch 1.4 from steamToPitch.
        scene.Run("steam 0.8");
        Assert.Equal(("SteamStart", true), Clip(scene.steamSource));
        Assert.Equal(scene.steamToPitch.Evaluate(0.8f), scene.steamSource.pitch, 4);
        scene.Play("-", 2);
        Assert.Equal(("SteamLoop", true), Clip(scene.steamSource));
        // Changing steamValue mid-loop moves the pitch on the next frame, to 0.8 for 0.2.
        scene.steam.steamValue = 0.2f;
        scene.Play("-", Frame);
        Assert.Equal(scene.steamToPitch.Evaluate(0.2f), scene.steamSource.pitch, 4);
        scene.Run("steam off");
        scene.Play("-", Frame);
        Assert.Equal(("SteamStop", true), Clip(scene.steamSource));
    }

    [Fact]
    public void Water_LeapingOutFallsWithoutFogAndSplashesAtTheSurface()
    {
        var scene = new DiveScene();
        // A second of idling first keeps the exit splash clear of the start-up cooldown that the
        // last test checks.
        scene.Play("-", 1);
        // Pitch -60 tips the camera 60 degrees up, so w drives the hull toward the surface at y =
        // 0.
        scene.Run("look -60 0");
        PlayUntil(scene, "w", () => !scene.controller.underwater);
        scene.Play("-", Frame); // the camera follows a frame behind
        Assert.Equal((true, false, false), (scene.submarine.useGravity, RenderSettings.fog, scene.reverb.enabled));
        // Exactly one splash: the exit clone, at the player's x, at surface height 0 and within
        // 0.1 of the player's z.
        var (splash, player) = (Assert.Single(scene.Splashes), scene.submarine.transform.position);
        Assert.Equal(("SplashOut(Clone)", player.x, 0f), (splash.name, splash.transform.position.x, splash.transform.position.y));
        Assert.Equal(player.z, splash.transform.position.z, 1);

        // Gravity brings the hull back down. On re-entry gravity goes off, fog and reverb come on,
        // and an entry splash is added.
        PlayUntil(scene, "-", () => scene.controller.underwater);
        scene.Play("-", Frame);
        Assert.Equal((false, true, true), (scene.submarine.useGravity, RenderSettings.fog, scene.reverb.enabled));
        Assert.Contains(scene.Splashes, s => s.name == "SplashIn(Clone)");
    }

    [Fact]
    public void SplashEffects_RemoveThemselvesAfterTheLongerOfParticlesAndSound()
    {
        var scene = new DiveScene();
        // Splash-in: particles 1.5 s, sound 2 s; splash-out: particles 2.5 s, sound 1 s.
        Object.Instantiate(scene.splashIn, Vector3.zero, Quaternion.identity);
        Object.Instantiate(scene.splashOut, Vector3.zero, Quaternion.identity);
        // Both clones live at 1.9 s. By 2.1 s the entry splash, whose 2 s sound outlasts its
        // particles, is gone; by 2.6 s the exit splash's 2.5 s particles are over too.
        scene.Play("-", 1.9f);
        Assert.Equal(2, scene.Splashes.Count());
        scene.Play("-", 0.2f);
        Assert.Equal("SplashOut(Clone)", Assert.Single(scene.Splashes).name);
        scene.Play("-", 0.5f);
        Assert.Empty(scene.Splashes);
    }

    [Fact]
    public void Fader_GoesFromOpaqueToClearThenLetsClicksThrough()
    {
        var scene = new DiveScene();
        // Halfway through the 2 s fade the alpha is about 0.5. By 2.1 s it is 0, and the group
        // neither blocks raycasts nor takes input.
        scene.Play("-", 1);
        Assert.Equal((0.5f, true), (MathF.Round(scene.fader.alpha, 1), scene.fader.blocksRaycasts));
        scene.Play("-", 1.1f);
        Assert.Equal((0f, false, false), (scene.fader.alpha, scene.fader.blocksRaycasts, scene.fader.interactable));
    }

    [Fact]
    public void Tooltips_ShowInTurnAfterTheDelayAndWrapRound()
    {
        var scene = new DiveScene();
        // Each turn takes 3.4 s after the first 3 s.
        foreach (var (seconds, shown) in new[] { (2.9f, -1), (0.7f, 0), (3.4f, 1), (7.3f, 0) })
        {
            // Cumulative times are 2.9, 3.6, 7.0 and 14.3 s, giving none, tip 0, tip 1, then tip 0
            // again. Turns start at 3.0, 6.4, 9.8 and 13.2 s.
            scene.Play("-", seconds);
            Assert.Equal(scene.tips.Select((_, i) => i == shown ? 1f : 0), scene.tips.Select(t => t.alpha));
        }
    }

    [Fact]
    public void Readme_HoldsTheTitleAndSectionsThatThePlayerPrints()
    {
        var scene = new DiveScene();
        Assert.Equal(("Dive", 2), (scene.readme.title, scene.readme.sections.Length));
        Assert.StartsWith("Dive\n", scene.Usage());
        Assert.All(scene.readme.sections, s => Assert.Contains($"{s.heading}: {s.text}", scene.Usage()));
    }

    // The rules that the jobs rest on.

    [Fact]
    public void Thrust_NoneAboveWaterOrWhileFrozenAndTheEngineStillWindsDown()
    {
        var scene = new DiveScene();
        // Five units above the water trigger, whose top is y = 0. Here w adds no z velocity and
        // the engine is not playing.
        scene.submarine.transform.position = new Vector3(0, 5, 0);
        scene.Play("-", 0.1f);
        scene.Play("w", 0.5f);
        Assert.Equal((0f, false), (scene.submarine.velocity.z, scene.engine.isPlaying));

        scene = new DiveScene();
        scene.Play("w", 1);
        // Frozen after a second of w, the held key no longer pushes and the hull slows. The engine
        // sound still runs out and stops.
        scene.Run("freeze on");
        var speed = scene.submarine.velocity.z;
        scene.Play("w", 0.9f);
        Assert.True(scene.submarine.velocity.z < speed);
        Assert.Equal(("EngineRun", true), Clip(scene.engine));
        scene.Play("w", 0.2f);
        Assert.Equal(("EngineStop", true), Clip(scene.engine));
    }

    [Fact]
    public void Thrust_DiagonalIsNoStrongerAndReversingGivesNegativeSpeed()
    {
        static DiveScene After(string keys)
        {
            var scene = new DiveScene();
            scene.Play(keys, 1);
            return scene;
        }
        // Diagonal wd gives the same speed as w alone, to two places.
        Assert.Equal(After("w").submarine.velocity.magnitude, After("wd").submarine.velocity.magnitude, 2);
        var reverse = After("s");
        Assert.True(reverse.controller.signedSpeed < 0 && reverse.propellerParticles.main.startSpeedMultiplier < 0);
    }

    [Fact]
    public void HullTurn_IsScaledByAirControlAboveWater()
    {
        static float TurnRate(float height)
        {
            var scene = new DiveScene();
            // Turn rate one frame after the camera swings to yaw 90, at height 5 in air and -3 in
            // water. Turning in air must be 4 to 7 percent of turning in water.
            scene.submarine.transform.position = new Vector3(0, height, 0);
            scene.Play("-", 0.1f);
            scene.Run("look 0 90");
            scene.Play("-", Frame);
            return scene.submarine.angularVelocity.magnitude;
        }
        Assert.InRange(TurnRate(5) / TurnRate(-3), 0.04f, 0.07f);
    }

    [Fact]
    public void Sounds_AStopDuringTheStartClipStillEndsInTheStopClip()
    {
        var scene = new DiveScene();
        // Released 0.1 s into the 1 s start clip, the engine still reaches the stop clip within
        // 0.2 s.
        scene.Play("w", 0.1f);
        scene.Play("-", 0.2f);
        Assert.Equal(("EngineStop", true), Clip(scene.engine));

        scene.Run("steam 0.5");
        scene.Run("steam off");
        scene.Play("-", Frame);
        Assert.Equal(("SteamStop", true), Clip(scene.steamSource));
    }

    [Fact]
    public void Splashes_NoneInTheFirstCooldownNorASecondWithinOne()
    {
        var scene = new DiveScene();
        // No splash in the first 0.8 s. The hull is then lifted to y = 1 and dropped to -1,
        // leaving and entering within 0.2 s, yet only the exit splashes.
        scene.Play("-", 0.8f);
        Assert.Empty(scene.Splashes);
        scene.submarine.transform.position = new Vector3(0, 1, 0);
        scene.Play("-", 0.1f);
        scene.submarine.transform.position = new Vector3(0, -1, 0);
        scene.Play("-", 0.1f);
        Assert.Equal("SplashOut(Clone)", Assert.Single(scene.Splashes).name);
    }
}
