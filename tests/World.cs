// Test helpers: a fresh engine and data folder for each test, and the example's scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GooglePlayGames;
using HedgehogTeam.EasyTouch;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    /// <summary>Resets the engine, points GAME_DATA_PATH at a new empty folder and gives its path.</summary>
    public static string Fresh()
    {
        Host.Reset();
        // The scripts' static state outlives the objects, as it would between two launches of the app.
        typeof(DataManager).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ((Dictionary<string, string>)typeof(GameCenterArchievements).GetField("idsMapping", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        GameCenterArchievements.reported.Clear();
        MobileMenu.isInitialized = false;
        MobileMenu.isFirstGameStart = false;
        EasyTouch.ClearHandlers();
        PlayGamesPlatform.Activated = false;
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
        return folder;
    }

    /// <summary>A fresh world with the example's scenes, launched and run for the given seconds.</summary>
    public static string Launch(float seconds = 6f)
    {
        string folder = Fresh();
        Scenes.Launch();
        Host.Run(seconds);
        return folder;
    }

    /// <summary>A launch on a save file written as a later run would find it.</summary>
    public static string LaunchLater(Action edit = null, float seconds = 6f)
    {
        string folder = Fresh();
        DataManager.Init();
        DataManager.containedData.isFirstGameLaunch = false;
        if (edit != null)
            edit();
        DataManager.UpdateLocalDataFile();
        typeof(DataManager).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Scenes.Launch();
        Host.Run(seconds);
        return folder;
    }

    /// <summary>After a launch: the chapter played from the menu, run until its intro hands the hero to the player.</summary>
    public static Character PlayChapter(int level, int chapter, float seconds)
    {
        MobileMenu.Instance.Play(level, chapter, false, true);
        Host.Run(seconds);
        Assert.True(Character.Instance.inputFromPlayer);
        return Character.Instance;
    }

    /// <summary>From the main menu: taps the spiral's selected level, then Play in its preview.</summary>
    public static void PlayFromPreview()
    {
        Click(Spiral.Instance.transform.Find("0").gameObject);
        Host.Run(2f);
        Click(LevelPreview.Instance.playGameButton);
    }

    public static void Click(GameObject button)
    {
        button.GetComponent<Button>().onClick.Invoke();
    }

    static Dictionary<string, AudioSource> EffectSources =>
        (Dictionary<string, AudioSource>)typeof(SoundManager).GetField("effectSources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SoundManager.Instance);

    /// <summary>SoundManager's source for the effect, or null before the game first plays it.</summary>
    public static AudioSource Effect(string name)
    {
        return EffectSources.TryGetValue(name, out var source) ? source : null;
    }

    /// <summary>Before the game first plays the effect: its source with a 10 s clip in place of the missing
    /// art, so that isPlaying shows each play.</summary>
    public static void GiveClip(string name)
    {
        var source = EffectSources[name] = SoundManager.Instance.gameObject.AddComponent<AudioSource>();
        source.clip = new AudioClip { length = 10 };
    }

    public static string SaveFile(string folder)
    {
        return File.ReadAllText(Path.Combine(folder, "Data", "data.xml"));
    }
}
