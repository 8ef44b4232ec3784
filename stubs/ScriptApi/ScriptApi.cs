// Stand-in for the driving game's v2 scripting API (Script, Game, World, Function, UI), with only the
// members the script calls. The game is not rebuilt: the host sets speeds and the player's state,
// natives are printed with their arguments, and notices are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}

namespace GTA.Native
{
    public enum Hash : ulong { }

    public static class Function
    {
        /// <summary>What the game answers to a native; the host sets it, else the type's default.</summary>
        public static readonly Dictionary<Hash, object> Answers = new Dictionary<Hash, object>();

        /// <summary>
        /// This stub prints the hash and the arguments (entities as type and handle) and runs
        /// nothing. The real Function.Call runs the game's native.
        /// </summary>
        public static void Call(Hash hash, params object[] args) =>
            Console.WriteLine($"native 0x{(ulong)hash:X16}({string.Join(", ", args.Select(a => a is Entity e ? $"{e.GetType().Name} {e.Handle}" : a))})");

        public static T Call<T>(Hash hash, params object[] args)
        {
            Call(hash, args);
            // Returns what the host put in Answers, cast to T, or default(T) when nothing was set,
            // not a value from the game.
            return Answers.TryGetValue(hash, out object answer) ? (T)answer : default(T);
        }
    }
}

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public int Interval { get; set; }

        // The script loader's part: it raises these events on the script.
        public void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        public void RaiseKey(KeyEventArgs e, bool down) => (down ? KeyDown : KeyUp)?.Invoke(this, e);
    }

    public static class UI
    {
        public static void Notify(string message) => Console.WriteLine("notice: " + message);
    }

    public static class Game
    {
        public static Player Player { get; set; } = new Player();
        public static float LastFrameTime { get; set; }
    }

    public class Player
    {
        public Ped Character { get; set; } = new Ped();
        public int Handle { get; set; }
        public bool IsAlive { get; set; } = true;
        public bool IsPlaying { get; set; } = true;
    }

    public abstract class Entity
    {
        static int lastHandle;
        public int Handle { get; } = ++lastHandle;
        public Vector3 Position { get; set; }
    }

    public class Ped : Entity
    {
        public Vector3 ForwardVector { get; set; } = new Vector3(0, 1, 0);
        public Vehicle CurrentVehicle { get; set; }
        public bool IsInVehicle() => CurrentVehicle != null;

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            Position = vehicle.Position;
            Console.WriteLine($"Ped {Handle} into Vehicle {vehicle.Handle} as {seat}");
        }
    }

    public class Vehicle : Entity
    {
        public string Model { get; set; }
        public float Speed { get; set; }
        public bool RightIndicatorLightOn { get; set; }
        public bool LeftIndicatorLightOn { get; set; }
        public bool LightsOn { get; set; }
        public bool EngineRunning { get; set; }
        public float EnginePowerMultiplier { get; set; } = 1;
        public string NumberPlate { get; set; } = "";
        public VehicleWindowTint WindowTint { get; set; }
        public readonly SortedDictionary<VehicleMod, int> Mods = new SortedDictionary<VehicleMod, int>();

        /// <summary>
        /// The variations argument is ignored and the index is only stored. The real SetMod applies
        /// the mod to the car.
        /// </summary>
        public void SetMod(VehicleMod mod, int index, bool variations) => Mods[mod] = index;
    }

    public struct Model
    {
        public string Name;
        public static implicit operator Model(string name) => new Model { Name = name };
    }

    public static class World
    {
        /// <summary>
        /// Only builds the object and prints it. The real CreateVehicle spawns the car in the game
        /// world.
        /// </summary>
        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            var vehicle = new Vehicle { Model = model.Name, Position = position };
            Console.WriteLine($"created {model.Name} as Vehicle {vehicle.Handle} at {position}");
            return vehicle;
        }
    }

    public enum VehicleSeat { Driver = -1 }
    public enum VehicleMod { Spoilers, FrontBumper, SideSkirt, RightFender, Engine, Brakes, Transmission, Horns, Suspension }
    public enum VehicleWindowTint { None, PureBlack }
}
