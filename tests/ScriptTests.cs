// Jobs 1 to 5: the real Bomb script, with its keys and ticks raised as the script loader does.
extern alias script;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests
{
    const string Explosion = "native 0xE3AD2BDBAEE269AC(";
    /// <summary>
    /// Everything the test doubles print lands here once Console output is redirected, and the
    /// assertions read it back with Count or Contains.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    script::Bomb bomb;

    public ScriptTests()
    {
        // A fixed culture keeps the numbers in printed lines formatted the same way on every
        // machine, so the expected strings match.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.SetOut(output);
        // The player, the answer table and the script are shared static game state, so each test
        // rebuilds them here.
        Game.Player = new Player();
        Function.Answers.Clear();
        bomb = new script::Bomb();
    }

    Vehicle Car => Game.Player.Character.CurrentVehicle;

    /// <summary>
    /// Raises a key the way the script loader would; every test drives input only through this.
    /// </summary>
    void KeyUp(Keys key) => bomb.RaiseKey(new KeyEventArgs(key), false);

    // Ticks at the given frame time until the seconds have passed, at the given speed.
    void Drive(float speed, float seconds, float frameTime = 0.01f)
    {
        // Speed is set only while the player sits in a car, so calling this on foot just ticks.
        if (Car != null) Car.Speed = speed;
        Game.LastFrameTime = frameTime;
        // The tick count is the seconds divided by the frame time, rounded; for example, Drive(25,
        // 22.5f, 0.5f) gives 45 ticks and Drive(25, 0.01f) gives one.
        for (int i = (int)Math.Round(seconds / frameTime); i > 0; i--) bomb.RaiseTick();
    }

    /// <summary>
    /// Escaping makes the text match literally, so the parentheses in the explosion prefix are not
    /// read as a regex group.
    /// </summary>
    int Count(string text) => Regex.Matches(output.ToString(), Regex.Escape(text)).Count;

    [Fact]
    public void F9SpawnsTheCarAheadWithThePlayerDrivingItSetUp()
    {
        Game.Player.Character.Position = new Vector3(1, 2, 3);
        KeyUp(Keys.F9);
        Assert.Equal("kuruma2", Car.Model);
        Assert.Equal(new Vector3(1, 7, 3), Car.Position);
        Assert.Contains($"into Vehicle {Car.Handle} as Driver", output.ToString());
        Assert.True(Car.EngineRunning && Car.LightsOn);
        Assert.Equal(5, Car.EnginePowerMultiplier);
        Assert.Equal("", Car.NumberPlate);
        Assert.Equal(VehicleWindowTint.PureBlack, Car.WindowTint);
        Assert.Equal(9, Car.Mods.Count);
        Assert.Equal(3, Car.Mods[VehicleMod.Engine]);
        Assert.Contains($"native 0xF7EC25A3EBEEC726({Car.Handle}, 1)", output.ToString());
    }

    [Fact]
    public void F9IsRefusedWhilePendingOrArmedWhenNotPlayingOrWhenTheGameSaysSo()
    {
        KeyUp(Keys.F9);
        KeyUp(Keys.F9);
        // One tick at 25 arms the car, so the next F9 is refused as armed.
        Drive(25, 0.01f);
        KeyUp(Keys.F9);
        Assert.Equal(1, Count("created kuruma2"));

        Game.Player = new Player { IsPlaying = false };
        bomb = new script::Bomb();
        KeyUp(Keys.F9);
        Game.Player = new Player();
        // A true answer for this hash makes the spawn refused, so the count stays at one.
        Function.Answers[(Hash)0xD3C2E180A40F031E] = true;
        KeyUp(Keys.F9);
        Assert.Equal(1, Count("created kuruma2"));
    }

    [Fact]
    public void OnlyTheSpawnedCarArmsAndOnlyAboveSpeed20()
    {
        Game.Player.Character.SetIntoVehicle(new Vehicle(), VehicleSeat.Driver);
        // A car not spawned by F9 must not arm even at 30.
        Drive(30, 0.1f);
        KeyUp(Keys.F9);
        // Exactly 20 does not arm; the next call at 25 does.
        Drive(20, 0.1f);
        Assert.Equal(0, Count("notice: ARMED"));
        Drive(25, 0.01f);
        Assert.Equal(1, Count("notice: ARMED"));
        Assert.True(Car.LeftIndicatorLightOn && Car.RightIndicatorLightOn);
        Assert.Contains("native 0x39FF19C64EF7DA5B(0, 4, True)", output.ToString());
    }

    [Fact]
    public void ArmedRunBlinksTellsTheTimeEvery15WrapsAndBeepsBelow22()
    {
        KeyUp(Keys.F9);
        Drive(25, 0.5f, 0.5f);
        // After these 46 ticks of 0.5 s, the test expects 15 blinks, one time notice reading 22
        // and no beep yet.
        Drive(25, 22.5f, 0.5f);
        Assert.Equal(15, Count("native 0x9C8C6504B5B63D2C("));
        Assert.Equal(1, Count("notice: Time: "));
        Assert.Contains("notice: Time: 22" + Environment.NewLine, output.ToString());
        Assert.Equal(0, Count("Keycard_Fail"));
        Drive(21, 1);
        // The bound of 3 to 4 allows for where the beep timer falls within these 100 ticks at 21.
        Assert.InRange(Count("Keycard_Fail"), 3, 4);
        Assert.Equal(0, Count(Explosion));
    }

    [Fact]
    public void SlowingTo20ExplodesAtThePlayerAndDisarms()
    {
        KeyUp(Keys.F9);
        Drive(25, 0.01f);
        Drive(20, 0.01f);
        Assert.Contains(Explosion + "0, 5, 0, 8, 1, True, False, 1)", output.ToString());
        Assert.Contains(Explosion + "0, 5, 0, 9, 1, True, False, 1)", output.ToString());
        // Later ticks at 25 add no explosion, which shows the slow-down disarmed the car, and F9
        // may spawn again.
        Drive(25, 1);
        Assert.Equal(2, Count(Explosion));
        KeyUp(Keys.F9);
        Assert.Equal(2, Count("created kuruma2"));
    }

    [Fact]
    public void LeavingTheCarExplodesWhileWaitingOrArmedButNotWhenDead()
    {
        KeyUp(Keys.F9);
        // Clearing the vehicle is how leaving the car is simulated; this exit gives two explosion
        // lines.
        Game.Player.Character.CurrentVehicle = null;
        Drive(0, 0.02f);
        Assert.Equal(2, Count(Explosion));

        KeyUp(Keys.F9);
        Drive(25, 0.01f);
        Game.Player.Character.CurrentVehicle = null;
        Drive(0, 0.01f);
        Assert.Equal(4, Count(Explosion));

        KeyUp(Keys.F9);
        // With the player dead, leaving the car must add no explosion.
        Game.Player.IsAlive = false;
        Game.Player.Character.CurrentVehicle = null;
        Drive(0, 0.01f);
        Assert.Equal(4, Count(Explosion));
    }

    [Fact]
    public void F10ShowsThePreviousArmedRunsTimeTrimmed()
    {
        KeyUp(Keys.F10);
        Assert.Contains("notice: Last time: 0" + Environment.NewLine, output.ToString());
        KeyUp(Keys.F9);
        Drive(25, 12.5f, 0.5f);
        // Slowing to 15 ends the 12.5 s armed run, and the new run started next must not replace
        // it, so F10 shows 12.
        Drive(15, 0.5f, 0.5f);
        KeyUp(Keys.F9);
        Drive(25, 0.5f, 0.5f);
        KeyUp(Keys.F10);
        Assert.Contains("notice: Last time: 12" + Environment.NewLine, output.ToString());
    }
}
