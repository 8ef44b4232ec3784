// Stand-in for the DebugMod plugin, its own assembly as the real one is: the hitbox renderer takes
// objects whose colliders it would draw, and prints them. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DebugMod.AbilityBinder
{
    // The plugin imports this namespace; nothing in it is called.
    public static class Binder { }
}

namespace DebugMod.Hitbox
{
    public class HitboxRender : MonoBehaviour
    {
        readonly List<Collider2D> colliders = new List<Collider2D>();

        public void UpdateHitbox(GameObject obj)
        {
            Collider2D c = obj.GetComponent<Collider2D>();
            if (c == null) return;
            colliders.Add(c);
            Console.WriteLine($"[DebugMod] hitbox of {obj.name} drawn ({c.GetType().Name})");
        }
    }
}
