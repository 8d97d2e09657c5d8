using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A game started as the console host starts it: the scenes of example/, driven by its commands.
public sealed class Game : IDisposable
{
    public readonly StringWriter Output = new StringWriter();
    public readonly Commands Commands;

    public Game(string scene, int seed = 1)
    {
        // UnityEngine.Random is seeded so each floor is the same on every run.
        Scenes.Register();
        UnityEngine.Random.InitState(seed);
        // Cleared here and checked in Dispose, so only this game's errors count.
        Host.Errors.Clear();
        // Inputs left held by an earlier test would otherwise carry into this one.
        foreach (string axis in new[] { "Horizontal", "Vertical", "AdvanceMenu", "ScrollLogWindow" }) Input.SetAxis(axis, 0);
        foreach (string button in new[] { "StandStill", "SpeedUp", "CastSpell", "Menu", "Inventory", "SpellList", "Submit", "Cancel", "Multiselect" }) Input.SetButton(button, false);
        Commands = new Commands(Output);
        Host.LoadScene(scene);
        Commands.Report();
    }

    // Generator at its first floor, generated and playing, after the start screen's first frame has reset the run.
    public static Game Dungeon(int seed = 1)
    {
        // Disposing reloads StartScreen and asserts that no errors were logged.
        using (var start = new Game("StartScreen")) start.Commands.Frames(1);
        var game = new Game("Generator", seed);
        game.Until(() => game.Stepper.getGameState() == GameState.Playing, 5000);
        return game;
    }

    /// <summary>
    /// Looked up on every use, so it follows scene loads; both components sit on the Stepper
    /// object.
    /// </summary>
    public scriptStepper Stepper => GameObject.Find("Stepper").GetComponent<scriptStepper>();
    public scriptLevelCreate Level => GameObject.Find("Stepper").GetComponent<scriptLevelCreate>();
    public GameObject Player => GameObject.FindGameObjectWithTag("Player");

    public void Run(params string[] lines)
    {
        foreach (string line in lines) Commands.Run(line);
    }

    // runs frames until the condition holds; fails after max frames
    public void Until(Func<bool> condition, int max)
    {
        // If the condition already holds, no frame runs; at most max frames run before it fails.
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i < max, "not reached in " + max + " frames:\n" + Output);
            Commands.Frames(1);
        }
    }

    public static readonly (int x, int y)[] Dirs = { (1, 0), (-1, 0), (0, 1), (0, -1) };

    /// <summary>
    /// Height is ignored; the map's y is the world z, rounded to the nearest tile.
    /// </summary>
    public static (int x, int y) Tile(Transform t) => (Mathf.RoundToInt(t.position.x), Mathf.RoundToInt(t.position.z));

    /// <summary>
    /// GetField on the runtime type does not find private fields declared in a base class.
    /// </summary>
    public static T Private<T>(object o, string field) =>
        (T)o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    public void Dispose()
    {
        Commands.Dispose();
        Host.LoadScene("StartScreen"); // this game's scene goes now: its player saves itself into scriptPlayer's statics here, not in the next test
        // Checked after the reload, so errors raised while the scene unloads also fail the test.
        Assert.Empty(Host.Errors);
    }
}
