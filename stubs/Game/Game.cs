// Stand-in for the platformer's own types that the plugin calls (the hero, its camera, enemy damage,
// the FSM component). The game is not rebuilt: these hold the state the plugin changes and print
// the events it sends.
using System;
using UnityEngine;

namespace GlobalEnums
{
    public enum DamageMode { FULL_DAMAGE, NO_DAMAGE }
}

public enum AttackTypes { Nail, Generic }

public class HeroController : MonoBehaviour
{
    public static HeroController instance;
    public GlobalEnums.DamageMode damageMode;
    public bool HasControl { get; private set; } = true;

    void Awake() => instance = this;

    // The hero's per-frame work is the game's; the engine calls this each frame.
    void Update() { }

    public void RelinquishControl() => HasControl = false;
    public void RegainControl() => HasControl = true;
}

public class tk2dCamera : MonoBehaviour
{
    public float ZoomFactor { get; set; } = 1f;
}

public class GameCameras : MonoBehaviour
{
    public static GameCameras instance;
    public tk2dCamera tk2dCam;

    void Awake() => instance = this;
}

public class DamageEnemies : MonoBehaviour
{
    public int damageDealt;
    public bool useNailDamage = true;
    public bool useHeroDamageAffectors = true;
    public AttackTypes attackType;
}

public class PlayMakerFSM : MonoBehaviour
{
    public void SendEvent(string eventName) => Console.WriteLine($"[FSM] {name} gets event {eventName}");
}
