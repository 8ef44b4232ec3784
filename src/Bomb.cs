/*
 * Spawns a tuned car on F9 and runs a speed trap on it. Two flags carry the state across ticks. F9
 * sets bPlayerIsWaitingfor. OnTick arms the trap once the car goes faster than fMinSpeed. While
 * armed, dropping to or below that speed, or getting out while alive, triggers native calls at the
 * player's position and clears both flags. fTimerCurLap times each armed run, and F10 reports the
 * run before the current one.
 */
using GTA;
using System;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;


public class Bomb : Script
{
    /// <summary>
    /// Trigger speed, compared against Vehicle.Speed. The warning beeps cover the 2-unit band above
    /// it.
    /// </summary>
    private float fMinSpeed = 20;
    bool bIsArmed = false;
    bool bPlayerIsWaitingfor = false;

    float fTimer = 0;
    float fTimerCurLap = 0;
    /// <summary>
    /// Filled only when the next run arms, so F10 shows the run that ended before the current or
    /// latest one.
    /// </summary>
    float fTimerLastLap = 0;
    float fTimerSoundBoom = 0;
    int iTellTime = 0;
    String szModelName = "kuruma2";

    bool bHorning = false;

    public Bomb()
    {
        Tick += OnTick;

        KeyDown += new KeyEventHandler(OnKeyDown);
        KeyUp += new KeyEventHandler(OnKeyUp);

        // Ticks come roughly every 10 ms. All timers add Game.LastFrameTime, so they count
        // seconds, not ticks.
        Interval = 10;
    }

    private void OnTick(object _sender, EventArgs _e)
    {
        // Arming needs bPlayerIsWaitingfor, so only a car spawned by F9 can arm, and only on its
        // first pass above fMinSpeed.
        if (Game.Player.Character.IsInVehicle() && Game.Player.Character.CurrentVehicle.Speed > fMinSpeed && !bIsArmed && bPlayerIsWaitingfor)
        {
            bIsArmed = true;
            bPlayerIsWaitingfor = false;
            GTA.UI.Notify("ARMED");

            // Keeps the finished run's time before the current counter restarts from zero.
            fTimerLastLap = fTimerCurLap;
            fTimerCurLap = 0;

            Function.Call((Hash)(0xE65F427EB70AB1ED), -1, "Keycard_Success", Game.Player.Character, "DLC_HEISTS_BIOLAB_FINALE_SOUNDS", false, 0);
            Game.Player.Character.CurrentVehicle.RightIndicatorLightOn = true;
            Game.Player.Character.CurrentVehicle.LeftIndicatorLightOn = true;

            Function.Call((Hash)(0x39FF19C64EF7DA5B), Game.Player.Handle, 4, true);
            Function.Call((Hash)(0xE0A7D1E497FFCD6F), Game.Player.Handle);
        }

        else if (Game.Player.Character.IsInVehicle() && bIsArmed)
        {
            fTimerCurLap += Game.LastFrameTime;

            if (Game.Player.Character.CurrentVehicle.Speed <= fMinSpeed)
            {
                Function.Call((Hash)(0xE3AD2BDBAEE269AC), Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z, 8, 1f, true, false, 1f);
                Function.Call((Hash)(0xE3AD2BDBAEE269AC), Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z, 9, 1f, true, false, 1f);

                // bPlayerIsWaitingfor was cleared on arming, so after this the player must press
                // F9 again to start another run.
                bIsArmed = false;
            }
            else if (Game.Player.Character.CurrentVehicle.Speed < fMinSpeed + 2)
            {
                //Sound
                fTimerSoundBoom += Game.LastFrameTime;
                // Between 20 and 22 (speed 20 itself goes to the branch above), "Keycard_Fail"
                // plays every 0.25 s.
                if (fTimerSoundBoom > 0.25)
                {
                    Function.Call((Hash)(0xE65F427EB70AB1ED), -1, "Keycard_Fail", Game.Player.Character, "DLC_HEISTS_BIOLAB_FINALE_SOUNDS", false, 0);
                    fTimerSoundBoom = 0;
                }
            }

            fTimer += Game.LastFrameTime;
            // fTimer cycles once per second. Lights are switched on at the 1 s mark and off after
            // 0.75 s, so they blink 0.75 s on and 0.25 s off. bHorning flips on each cycle,
            // alternating the 1f and 2f arguments.
            if (fTimer > 1)
            {
                fTimer = 0;
                bHorning = !bHorning;
                Game.Player.Character.CurrentVehicle.LightsOn = true;
                Function.Call((Hash)(0x9C8C6504B5B63D2C), Game.Player.Character.CurrentVehicle.Handle, 100, 1);
                Function.Call((Hash)(0x92B35082E0B42F66), Game.Player.Character.CurrentVehicle.Handle, bHorning);
                Function.Call((Hash)(0xB385454F8791F57C), Game.Player.Character.CurrentVehicle.Handle, bHorning ? 1f : 2f);

                iTellTime++;
                // Counts one-second cycles, so the elapsed time is announced about every 15
                // seconds.
                if (iTellTime >= 15)
                {
                    // Drops the last two characters of the float text, for example "15.0342"
                    // becomes "15.03".
                    GTA.UI.Notify("Time: " + fTimerCurLap.ToString().Substring(0, fTimerCurLap.ToString().Length - 2));
                    iTellTime = 0;
                }
            }
            else if (fTimer > 0.75)
                Game.Player.Character.CurrentVehicle.LightsOn = false;
        }
        else if (!Game.Player.Character.IsInVehicle() && Game.Player.IsAlive)
        {
            // Leaving the vehicle while waiting or armed sets off the same calls as slowing down.
            // A dead player matches none of the branches, so the flags keep their values.
            if (bIsArmed || bPlayerIsWaitingfor)
            {
                Function.Call((Hash)(0xE3AD2BDBAEE269AC), Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z, 8, 1f, true, false, 1f);
                Function.Call((Hash)(0xE3AD2BDBAEE269AC), Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z, 9, 1f, true, false, 1f);

                bPlayerIsWaitingfor = false;
                bIsArmed = false;
            }
        }
    }

    private void OnKeyDown(object _sender, KeyEventArgs _e)
    {
    }

    private void OnKeyUp(object _sender, KeyEventArgs _e)
    {
        if (_e.KeyCode == Keys.F10)
        {
            String szLastLap = fTimerLastLap.ToString();
            // The length check leaves short values such as "0" as they are instead of cutting
            // them.
            GTA.UI.Notify("Last time: " + (szLastLap.Length > 2 ? szLastLap.Substring(0, szLastLap.Length - 2) : szLastLap));
        }

        // A new car is only spawned when no run is pending or armed, the player is playing, and
        // the native query returns false.
        if (_e.KeyCode == Keys.F9 && !bPlayerIsWaitingfor && !bIsArmed && Game.Player.IsPlaying && !Function.Call<bool>((Hash)(0xD3C2E180A40F031E)))
        {
            // Spawns 5 units ahead of the player along their facing direction, and the player is
            // put straight into the driver seat.
            Vector3 SpawnLoc = Game.Player.Character.Position + Game.Player.Character.ForwardVector * 5f;
            Vehicle v = World.CreateVehicle(szModelName, SpawnLoc);
            Game.Player.Character.SetIntoVehicle(v, VehicleSeat.Driver);

            Function.Call((Hash)(0x1F2AA07F00B3217A), Game.Player.Character.CurrentVehicle.Handle, 0);
            Game.Player.Character.CurrentVehicle.EngineRunning = true;
            Game.Player.Character.CurrentVehicle.EnginePowerMultiplier = 5;
            Game.Player.Character.CurrentVehicle.LightsOn = true;
            Game.Player.Character.CurrentVehicle.NumberPlate = "";

            //others
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.FrontBumper, 2, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.Engine, 3, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.Horns, 1, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.SideSkirt, 4, true);

            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.Spoilers, 2, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.RightFender, 3, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.Brakes, 2, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.Suspension, 3, true);
            Game.Player.Character.CurrentVehicle.SetMod(VehicleMod.Transmission, 3, true);

            Game.Player.Character.CurrentVehicle.WindowTint = VehicleWindowTint.PureBlack;

            //Hidden bits
            Function.Call((Hash)(0x2A1F4F37F95BAD08), Game.Player.Character.CurrentVehicle, 18, true);
            Function.Call((Hash)(0x79D3B596FE44EE8B), Game.Player.Character.CurrentVehicle.Handle, 0.0f);
            Function.Call((Hash)(0x4AF9BD80EEBEB453), Game.Player.Character.CurrentVehicle.Handle);
            Function.Call((Hash)(0xB5BA80F839791C0F), 0, 0, 0);
            Function.Call((Hash)(0xF7EC25A3EBEEC726), Game.Player.Character.CurrentVehicle.Handle, 1);
            // Set last, once the car is fully set up. The next tick can then arm it as soon as the
            // speed goes above fMinSpeed.
            bPlayerIsWaitingfor = true;
        }
    }
}
