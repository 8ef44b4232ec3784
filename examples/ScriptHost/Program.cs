// Example host: does the script loader's part for the Bomb script. It reads one command a line
// (see README.md), raises the script's keys and ticks, and prints what the script does.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Native;

static class Program
{
    static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        var script = new Bomb();
        string line, shown = "";
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            string[] w = line.Trim().Split(' ');
            Ped ped = Game.Player.Character;
            switch (w[0].ToLowerInvariant())
            {
                case "f9": case "f10":
                    var key = new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), w[0], true));
                    script.RaiseKey(key, true);
                    script.RaiseKey(key, false);
                    break;
                case "speed": ped.CurrentVehicle.Speed = float.Parse(w[1]); break;
                case "tick":
                    // Ticks at the script's Interval until the given seconds of game time have passed.
                    Game.LastFrameTime = script.Interval / 1000f;
                    for (int i = (int)Math.Round(float.Parse(w[1]) / Game.LastFrameTime); i > 0; i--) script.RaiseTick();
                    break;
                case "leave": ped.CurrentVehicle = null; break;
                case "playing": Game.Player.IsPlaying = w[1] == "on"; break;
                case "alive": Game.Player.IsAlive = w[1] == "on"; break;
                case "native": Function.Answers[(Hash)ulong.Parse(w[1], NumberStyles.HexNumber)] = bool.Parse(w[2]); break;
                case "": case "#": break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
            Vehicle v = ped.CurrentVehicle;
            string state = v == null ? "player on foot" : $"car {v.Handle} {v.Model}: speed {v.Speed}, engine {v.EngineRunning}, power {v.EnginePowerMultiplier}, lights {v.LightsOn}, indicators {v.LeftIndicatorLightOn}/{v.RightIndicatorLightOn}, plate '{v.NumberPlate}', tint {v.WindowTint}, mods {string.Join(" ", v.Mods.Select(m => m.Key + "=" + m.Value))}";
            if (state != shown) Console.WriteLine(shown = state);
        }
    }
}
