/*
 * Runs FireballMod's Core with xUnit against the stubbed game and host, driving both stick clicks
 * frame by frame at 1/60 s and then checking the scene. xUnit builds the class anew for each test,
 * so the constructor gives every test a new mod and a freshly built arena. Parallel runs are off
 * because the host's mod, Core's fields and the GameObject list are static and shared by all
 * tests. Run sets the clicks and advances frames, and ShootUntilExplosion chains a charge, a
 * release and a click to fire at the stickman and then waits for the blast.
 */
using System;
using System.IO;
using FireballMod;
using Il2Cpp;
using Il2CppHurricaneVR.Framework.Core.Grabbers;
using MelonLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests
{
    /// <summary>
    /// Reassigned by the last test after it loads the level again, because each load destroys the
    /// old stickman.
    /// </summary>
    StickHealth stickman;

    /// <summary>
    /// Load swaps in a new Core, and Level.Load destroys whatever an earlier test left before it
    /// builds the rig and stickman and calls OnSceneWasLoaded.
    /// </summary>
    public CoreTests()
    {
        MelonHost.Load(typeof(Core).Assembly);
        stickman = Level.Load();
    }

    /// <summary>
    /// The click states hold for every frame of the call, and 1 means clicked and held; Run(1, 0,
    /// 30) holds the left stick for 30 × 1/60 = 0.5 s of game time.
    /// </summary>
    static void Run(int left, int right, int frames)
    {
        Core.playerInputs.LeftController.JoystickButtonState.Active = left == 1;
        Core.playerInputs.RightController.JoystickButtonState.Active = right == 1;
        for (int i = 0; i < frames; i++) MelonHost.Frame(1f / 60f);
    }

    /// <summary>
    /// After half a second idle, the left stick is held for 60 frames, released for one frame and
    /// clicked for one frame to fire. Flight then gets at most 60 more frames, and the result is
    /// null if no explosion appears by then.
    /// </summary>
    static GameObject ShootUntilExplosion()
    {
        Run(0, 0, 30);
        Run(1, 0, 60);
        Run(0, 0, 1);
        Run(1, 0, 1);
        for (int i = 0; i < 60 && GameObject.Find("FireballExplosion") == null; i++) Run(0, 0, 1);
        return GameObject.Find("FireballExplosion");
    }

    [Fact]
    public void SceneLoadFindsRigOutsideMenuAndWarnsWithoutIt()
    {
        Assert.True(Core.playerInputs != null);
        Assert.Equal("Physics LeftHand", Core.leftHand.gameObject.name);
        Assert.Equal("Physics RightHand", Core.rightHand.gameObject.name);

        // Level.Load still builds the rig in a scene named MainMenuScene, yet the mod is expected
        // to clear its references there.
        Level.Load("MainMenuScene");
        Assert.True(Core.playerInputs == null && Core.leftHand == null);

        // Console output is captured because the stub logger writes to Console. Empty has no rig,
        // and NoHands has a rig with no hand children, so each is expected to give its own
        // warning.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        MelonHost.LoadScene(2, "Empty", () => { });
        MelonHost.LoadScene(3, "NoHands", () => new GameObject("Hexa4Rig26.10.23"));
        // Console.Out is restored before the asserts so that a failing assert can't leave it
        // redirected for later tests.
        Console.SetOut(console);
        Assert.Contains("[FireballMod] [WARNING] Hexa4Rig26.10.23 не найден!", log.ToString());
        Assert.Contains("[FireballMod] [WARNING] Руки не найдены!", log.ToString());
    }

    [Fact]
    public void ChargeGrowsBallInEachHandUpToCap()
    {
        Run(1, 1, 1);
        GameObject ball = GameObject.Find("Fireball");
        Assert.True(ball.transform.parent == Core.leftHand.transform);
        Assert.True(Core.rightHand.transform.Find("Fireball") != null);
        Assert.Equal(new Vector3(0f, 0.05f, 0.12f), ball.transform.localPosition);
        Assert.Equal(0.06f, ball.transform.localScale.x);

        // The charge counts from the frame after the ball appears: Lerp(0.06, 0.35, 25/60 × 1.2 =
        // 0.5) = 0.06 + 0.29 × 0.5 = 0.205.
        Run(1, 1, 25);
        Assert.Equal(Mathf.Lerp(0.06f, 0.35f, 25 / 60f * 1.2f), ball.transform.localScale.x, 3);

        // After 85 charging frames, t = 85/60 × 1.2 is above 1 and clamps, so every value sits at
        // its cap.
        Run(1, 1, 60);
        Light light = ball.GetComponent<Light>();
        Material mat = ball.GetComponent<Renderer>().material;
        Assert.Equal((0.35f, 5f, 2.5f, 6f), (ball.transform.localScale.x, light.intensity, light.range, mat.GetColor("_EmissionColor").r));
        Assert.True(mat.IsKeywordEnabled("_EMISSION"));
    }

    [Fact]
    public void ShortChargeCancelsAndCooldownIgnoresClicks()
    {
        // Five held frames and a release are too short, so no ball is left. A click on the very
        // next frame is ignored, while one after 25 idle frames starts a new ball.
        Run(1, 0, 5);
        Run(0, 0, 1);
        Assert.True(GameObject.Find("Fireball") == null);

        Run(1, 0, 1);
        Assert.True(GameObject.Find("Fireball") == null);

        Run(0, 0, 25);
        Run(1, 0, 1);
        Assert.True(GameObject.Find("Fireball") != null);
    }

    [Fact]
    public void ReadyBallShootsFromWhereItIsWithSpeedByCharge()
    {
        Run(1, 0, 30);
        Run(0, 0, 1);
        GameObject ball = GameObject.Find("Fireball");
        Assert.True(ball.transform.parent == Core.leftHand.transform);
        Vector3 world = ball.transform.position;

        Run(1, 0, 1);
        Assert.True(ball.transform.parent == null);
        Assert.Equal(world, ball.transform.position);
        Assert.NotNull(ball.GetComponent<SphereCollider>());
        // Thirty frames charge for 29 frames: Lerp(18, 30, 29/60 × 1.2 = 0.58) = 18 + 12 × 0.58 =
        // 24.96 m/s along +z, the rig's forward.
        Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 0f, Mathf.Lerp(18f, 30f, 29 / 60f * 1.2f)), ball.GetComponent<Rigidbody>().velocity), 3);
    }

    [Fact]
    public void FlightIgnoresTriggersAndEndsAfterFiveSeconds()
    {
        // With the only collider in the ball's path a trigger, the ball flies on. It must survive
        // 295 frames after the shot frame and be gone within 15 more, with no explosion and no
        // damage.
        stickman.GetComponent<SphereCollider>().isTrigger = true;
        Run(1, 0, 30);
        Run(0, 0, 1);
        Run(1, 0, 1);
        GameObject ball = GameObject.Find("Fireball");
        Run(0, 0, 295);
        Assert.True(ball != null);
        Assert.Equal(100f, stickman.health);
        Run(0, 0, 15);
        Assert.True(ball == null);
        Assert.True(GameObject.Find("FireballExplosion") == null);
    }

    [Fact]
    public void ExplosionPushesBodiesAndDamageFallsOffWithDistance()
    {
        // The health component sits on the parent and the only collider on a child arm 1.5 m to
        // the side. The test expects the arm's distance to set the body's damage.
        GameObject body = new GameObject("Body");
        StickHealth bodyHealth = body.AddComponent<StickHealth>();
        GameObject arm = new GameObject("Arm");
        arm.AddComponent<SphereCollider>();
        arm.transform.SetParent(body.transform);
        arm.transform.position = new Vector3(1.5f, 1.2f, 4f);

        Vector3 point = ShootUntilExplosion().transform.position;
        // The damage is 100 × (1 − d / 3.5), so the health left is 100 × d / 3.5; a target 1.75 m
        // from the blast keeps 50.
        float Expected(Vector3 target) => 100f - 100f * (1f - Vector3.Distance(point, target) / 3.5f);
        Assert.Equal(Expected(new Vector3(0f, 1.2f, 4f)), stickman.health, 3);
        Assert.Equal(Expected(arm.transform.position), bodyHealth.health, 3);
        Assert.True(bodyHealth.health > stickman.health);
        // A positive z velocity means the stickman was pushed along +z, away from the rig.
        Assert.True(stickman.GetComponent<Rigidbody>().velocity.z > 0f);
    }

    [Fact]
    public void ExplosionEffectGrowsFadesAndIsDestroyed()
    {
        GameObject explosion = ShootUntilExplosion();
        Light flash = explosion.GetComponent<Light>();
        float scale = explosion.transform.localScale.x, intensity = flash.intensity;
        // Eight frames after it appears the effect must be larger and dimmer, and twelve frames
        // after that it must be destroyed.
        Run(0, 0, 8);
        Assert.True(explosion.transform.localScale.x > scale && flash.intensity < intensity);
        Run(0, 0, 12);
        Assert.True(explosion == null);
    }

    /// <summary>
    /// These types share only the name StickHealth with the game's class, and each lacks
    /// HitByBullet, so they show which method the mod falls back to.
    /// </summary>
    public class GeneralDamageOnly
    {
        public class StickHealth : Component
        {
            public enum DamageType { Bullet, Explosion }
            public (float damage, DamageType type, string part) got;
            public void ReceivedGeneralDamage(float damage, DamageType type, string part, object source) => got = (damage, type, part);
        }
    }

    public class KillZoneOnly
    {
        public class StickHealth : Component
        {
            public bool killed;
            public void KillZoneEntered() => killed = true;
        }
    }

    [Fact]
    public void DamageFallsBackToGeneralDamageThenKillZone()
    {
        UnityEngine.Object.Destroy(stickman);
        var general = stickman.gameObject.AddComponent<GeneralDamageOnly.StickHealth>();
        ShootUntilExplosion();
        Assert.True(general.got.damage > 0f);
        Assert.Equal((GeneralDamageOnly.StickHealth.DamageType.Explosion, "torso"), (general.got.type, general.got.part));

        // A fresh level is needed because Level.Load destroys the pushed stickman and builds a new
        // one at its starting point.
        stickman = Level.Load();
        UnityEngine.Object.Destroy(stickman);
        var kill = stickman.gameObject.AddComponent<KillZoneOnly.StickHealth>();
        ShootUntilExplosion();
        Assert.True(kill.killed);
    }
}
