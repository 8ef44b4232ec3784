/*
 * Sets up a plugin that starts the detonation sequence from the coroutine file when the configured
 * key is pressed. Awake binds three config entries and loads the embedded asset bundle. It applies
 * the Harmony patch only after the bundle opens, so a missing bundle leaves the key inert. The
 * patched prefix on HeroController.Update polls the key each frame and uses the static free flag
 * to allow one sequence at a time. The coroutine fills and clears the static prefab, instance and
 * sound fields, and the helpers here build hero-parented clones and the donut's damage components.
 */
using Bomb;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.IO;
using System.Reflection;
using UnityEngine;
using DebugMod;

[BepInPlugin("com.EvbeMex.NuclearBomb", "Nuke", "1.2.1")]
public partial class Nuke : BaseUnityPlugin
{
    /// <summary>
    /// Activate reads this through Input.GetKeyDown each frame, so a changed binding applies on the
    /// next press.
    /// </summary>
    public static ConfigEntry<KeyCode> button;
    /// <summary>
    /// Multiplies time scale and sound pitch and divides the sequence's real-time waits: 2 halves
    /// those waits, 0.5 doubles them, and 0 makes them infinite.
    /// </summary>
    public static ConfigEntry<float> explosionSpeedConfig;
    /// <summary>
    /// Each cloned sound gets half this value as its volume, so 1 gives 0.5.
    /// </summary>
    public static ConfigEntry<float> nukeVolumeConfig;

    public static AssetBundle nukeBundle = null;
    /// <summary>
    /// Lets the static Harmony prefix start coroutines on the plugin instance.
    /// </summary>
    public static Nuke main = null;

    /// <summary>
    /// Root asset from the bundle; the coroutine finds its children by name to fill the prefab
    /// fields below.
    /// </summary>
    public static GameObject nuke = null;
    public static GameObject lightPre = null;
    public static GameObject vignettePre = null;
    public static GameObject soundsPre = null;
    public static GameObject donutPre = null;
    /// <summary>
    /// Live clones of the prefabs, parented to the hero; kept static so a later run can destroy any
    /// leftovers before making new ones.
    /// </summary>
    public static GameObject light = null;
    public static GameObject vignette = null;
    public static GameObject sounds = null;
    public static GameObject donut = null;
    /// <summary>
    /// Children of the cloned sounds object, looked up by name on each run.
    /// </summary>
    public static GameObject abyssDoorBreak = null;
    public static GameObject bossExplodeClean = null;
    public static GameObject crystalBreak2 = null;
    public static GameObject dreamDamage = null;
    public static GameObject explosion1 = null;
    public static GameObject grimmFireballCast = null;
    public static GameObject heroDamage = null;
    public static GameObject heroDamageLessHarsh = null;
    public static GameObject heroDash = null;
    public static GameObject heroDeathExtraDetails = null;
    public static GameObject heroLandHard = null;
    public static GameObject heroVoidScreamSpell = null;
    public static GameObject hollowKnightRumblePreChainBreak = null;



    private void Awake()
    {
        this.Logger.LogInfo("Plugin loaded and initialized");

        button = Config.Bind("General",
                          "Detonate-nuke button",
                          KeyCode.N,
                          (ConfigDescription)null);
        explosionSpeedConfig = Config.Bind("General", "explosionSpeed", 1f, "how fast the explosion is. Recommended to keep below 1");
        nukeVolumeConfig = Config.Bind("General", "nukeVolume", 1f, "how loud the nuke's sound effects are. Highly recommended to keep below 1");




        // Assigned before the bundle checks, so it is set even when loading fails.
        main = this;


        Assembly execAssembly = Assembly.GetExecutingAssembly();
        // Manifest resource name of the bundle embedded in this assembly.
        string dataPath = "Bomb.nuke.bundle";


        using (Stream resourceStream = execAssembly.GetManifestResourceStream(dataPath))
        {
            if (resourceStream == null)
            {
                Debug.LogError("Nuke-Mod buildtime error: Failed to find assets bundle");
                return;
            }

            nukeBundle = AssetBundle.LoadFromStream(resourceStream);
            if (nukeBundle == null)
            {
                Debug.LogError("Nuke-Mod buildtime error: Failed to open assets bundle");
                return;
            }
            // Patching happens only once the bundle has opened, so without it Activate never runs.
            Harmony.CreateAndPatchAll(typeof(Nuke));

            nuke = nukeBundle.LoadAsset<GameObject>("Nuke");


        }

    }

    /// <summary>
    /// Clones the prefab under the hero with worldPositionStays false, so the prefab's local
    /// position, rotation and scale become offsets from the hero. The clone's name is set to the
    /// prefab's name.
    /// </summary>
    private static GameObject InstGO(GameObject prefab)
    {
        GameObject heroGO = HeroController.instance.gameObject;
        GameObject go = Object.Instantiate(prefab);
        go.transform.SetParent(heroGO.transform, false);
        go.name = prefab.name;
        return go;
    }



    /// <summary>
    /// Prefix on every HeroController.Update. free is cleared before the coroutine starts, so
    /// further presses are ignored until ThrowNuke sets it back.
    /// </summary>
    [HarmonyPatch(typeof(HeroController), "Update")]
    [HarmonyPrefix]
    static void Activate(HeroController __instance)
    {



        if (free && Input.GetKeyDown(button.Value))
        {

            free = false;
            main.StartCoroutine(main.ThrowNuke(__instance));


        }
    }
    /// <summary>
    /// Adds an enemy-damage component dealing 999 generic damage that ignores nail damage and hero
    /// damage modifiers; the coroutine adds it to the donut prefab so the clone carries it.
    /// </summary>
    static DamageEnemies AddDamager(GameObject go)
    {

        DamageEnemies dam = go.AddComponent<DamageEnemies>();
        dam.damageDealt = 999;
        dam.useNailDamage = false;
        dam.useHeroDamageAffectors = false;
        dam.attackType = AttackTypes.Generic;
        dam.enabled = true;


        return dam;


    }
    /// <summary>
    /// Trigger circle of radius 2.78, offset slightly below centre; the coroutine later resets the
    /// clone's radius to 0.7 and its offset to zero.
    /// </summary>
    static CircleCollider2D AddCollider(GameObject go)
    {
        CircleCollider2D col = go.AddComponent<CircleCollider2D>();
        col.isTrigger = true;
        col.radius = 2.78f;
        col.offset = new Vector2(0f, -0.242f);

        return col;
    }


    /// <summary>
    /// Cleared when a sequence starts and set back only on ThrowNuke's last step.
    /// </summary>
    public static bool free = true;




    /// <summary>
    /// True when the BepInEx chainloader has loaded a plugin with the DebugMod GUID.
    /// </summary>
    private static bool SearchForDebugMod()
    {
        if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("io.github.hk-speedrunning.debugmod"))
        {
            return true;
        }
        else return false;
    }
}
