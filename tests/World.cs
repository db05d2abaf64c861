// Test helpers: a fresh engine and data folder for each test, and the example's scenes.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    /// <summary>Resets the engine, points GAME_DATA_PATH at a new empty folder and gives its path.</summary>
    public static string Fresh()
    {
        Host.Reset();
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
        return folder;
    }

    public static string SaveFile(string folder)
    {
        return File.ReadAllText(Path.Combine(folder, "Data", "data.xml"));
    }
}
