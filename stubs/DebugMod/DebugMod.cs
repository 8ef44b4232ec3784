// Stand-in for the DebugMod plugin, its own assembly as the real one is: the hitbox renderer prints
// the collider of each object it is given. Nothing is drawn.
using System;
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
        public void UpdateHitbox(GameObject obj)
        {
            Collider2D c = obj.GetComponent<Collider2D>();
            if (c == null) return;
            Console.WriteLine($"[DebugMod] hitbox of {obj.name} drawn ({c.GetType().Name})");
        }
    }
}
