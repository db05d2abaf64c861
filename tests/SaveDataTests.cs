/*
 * Checks that DataManager round-trips progress through its XML save file, and that a progress
 * reset spares the player's settings. Each test starts from World.Fresh, which returns the save
 * folder, then builds a DotsInfo object before DataManager.ReInit. The order is: fresh world, dots
 * table, ReInit, change data, write, replace the in-memory container, ReInit again and read back.
 * DataManager.containedData is static, so every step goes through those shared calls.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
    /// <summary>
    /// Builds DotsInfo inactive so its codes are filled in before any startup code of the component
    /// runs; activating it afterwards starts it with a code for every chapter of every level
    /// already in place.
    /// </summary>
    static void AddDotsInfo()
    {
        var go = new GameObject("DotsInfo");
        go.SetActive(false);
        var dotsInfo = go.AddComponent<DotsInfo>();
        dotsInfo.dotsCodes = new string[DataManager.LevelsCount * DataManager.ChaptersPerLevel];
        for (int i = 0; i < dotsInfo.dotsCodes.Length; i++)
            dotsInfo.dotsCodes[i] = "1011";
        go.SetActive(true);
    }

    [Fact]
    public void ProgressReachesTheFileAndComesBack()
    {
        string folder = World.Fresh();
        AddDotsInfo();

        DataManager.ReInit();
        Assert.True(File.Exists(Path.Combine(folder, "Data", "data.xml")));
        Assert.True(DataManager.containedData.isFirstGameLaunch);
        Assert.Equal(-1, DataManager.containedData.lastCheckpoint);
        Assert.Equal(0, DataManager.GetDotsBitcode(1, 2));

        // Bitcode 5 (binary 101) has two set bits, and the reload below expects GetDotsSum(1) to
        // be 2.
        DataManager.CollectDot(1, 2, 5);
        DataManager.CollectSymbol(2, 1);
        DataManager.containedData.deathCount = 7;
        // The file text is checked for the death count before anything is reloaded.
        DataManager.UpdateLocalDataFile();
        string file = World.SaveFile(folder);
        Assert.Contains("<DeathCount>7</DeathCount>", file);

        // A brand-new container proves that the values asserted after ReInit come from the file,
        // not from memory.
        DataManager.containedData = new DataManager.DataContainer();
        DataManager.ReInit();
        Assert.Equal(5, DataManager.GetDotsBitcode(1, 2));
        Assert.Equal(2, DataManager.GetDotsSum(1));
        Assert.True(DataManager.GetSymbol(2, 1));
        Assert.Equal(1, DataManager.GetSymbolsCount(2));
        Assert.Equal(7, DataManager.containedData.deathCount);
    }

    [Fact]
    public void ResetProgressKeepsVolumesAndControls()
    {
        string folder = World.Fresh();
        AddDotsInfo();
        DataManager.ReInit();
        DataManager.containedData.musicVolume = 0.25f;
        DataManager.containedData.effectsVolume = 0.75f;
        DataManager.containedData.controls = 2;
        DataManager.containedData.maxAvailableLevel = 4;
        DataManager.containedData.isFirstGameLaunch = false;
        DataManager.UpdateLocalDataFile();
        DataManager.CollectSymbol(0, 0);

        // After reset and reload, the volumes and the control choice survive, while the level
        // limit, the first-launch flag and the collected symbol return to their defaults.
        DataManager.ResetProgress();
        DataManager.ReInit();

        Assert.Equal(0.25f, DataManager.containedData.musicVolume);
        Assert.Equal(0.75f, DataManager.containedData.effectsVolume);
        Assert.Equal(2, DataManager.containedData.controls);
        Assert.Equal(0, DataManager.containedData.maxAvailableLevel);
        Assert.True(DataManager.containedData.isFirstGameLaunch);
        Assert.False(DataManager.GetSymbol(0, 0));
    }
}
