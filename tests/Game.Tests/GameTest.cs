using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine (no objects, time 0, no keys) with its own data folder,
/// so PlayerPrefs and saves don't leak from one test to another.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataRoot = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(dataRoot);
        Environment.SetEnvironmentVariable("GAME_DATA_ROOT", dataRoot);
        Engine.Reset();
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_ROOT", null);
        try { Directory.Delete(dataRoot, true); } catch (IOException) { }
    }

    /// <summary>Starts the game as the start program does and lets its first frames run.</summary>
    protected static GameObject Boot()
    {
        var root = Host.Boot();
        Engine.RunFor(0.5f);
        return root;
    }
}
