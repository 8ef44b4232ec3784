// Jobs 6 to 9: the real Nuke plugin, loaded and driven frame by frame as BepInEx and the engine do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test. The constructor lays out the hero scene, and Dispose
/// resets the static state (scene roots, Harmony patches, the bundle, Nuke's flags, time scale,
/// plugin list) that would otherwise carry into the next test.
/// </summary>
public class PluginTests : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly List<GameObject> scene = new List<GameObject>();
    readonly HeroController hero;
    readonly GameObject[] heroObjects;

    public PluginTests()
    {
        // Everything the stubs and the plugin print lands in output, which Lines and Count search.
        Console.SetOut(output);
        hero = Add("Knight").AddComponent<HeroController>();
        // These objects are kept in an array so the run's effects on their names, order and active
        // state can be checked. They are not in the scene list, but they leave with the Knight
        // when it is destroyed.
        heroObjects = new[] { new GameObject("Vignette"), new GameObject("HeroLight"), new GameObject("Effects") };
        foreach (GameObject go in heroObjects) go.transform.SetParent(hero.transform, false);
        var glow = new GameObject("SD Charge Glow");
        glow.AddComponent<PlayMakerFSM>();
        glow.transform.SetParent(hero.transform.Find("Effects"), false);
        Add("_GameCameras").AddComponent<GameCameras>().tk2dCam = Add("tk2dCamera").AddComponent<tk2dCamera>();
    }

    public void Dispose()
    {
        // Destroying a root removes it from the scene roots. Its children go with it, since Update
        // is reached only through the roots.
        scene.ForEach(UnityEngine.Object.Destroy);
        // UnpatchAll with no id removes every patch from every owner, so each Load adds exactly
        // one Update prefix, which the first test checks.
        new Harmony("reset").UnpatchAll();
        // Without Unload, the bundle's name stays marked as open, and the next test's Load would
        // get null.
        Nuke.nukeBundle?.Unload(false);
        Nuke.nukeBundle = null;
        Nuke.free = true;
        Time.timeScale = 1f;
        Chainloader.PluginInfos.Clear();
    }

    GameObject Add(string name)
    {
        var go = new GameObject(name);
        scene.Add(go);
        return go;
    }

    /// <summary>
    /// AddComponent runs Nuke's Awake at once, which stands for BepInEx loading the plugin.
    /// </summary>
    void Load() => Add("BepInEx_Manager").AddComponent<Nuke>();

    // Runs 60 frames a second, the key down on the first frame; each frame is handed to look.
    void Frames(float seconds, KeyCode key = KeyCode.None, Action look = null)
    {
        // For example, Frames(14) runs Math.Round(840) = 840 frames. With the default
        // KeyCode.None, nothing bound is pressed.
        for (int i = 0; i < Math.Round(seconds * 60); i++)
        {
            EngineLoop.Frame(1f / 60f, i == 0 ? new[] { key } : new KeyCode[0]);
            look?.Invoke();
        }
    }

    /// <summary>
    /// Splits on '\n' only, so each line may keep a trailing '\r'. Count matches substrings, so
    /// that does not matter there.
    /// </summary>
    string[] Lines => output.ToString().Split('\n');

    int Count(string text) => Lines.Count(l => l.Contains(text));

    [Fact]
    public void AwakeLogsBindsTheDefaultsLoadsTheBundleAndPatchesUpdate()
    {
        Load();
        Assert.Contains("[Info: Nuke] Plugin loaded and initialized", output.ToString());
        Assert.Equal(KeyCode.N, Nuke.button.Value);
        Assert.Equal(1f, Nuke.explosionSpeedConfig.Value);
        Assert.Equal(1f, Nuke.nukeVolumeConfig.Value);
        Assert.Equal("Nuke", Nuke.nuke.name);
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(HeroController), "Update")).Prefixes);
    }

    [Fact]
    public void OnePressStartsOneRunAndPressesDuringItAreIgnored()
    {
        Load();
        // M is not the bound key, so no run starts.
        Frames(1, KeyCode.M);
        Assert.True(Nuke.free);
        Frames(2, KeyCode.N);
        Assert.False(Nuke.free);
        // The N pressed during the run is ignored. Fourteen seconds in all are enough for the one
        // run to finish.
        Frames(12, KeyCode.N);
        Assert.Equal(1, Count("Tactical Nuke Incoming"));
        Assert.True(Nuke.free);
    }

    [Fact]
    public void TheRunPlaysItsStagesAndRestoresEverything()
    {
        // The renderer is present but DebugMod is not in the plugin list, so no hitbox line may
        // appear.
        Add("DebugMod hitboxes").AddComponent<DebugMod.Hitbox.HitboxRender>();
        Load();
        float minTimeScale = 1, minZoom = 1, maxScale = 0, maxRadius = 0, minAlpha = 1;
        DamageEnemies damage = null;
        Frames(14, KeyCode.N, () =>
        {
            minTimeScale = Math.Min(minTimeScale, Time.timeScale);
            minZoom = Math.Min(minZoom, GameCameras.instance.tk2dCam.ZoomFactor);
            // The donut exists only while the run shows it, so its values are sampled only then.
            if (Nuke.donut == null) return;
            damage = Nuke.donut.GetComponent<DamageEnemies>();
            maxScale = Math.Max(maxScale, Nuke.donut.transform.localScale.x);
            // The collider starts at 2.78 and is set to 0.7 when the growth begins.
            if (maxScale > 1) maxRadius = Math.Max(maxRadius, Nuke.donut.GetComponent<CircleCollider2D>().radius);
            minAlpha = Math.Min(minAlpha, Nuke.donut.GetComponent<SpriteRenderer>().color.a);
            Assert.Equal("Effects(Hornet)", heroObjects[2].name);
            Assert.False(hero.HasControl || heroObjects[0].activeSelf || heroObjects[1].activeSelf);
            Assert.Equal(GlobalEnums.DamageMode.NO_DAMAGE, hero.damageMode);
        });
        Assert.Equal(0.05f, minTimeScale, 3);
        Assert.Equal(0.31f, minZoom, 2);
        Assert.Equal(14.42f, maxScale, 2);
        Assert.Equal(1.13f, maxRadius, 2);
        Assert.Equal(0f, minAlpha, 3);
        Assert.Equal(999, damage.damageDealt);
        // The second word of each "[Audio]" line is the source name. This counts the distinct
        // sources played at volume 0.5.
        Assert.Equal(13, Lines.Where(l => l.StartsWith("[Audio]") && l.Contains("volume 0.5)")).Select(l => l.Split(' ')[1]).Distinct().Count());
        Assert.Equal(3, Count("hollow_knight_rumble_pre_chain_break plays (pitch 0.8"));
        // Trim removes a trailing '\r' left by the split, so the events compare as exactly UP then
        // DOWN, in that order.
        Assert.Equal(new[] { "UP", "DOWN" }, Lines.Where(l => l.StartsWith("[FSM] SD Charge Glow")).Select(l => l.Split(' ').Last().Trim()));
        Assert.Equal(0, Count("[DebugMod]"));

        Assert.True(Nuke.free);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1f, GameCameras.instance.tk2dCam.ZoomFactor);
        Assert.Equal(GlobalEnums.DamageMode.FULL_DAMAGE, hero.damageMode);
        Assert.True(hero.HasControl);
        // The hero's children must be back in their first order, not only present.
        Assert.Equal(heroObjects, hero.transform.Cast<Transform>().Select(t => t.gameObject));
        Assert.Equal("Effects", heroObjects[2].name);
        Assert.True(heroObjects[0].activeSelf && heroObjects[1].activeSelf);
        Assert.Null(Nuke.donutPre.GetComponent<CircleCollider2D>());
    }

    [Fact]
    public void TheCfgFileSetsSpeedAndVolumeAndHalfSpeedDoublesTheWaits()
    {
        // The path matches what BaseUnityPlugin builds from the plugin's GUID. ConfigFile reads it
        // in its constructor, so the file can go as soon as Load returns.
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText("BepInEx/config/com.EvbeMex.NuclearBomb.cfg", "[General]\nexplosionSpeed = 0.5\nnukeVolume = 0.4\n");
        try { Load(); }
        finally { File.Delete("BepInEx/config/com.EvbeMex.NuclearBomb.cfg"); }
        float minTimeScale = 1;
        Frames(14, KeyCode.N, () => minTimeScale = Math.Min(minTimeScale, Time.timeScale));
        Assert.False(Nuke.free);
        // Speed 0.5 halves the lowest time scale, from 0.05 to 0.025. The run is still going after
        // 14 seconds and ends within 10 more.
        Assert.Equal(0.025f, minTimeScale, 4);
        // A nukeVolume of 0.4 prints as volume 0.2, just as the default 1 prints as 0.5.
        Assert.Equal(12, Count("(pitch 0.5, volume 0.2)"));
        Frames(10);
        Assert.True(Nuke.free);
    }

    [Fact]
    public void WithDebugModLoadedTheDonutGoesToItsHitboxRenderer()
    {
        // With DebugMod's GUID registered, the donut's collider is printed once by the renderer.
        Chainloader.PluginInfos["io.github.hk-speedrunning.debugmod"] = new BepInEx.PluginInfo();
        Add("DebugMod hitboxes").AddComponent<DebugMod.Hitbox.HitboxRender>();
        Load();
        Frames(14, KeyCode.N);
        Assert.Equal(1, Count("[DebugMod] hitbox of white_light_donut drawn (CircleCollider2D)"));
        Assert.True(Nuke.free);
    }

    [Fact]
    public void ABundleThatCannotBeOpenedLeavesTheKeyInert()
    {
        // Opening the bundle first marks it as open, so Nuke's own LoadFromStream gets null. The
        // finally block unloads it so that later tests can open it again.
        AssetBundle held = AssetBundle.LoadFromStream(typeof(Nuke).Assembly.GetManifestResourceStream("Bomb.nuke.bundle"));
        try
        {
            Load();
            Frames(1, KeyCode.N);
        }
        finally { held.Unload(false); }
        Assert.Contains("[Error] Nuke-Mod buildtime error: Failed to open assets bundle", output.ToString());
        Assert.True(Nuke.free);
        Assert.Equal(0, Count("Tactical Nuke Incoming"));
    }
}
