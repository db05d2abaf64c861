// Issue 5 a): browsing the spiral of levels in the example's menu scene.
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SpiralTests
{
    // The control circle's centre on a 1920 x 1080 screen: the canvas centre plus ControlCircleAnchor (300, 0).
    static readonly Vector2 Centre = new Vector2(1260, 540);

    static Vector2 OnCircle(float degrees)
    {
        return Centre + new Vector2(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad)) * 300;
    }

    static void TouchFrame(Vector2 position, TouchPhase phase)
    {
        Host.SetTouches(new Touch { position = position, phase = phase, deltaTime = 1f / 60 });
        Host.Frame();
    }

    /// <summary>The level button of the spiral's first (or second) cycle of ten.</summary>
    static GameObject LevelButton(int level, int cycle = 0)
    {
        return Spiral.Instance.transform.GetChild(cycle * DataManager.LevelsCount + level).gameObject;
    }

    static bool ShowsLock(GameObject button)
    {
        var icon = button.transform.GetChild(0);
        return !icon.GetComponent<SVGImage>().enabled && icon.GetChild(0).gameObject.activeSelf;
    }

    [Fact]
    public void ATouchDragTurnsTheSpiralWithInertiaClicksEachButtonPassedAndShowsTheLevelInfo()
    {
        World.LaunchLater(() =>
        {
            DataManager.containedData.maxAvailableLevel = 5;
            DataManager.CollectSymbol(5, 0); DataManager.CollectSymbol(5, 1); DataManager.CollectSymbol(5, 2);
            DataManager.CollectSymbol(8, 1);
        });
        var info = LevelInfoAnimationController.Instance;
        // Level 6 has all its symbols: its finished animation instead of the count.
        Assert.True(info.holder.GetChild(5).gameObject.activeSelf);
        Assert.False(info.text.gameObject.activeSelf);
        Assert.NotEmpty(Spiral.Instance.transform.parent.Find("SpiralRenderer/FirstLine").GetComponent<UnityEngine.UI.Extensions.UILineRenderer>().Points);

        // A button is 1/18 of the scroll, 27.8 degrees round the control circle. The finger turns
        // 50 degrees anticlockwise in 25 frames and lets go: the spiral runs on by inertia and snaps
        // onto level 9, clicking at levels 7, 8 and 9.
        int clicks = 0;
        World.GiveClip("spiral");
        TouchFrame(OnCircle(0), TouchPhase.Began);
        for (int i = 1; i <= 25; i++)
        {
            TouchFrame(OnCircle(2 * i), TouchPhase.Moved);
            if (World.Effect("spiral").isPlaying) { clicks++; World.Effect("spiral").Stop(); }
        }
        Assert.Equal(7, Spiral.Instance.GetSelectedLevelIndex());
        TouchFrame(OnCircle(50), TouchPhase.Ended);
        for (int i = 0; i < 90; i++)
        {
            Host.Frame();
            if (World.Effect("spiral").isPlaying) { clicks++; World.Effect("spiral").Stop(); }
        }
        Assert.Equal(8, Spiral.Instance.GetSelectedLevelIndex());
        Assert.Equal(3, clicks);
        Assert.Equal(0, float.Parse(LevelButton(8).name), 4); // the button stands on spiral position 0
        Assert.True(info.text.gameObject.activeSelf);
        Assert.Equal("1/3", info.text.GetComponent<Text>().text);
        Assert.False(info.holder.GetChild(5).gameObject.activeSelf);
    }

    [Fact]
    public void LevelsAboveTheMaxAvailableLevelShowTheirLockAndDoNotOpen()
    {
        World.LaunchLater(() => DataManager.containedData.maxAvailableLevel = 3);
        for (int cycle = 0; cycle < 2; cycle++)
            for (int level = 0; level < DataManager.LevelsCount; level++)
                Assert.Equal(level > 3, ShowsLock(LevelButton(level, cycle)));

        // A far button does nothing; a near one scrolls to it; the selected locked one does not open.
        LevelButton(8).GetComponent<Button>().onClick.Invoke();
        Host.Run(1f);
        Assert.Equal(3, Spiral.Instance.GetSelectedLevelIndex());
        LevelButton(4).GetComponent<Button>().onClick.Invoke();
        Host.Run(1f);
        Assert.Equal(4, Spiral.Instance.GetSelectedLevelIndex());
        LevelButton(4).GetComponent<Button>().onClick.Invoke();
        Host.Run(1f);
        Assert.True(MobileMenu.Instance.mainMenuSection.activeSelf);
        Assert.False(MobileMenu.Instance.levelPreviewSection.gameObject.activeSelf);
        Assert.Null(World.Effect("button"));
    }

    [Fact]
    public void AFingerStopsAnAutoScrollStartedDuringAnother()
    {
        World.LaunchLater(() => DataManager.containedData.maxAvailableLevel = 5);
        LevelButton(6).GetComponent<Button>().onClick.Invoke();
        for (int i = 0; i < 7; i++)
            Host.Frame();
        Spiral.Instance.FocusOnNextLevel(); // on to level 8 while the scroll to level 7 ends
        for (int i = 0; i < 3; i++)
            Host.Frame();
        TouchFrame(OnCircle(0), TouchPhase.Began);
        string held = LevelButton(7).name;
        TouchFrame(OnCircle(0), TouchPhase.Stationary);
        TouchFrame(OnCircle(0), TouchPhase.Stationary);
        Assert.Equal(held, LevelButton(7).name);
    }

    [Fact]
    public void TappingLevelsWhoseLastDigitsSpell20142014TurnsOnDebugAndSavesIt()
    {
        string folder = World.LaunchLater();
        // Far buttons of the second cycle only record their digit: levels 5, then 2 0 1 4 2 0 1 4.
        int[] levels = { 4, 1, 9, 0, 3, 1, 9, 0, 3 };
        for (int i = 0; i < levels.Length; i++)
        {
            Assert.Contains("<isDebug>False</isDebug>", World.SaveFile(folder));
            LevelButton(levels[i], 1).GetComponent<Button>().onClick.Invoke();
        }
        Assert.True(DataManager.containedData.isDebug);
        Assert.Contains("<isDebug>True</isDebug>", World.SaveFile(folder));
        Assert.True(Spiral.Instance.settingsDebugButton.activeSelf);
        Assert.Equal(0, Spiral.Instance.GetSelectedLevelIndex());
    }

    [Fact]
    public void AMouseDragTurnsTheSpiralAsATouchDoes()
    {
        World.LaunchLater(() => DataManager.containedData.maxAvailableLevel = 5);
        Host.SetMouse(OnCircle(0), true);
        Host.Frame();
        for (int i = 1; i <= 25; i++)
        {
            Host.SetMouse(OnCircle(-2 * i), true);
            Host.Frame();
        }
        for (int i = 0; i < 10; i++)
            Host.Frame(); // held still: no inertia left
        Host.SetMouse(OnCircle(-50), false);
        Host.Run(1.5f);
        Assert.Equal(3, Spiral.Instance.GetSelectedLevelIndex());
    }

    [Fact]
    public void EachAllSymbolsCelebrationTellsOnlyItsOwnCallerOnce()
    {
        World.LaunchLater(() => DataManager.containedData.maxAvailableLevel = 3);
        var info = LevelInfoAnimationController.Instance;
        int first = 0, second = 0;
        info.PlayAllSymbolsCollectedAnimation(2, () => first++);
        Host.Run(1f);
        Assert.False(Spiral.Instance.settingsButton.enabled); // input waits for the animation
        Host.Run(2f);
        Assert.True(Spiral.Instance.settingsButton.enabled);
        Assert.True(info.holder.GetChild(2).gameObject.activeSelf);
        Assert.Equal(1, first);

        info.PlayAllSymbolsCollectedAnimation(2, () => second++);
        Host.Run(3f);
        Assert.Equal(1, first);
        Assert.Equal(1, second);
    }
}
