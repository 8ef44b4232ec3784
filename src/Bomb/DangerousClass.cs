/*
 * Passes an object to DebugMod's hitbox renderer, keeping every DebugMod type reference inside
 * this class so it is reached only after the caller finds DebugMod loaded.
 */
using System;
using DebugMod;
using DebugMod.AbilityBinder;
using DebugMod.Hitbox;
using UnityEngine;

namespace Bomb;
using System;
using DebugMod;
using BepInEx.Bootstrap;
using BepInEx;
using System.IO;
using DebugMod.AbilityBinder;
using DebugMod.Hitbox;
using UnityEngine;
using UE = UnityEngine;
using static UnityEngine.Object;
using Object = UnityEngine.Object;
using BepInEx.Logging;


class DangerousClass
{
    public static void Dangerous(GameObject go)
    {
        try
        {
            // A DebugMod assembly that cannot be loaded surfaces here as FileNotFoundException and
            // is only logged.
            AddToHitbox(go);
        }
        catch (FileNotFoundException)
        {

            Debug.Log("Why do you have a fake DebugMod ._.");
        }

    }

    private static void AddToHitbox(GameObject go)
    {
        // Nothing happens when no HitboxRender exists.
        var hitboxRender = FindFirstObjectByType<HitboxRender>();
        if (hitboxRender != null)
        {
            hitboxRender.UpdateHitbox(go);
        }
    }
}
