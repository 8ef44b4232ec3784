// Example host: does the game's and BepInEx's part for the Nuke plugin. It builds the hero and the
// camera, loads the plugin, then runs frames at 60 per second from its input (see README.md) and
// prints what changes.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        // Parsing the "wait" seconds and the formatted output below both depend on this culture
        // choice, so a decimal point reads and prints the same on every machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        // The Vignette and HeroLight children are read back by name in the run-end line at the
        // bottom of the loop. The SD Charge Glow FSM has to sit under Effects, not directly under
        // the hero.
        HeroController hero = new GameObject("Knight").AddComponent<HeroController>();
        foreach (string n in new[] { "Vignette", "HeroLight", "Effects" })
            new GameObject(n).transform.SetParent(hero.transform, false);
        var glow = new GameObject("SD Charge Glow");
        glow.AddComponent<PlayMakerFSM>();
        glow.transform.SetParent(hero.transform.Find("Effects"), false);
        new GameObject("_GameCameras").AddComponent<GameCameras>().tk2dCam = new GameObject("tk2dCamera").AddComponent<tk2dCamera>();

        // The DebugMod entry must be in the chainloader's list before Nuke is added. AddComponent
        // runs Awake at once, so anything the plugin reads while loading has to be in place first.
        if (Array.IndexOf(args, "--debugmod") >= 0)
        {
            Chainloader.PluginInfos["io.github.hk-speedrunning.debugmod"] = new BepInEx.PluginInfo();
            // If DebugMod.dll is absent, the call itself throws FileNotFoundException, and the
            // host carries on without a renderer.
            try { AddHitboxRender(); }
            catch (FileNotFoundException) { Console.WriteLine("host: DebugMod.dll is missing, no HitboxRender in the scene"); }
        }
        new GameObject("BepInEx_Manager").AddComponent<Nuke>();

        int frame = 0;
        string line, shown = "";
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ');
            // "wait 1.5" becomes Math.Round(1.5 * 60) = 90 frames. Every other line runs a single
            // frame, and a "wait" with no number fails in float.Parse.
            int frames = w[0] == "wait" ? (int)Math.Round(float.Parse(w[1]) * 60) : 1;
            // The name after "press" must match a KeyCode member exactly, such as "N". Other
            // commands press nothing.
            KeyCode[] keys = w[0] == "press" ? new[] { (KeyCode)Enum.Parse(typeof(KeyCode), w[1]) } : new KeyCode[0];
            for (int i = 0; i < frames; i++, frame++)
            {
                // Taken before the frame, so the run-end line below prints only on the frame where
                // free turns from false to true.
                bool wasFree = Nuke.free;
                // The pressed key is down on the first frame of the command only, so a long wait
                // does not repeat it.
                EngineLoop.Frame(1f / 60f, i == 0 ? keys : new KeyCode[0]);
                string state = $"timeScale {Time.timeScale:0.###}, zoom {GameCameras.instance.tk2dCam.ZoomFactor:0.##}, {hero.damageMode}, control {hero.HasControl}";
                if (Nuke.donut != null)
                    state += $", donut scale {Nuke.donut.transform.localScale.x:0.#} alpha {Nuke.donut.GetComponent<SpriteRenderer>().color.a:0.##} radius {Nuke.donut.GetComponent<CircleCollider2D>().radius:0.##}";
                // The frame's state prints only when it differs from the last printed one, and the
                // assignment inside the string records it. For example, frame 90 prints as
                // t=1.50s.
                if (state != shown) Console.WriteLine($"t={frame / 60f:0.00}s {shown = state}");
                if (Nuke.free && !wasFree) Console.WriteLine($"t={frame / 60f:0.00}s run ended, hero objects active: {hero.transform.Find("Vignette").gameObject.activeSelf}/{hero.transform.Find("HeroLight").gameObject.activeSelf}");
            }
        }
    }

    // Kept apart so that a missing DebugMod.dll fails only here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void AddHitboxRender() => new GameObject("DebugMod hitboxes").AddComponent<DebugMod.Hitbox.HitboxRender>();
}
