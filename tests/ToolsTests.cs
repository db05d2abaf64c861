/*
 * Covers the debug and tooling features: the debug screen's editor for the XML save, the FPS
 * readout, debug keys for checkpoints and respawn, the trailer's star field, ScaleAdaptiveImage's
 * sprite choice, FromCameraToCanvas and the natural-order string comparator. ToolsWorld holds the
 * shared steps: clicking a Button by scene path, entering level 1's chapter from the menu and
 * pressing a key for one frame. Scene tests begin with World.LaunchLater, sometimes seeding
 * DataManager.containedData, and read the file back with World.SaveFile. Component tests build
 * objects inactive, set fields, then activate them so startup code sees the fields.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Helpers of the tools and achievements tests: clicks, and a chapter entered from the menu.</summary>
public static class ToolsWorld
{
    /// <summary>
    /// Invokes onClick directly. GameObject.Find takes the full path and finds only active objects,
    /// so the section holding the button must already be open.
    /// </summary>
    public static void Click(string path)
    {
        GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>From the main menu on level 1: taps its button on the spiral, then Play in its preview.</summary>
    public static void EnterChapter()
    {
        World.PlayFromPreview();
        // Four seconds of game time let the chapter load; the hero must then exist.
        Host.Run(4f);
        Assert.NotNull(Character.Instance);
    }

    /// <summary>
    /// Presses the key and runs one frame, so code that polls input in Update sees the press.
    /// </summary>
    public static void Key(KeyCode key)
    {
        Host.KeyDown(key);
        Host.Frame();
    }
}

public class ToolsTests
{
    [Fact]
    public void DebugScreenEditsTheSaveCollectsEverythingAndResets()
    {
        // Debug mode makes the debug tab reachable; the level limit and music volume are values to
        // find in the XML and to check after the reset.
        string folder = World.LaunchLater(() =>
        {
            DataManager.containedData.isDebug = true;
            DataManager.containedData.maxAvailableLevel = 2;
            DataManager.containedData.musicVolume = 0.25f;
        });
        ToolsWorld.Click("Canvas/Menu/MainMenu/SettingsButton");
        ToolsWorld.Click("Canvas/Menu/Settings/Tabs/DebugTab");
        var field = GameObject.Find("Canvas/Menu/Settings/Debug/DataFile").GetComponent<InputField>();
        // The field shows the save as XML with two-space indentation and newlines, each level as
        // an element with one attribute per chapter.
        Assert.Contains("\n  <MaxAvailableLevel>2</MaxAvailableLevel>\n", field.text);
        Assert.Contains("<Level_0\n      Chapter_0=\"0\"\n      Chapter_1=\"0\"", field.text);

        // Editing the text and pressing Save updates the container, writes the file and refreshes
        // the spiral: with limit 5, button 5 loses its lock and button 6 keeps it.
        field.text = field.text.Replace("<MaxAvailableLevel>2<", "<MaxAvailableLevel>5<");
        ToolsWorld.Click("Canvas/Menu/Settings/Debug/Save");
        Assert.Equal(5, DataManager.containedData.maxAvailableLevel);
        Assert.Contains("<MaxAvailableLevel>5</MaxAvailableLevel>", World.SaveFile(folder));
        var spiral = Spiral.Instance.transform;
        Assert.False(spiral.GetChild(5).Find("Icon/Lock").gameObject.activeSelf);
        Assert.True(spiral.GetChild(6).Find("Icon/Lock").gameObject.activeSelf);

        ToolsWorld.Click("Canvas/Menu/Settings/Debug/CollectAllDots");
        ToolsWorld.Click("Canvas/Menu/Settings/Debug/CollectAllSymbols");
        Assert.True(DataManager.IsAllDotsAllLevelsCollected());
        Assert.True(DataManager.IsAllSymbolsAllLevelsCollected());
        // After both collect buttons, exactly one achievement ID has been reported, the one for
        // all symbols.
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_COLLECT_ALL_SYMBOLS" }, Social.reportedIds);

        // Focusing level 5 first shows that the reset also moves the spiral back to level 0.
        Spiral.Instance.FocusOnLevel(5);
        // ResetGame clears the level limit, dots and symbols, keeps the music volume and writes
        // the file at once.
        ToolsWorld.Click("Canvas/Menu/Settings/Debug/ResetGame");
        Assert.Equal(0, DataManager.containedData.maxAvailableLevel);
        Assert.Equal(0, DataManager.CountAllDots());
        Assert.Equal(0, DataManager.CountAllSymbols());
        Assert.Equal(0.25f, DataManager.containedData.musicVolume);
        Assert.Equal(0, Spiral.Instance.GetSelectedLevelIndex());
        Assert.Contains("<MaxAvailableLevel>0</MaxAvailableLevel>", World.SaveFile(folder));
    }

    [Fact]
    public void InvalidXmlShowsItsMessageAndLeavesTheSaveAlone()
    {
        string folder = World.LaunchLater(() => DataManager.containedData.isDebug = true);
        ToolsWorld.Click("Canvas/Menu/MainMenu/SettingsButton");
        ToolsWorld.Click("Canvas/Menu/Settings/Tabs/DebugTab");
        string before = World.SaveFile(folder);
        var field = GameObject.Find("Canvas/Menu/Settings/Debug/DataFile").GetComponent<InputField>();
        // The MaxAvailableLevel element is never closed. Save then replaces the field's text with
        // a message starting "Invalid XML!!!" while the file and the container keep their earlier
        // values.
        field.text = "<data><MaxAvailableLevel>5</data>";
        ToolsWorld.Click("Canvas/Menu/Settings/Debug/Save");
        Assert.StartsWith("Invalid XML!!!", field.text);
        Assert.Equal(before, World.SaveFile(folder));
        Assert.Equal(0, DataManager.containedData.maxAvailableLevel);
    }

    [Fact]
    public void FpsTextShowsTheAverageEveryHundredFrames()
    {
        World.LaunchLater();
        var fps = MobileMenu.Instance.fps; // shown in the example's debug mode
        fps.text = "";
        // Runs up to 100 frames until the first readout appears, aligning the test with the
        // 100-frame cycle. After that, 99 frames leave the text empty and the hundredth writes the
        // average, 59 or 60 at the host's frame rate.
        for (int i = 0; i < 100 && fps.text == ""; i++) Host.Frame();
        fps.text = "";
        for (int i = 0; i < 99; i++) Host.Frame();
        Assert.Equal("", fps.text);
        Host.Frame();
        Assert.InRange(int.Parse(fps.text), 59, 60);
    }

    [Fact]
    public void DebugKeysMoveTheHeroBetweenCheckpointsAndRespawnIt()
    {
        World.LaunchLater();
        ToolsWorld.EnterChapter();
        var hero = Character.Instance.transform;
        // F2 moves the hero to the next checkpoint: checkpoint 1 at (20, 0.4); two more presses
        // end on checkpoint 2 at (36, 0.4).
        ToolsWorld.Key(KeyCode.F2);
        Assert.Equal(1, CheckpointManager.Instance.LastCheckpoint);
        Assert.Equal(new Vector2(20, 0.4f), (Vector2)hero.position);
        ToolsWorld.Key(KeyCode.F2);
        ToolsWorld.Key(KeyCode.F2);
        Assert.Equal(2, CheckpointManager.Instance.LastCheckpoint);
        Assert.Equal(new Vector2(36, 0.4f), (Vector2)hero.position);
        // F1 steps back to checkpoint 1's spot.
        ToolsWorld.Key(KeyCode.F1);
        Assert.Equal(new Vector2(20, 0.4f), (Vector2)hero.position);

        // The hero is moved to x 24 and left for half a second; then C and R each return it to
        // checkpoint 1 at (20, 0.4).
        foreach (var key in new[] { KeyCode.C, KeyCode.R })
        {
            hero.position = new Vector3(24, 0.4f, hero.position.z);
            Host.Run(0.5f);
            ToolsWorld.Key(key);
            Assert.Equal(new Vector2(20, 0.4f), (Vector2)hero.position);
        }
    }

    [Fact]
    public void OutsideDebugModeTheKeysDoNothing()
    {
        World.LaunchLater();
        // With Game.debugMode off, F2 leaves the checkpoint at 0 and the hero where it started.
        Game.Instance.debugMode = false;
        ToolsWorld.EnterChapter();
        Vector2 start = Character.Instance.transform.position;
        ToolsWorld.Key(KeyCode.F2);
        Assert.Equal(0, CheckpointManager.Instance.LastCheckpoint);
        Assert.Equal(start, (Vector2)Character.Instance.transform.position);
    }

    [Fact]
    public void TrailerScattersStarsGrowsItsLinesAndBringsInTheMainStars()
    {
        World.Fresh();
        // Two templates, a 20 by 10 area and 40 stars. The clones land within x ±10 and y ±5, half
        // the area on each side of the origin, each at scale 0.1 or less, and both templates are
        // used.
        var templates = new[] { new GameObject("StarA"), new GameObject("StarB") };
        var first = new GameObject("MainStar1");
        var second = new GameObject("MainStar2");
        var go = new GameObject("Trailer");
        go.SetActive(false);
        var trailer = go.AddComponent<TrailerScript>();
        trailer.referenceStars = templates;
        trailer.starsArea = new Vector2(20, 10);
        trailer.starsCount = 40;
        trailer.lines = new[] { new GameObject("Line1").AddComponent<LineRenderer>(), new GameObject("Line2").AddComponent<LineRenderer>() };
        trailer.mainStars = new[]
        {
            new TrailerScript.StarParameter { star = first.transform, delay = 1 },
            new TrailerScript.StarParameter { star = second.transform, delay = 2 },
        };
        go.SetActive(true);
        Host.Frame();

        // Clones are found by the "(Clone)" suffix that Instantiate gives their names.
        var stars = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.EndsWith("(Clone)")).ToArray();
        Assert.Equal(40, stars.Length);
        Assert.All(stars, s => Assert.True(Math.Abs(s.position.x) <= 10 && Math.Abs(s.position.y) <= 5 && s.localScale.x <= 0.1f));
        Assert.Contains(stars, s => s.name.StartsWith("StarA"));
        Assert.Contains(stars, s => s.name.StartsWith("StarB"));
        Assert.False(first.activeSelf);
        Assert.False(second.activeSelf);

        // Line widths grow over time. At 0.2 s the first line's start width is between 0.01 and
        // 0.07 and equals the second line's end width; by 1.2 s it is about 0.08.
        Host.Run(0.2f);
        float width = trailer.lines[0].startWidth;
        Assert.InRange(width, 0.01f, 0.07f);
        Assert.Equal(width, trailer.lines[1].endWidth);
        // The main stars switch on after their delays: the first by 1.2 s, the second by 2.2 s.
        Host.Run(1f);
        Assert.InRange(trailer.lines[0].startWidth, 0.08f, 0.0821f);
        Assert.True(first.activeSelf);
        Assert.False(second.activeSelf);
        Host.Run(1f);
        Assert.True(second.activeSelf);
    }

    [Fact]
    public void ScaleAdaptiveImageShowsTheSmallestSpriteWideEnough()
    {
        World.Fresh();
        var canvas = new GameObject("Canvas");
        canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        canvas.AddComponent<Canvas>();
        // Each sprite carries only a name to identify it and a texture of the given width.
        Func<int, Sprite> sprite = w => new Sprite { name = "w" + w, texture = new Texture2D { width = w } };
        // Builds the image inactive under a 1920 x 1080 canvas at the given width and scale,
        // activates it and runs one frame before reading the sprite it chose.
        Func<float, float, string> shown = (width, scale) =>
        {
            var go = new GameObject("Image");
            go.SetActive(false);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, 100);
            go.transform.SetParent(canvas.transform);
            go.transform.localScale = Vector3.one * scale;
            var image = go.AddComponent<Image>();
            go.AddComponent<ScaleAdaptiveImage>().sprites = new[] { sprite(1024), sprite(256), sprite(512) };
            go.SetActive(true);
            Host.Frame();
            return image.sprite.name;
        };
        // The sprites are listed out of order, yet the narrowest one wide enough wins. Width 300
        // gets 512, width 256 gets exactly 256, width 2000 exceeds all and gets the widest, 1024.
        // Scale 2 turns 300 into 600, so it also gets 1024.
        Assert.Equal("w512", shown(300, 1));
        Assert.Equal("w256", shown(256, 1));
        Assert.Equal("w1024", shown(2000, 1));
        Assert.Equal("w1024", shown(300, 2));
        // On a 960 x 540 screen the same 300-wide image gets 256 instead of 512, so the choice
        // follows the image's size on screen, not only its size in the canvas.
        Host.SetScreen(960, 540);
        Assert.Equal("w256", shown(300, 1));
    }

    [Fact]
    public void CanvasElementFollowsTheHeroUntilNThenFreezesAtItsTargetSize()
    {
        World.LaunchLater();
        ToolsWorld.EnterChapter();
        var canvasObject = new GameObject("TrailerCanvas");
        canvasObject.SetActive(false);
        canvasObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
        var canvas = canvasObject.AddComponent<Canvas>();
        var tool = canvasObject.AddComponent<FromCameraToCanvas>();
        tool.obj = Scenes.Ui("Over", canvasObject).GetComponent<RectTransform>();
        tool.target = Scenes.Ui("Target", canvasObject).transform;
        tool.target.GetComponent<RectTransform>().sizeDelta = new Vector2(425, 300);
        canvasObject.SetActive(true);
        var camera = Character.Instance.mainCamera.GetCamera();
        // Viewport coordinates scaled to the 1920 x 1080 canvas; viewport (0.5, 0.5) gives (960,
        // 540). The tool must keep obj within half a pixel of this point.
        Func<Vector2> overHero = () =>
        {
            Vector2 v = camera.WorldToViewportPoint(Character.Instance.transform.position);
            return new Vector2(v.x * 1920, v.y * 1080);
        };

        Host.Frame();
        Assert.True((tool.obj.anchoredPosition - overHero()).magnitude < 0.5f);
        Character.Instance.transform.position += new Vector3(3, 0, 0);
        Host.Frame();
        Assert.True((tool.obj.anchoredPosition - overHero()).magnitude < 0.5f);

        // N freezes obj: it keeps its anchored position while the hero moves on, takes the
        // target's 425 x 300 size, and its scale becomes orthographicSize × referencePixelsPerUnit
        // × scaleFactor / 850.
        ToolsWorld.Key(KeyCode.N);
        Vector2 frozen = tool.obj.anchoredPosition;
        Assert.Equal(new Vector2(425, 300), tool.obj.sizeDelta);
        Assert.Equal(camera.orthographicSize * canvas.referencePixelsPerUnit * canvas.scaleFactor / 850f, tool.obj.localScale.x, 4);
        Character.Instance.transform.position += new Vector3(3, 0, 0);
        Host.Run(0.5f);
        Assert.Equal(frozen, tool.obj.anchoredPosition);
    }

    [Fact]
    public void AlphanumComparatorPutsNumbersInNaturalOrder()
    {
        // Digit runs compare by value, so 3 sorts before 20 and 2 before 10, and a name that is a
        // prefix comes first, as level1 before level1b. A non-string argument makes Compare return
        // 0.
        var names = new[] { "level10", "level2", "b", "level1b", "level1", "a20x", "a3x" };
        Array.Sort(names, new AlphanumComparatorFast());
        Assert.Equal(new[] { "a3x", "a20x", "b", "level1", "level1b", "level2", "level10" }, names);
        Assert.Equal(0, new AlphanumComparatorFast().Compare(3, "a"));
    }
}
