// Issue 5 b): a level's preview in the example's menu scene, opened from the spiral.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using HedgehogTeam.EasyTouch;
using SVGImporter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test launches on an edited save file, opens a level's preview from the spiral and checks
/// the preview's state after a given number of simulated seconds, so the timings in Host.Run calls
/// are the margins the animations are allowed.
/// </summary>
public class PreviewTests
{
    /// <summary>A later launch on a save file edited by edit, with dot bit masks (level, chapter, mask)
    /// written into the file before the game reads it.</summary>
    static string Launch(Action edit, params (int level, int chapter, int mask)[] masks)
    {
        // The launch is given no running time, so the save file on disk can still be edited here
        // before the game reads it.
        string folder = World.LaunchLater(edit, 0f);
        string file = Path.Combine(folder, "Data", "data.xml");
        var xml = new XmlDocument();
        xml.Load(file);
        foreach (var (level, chapter, mask) in masks)
            ((XmlElement)xml.SelectSingleNode("data/Dots/Level_" + level)).SetAttribute("Chapter_" + chapter, mask.ToString());
        xml.Save(file);
        // Only now does the game run, so it reads the file with the masks already in it.
        Host.Run(6f);
        return folder;
    }

    static LevelPreview Preview => LevelPreview.Instance;

    /// <summary>Taps the spiral's selected level (the button standing on spiral position 0) and lets it open.</summary>
    static void OpenSelectedLevel()
    {
        // The spiral's buttons are named by their spiral position as a number; the one whose name
        // is nearest zero by absolute value is the selected one, so names "-1", "0" and "1" pick
        // "0". A name that is not a number makes float.Parse throw.
        var selected = Spiral.Instance.transform.Cast<Transform>().OrderBy(button => Math.Abs(float.Parse(button.name))).First();
        selected.GetComponent<Button>().onClick.Invoke();
        Host.Run(1f);
    }

    static void Click(Component button)
    {
        // onClick.Invoke calls the listeners even on a disabled Button, so the assertion is what
        // keeps a click on an inactive button from passing as a real one.
        Assert.True(button.GetComponent<Button>().enabled);
        button.GetComponent<Button>().onClick.Invoke();
    }

    static List<GameObject> Dots()
    {
        // The dots are listed in sibling order, so index i lines up with bit i of the chapter's
        // mask in the tests below.
        return Enumerable.Range(0, DotsManager.Instance.dotsParent.childCount).Select(i => DotsManager.Instance.dotsParent.GetChild(i).gameObject).ToList();
    }

    static void Touch(float x, float y, TouchPhase phase)
    {
        // The touch's deltaTime matches the 60 frames per simulated second that one Host.Frame
        // stands for.
        Host.SetTouches(new Touch { position = new Vector2(x, y), phase = phase, deltaTime = 1f / 60 });
        Host.Frame();
    }

    static void Gesture(string name, float x, float y, int touches = 1, float distance = 0)
    {
        // The gesture carries the position, the finger count and, for pinches, the distance
        // between the two fingers; the test fails if Raise returns false.
        Assert.True(EasyTouch.Raise(name, new Gesture { position = new Vector2(x, y), touchCount = touches, twoFingerDistance = distance }));
    }

    static float SwitcherX => Preview.chapterSwitcherParent.anchoredPosition.x; // 0 shown, 200 hidden

    [Fact]
    public void TappingTheSelectedLevelOpensItsPreviewOnTheNewestChapter()
    {
        Launch(() =>
        {
            DataManager.containedData.maxAvailableLevel = 2;
            DataManager.containedData.maxAvailableChapter = 1;
            DataManager.CollectSymbol(2, 1);
        }, (2, 1, 0b000101));
        World.GiveClip("button");
        OpenSelectedLevel();

        Assert.True(World.Effect("button").isPlaying);
        Assert.False(MobileMenu.Instance.mainMenuSection.activeSelf);
        Assert.True(Preview.gameObject.activeSelf);
        Assert.Equal(2, Preview.currentLevel);
        Assert.Equal(1, Preview.indexOfFocusedChapter);
        // The rounds of the newest level: chapters 0 and 1 open, 2 closed, in the compact layout.
        Assert.True(Preview.chapters[0].GetComponent<Button>().enabled);
        Assert.True(Preview.chapters[1].GetComponent<Button>().enabled);
        Assert.False(Preview.chapters[2].GetComponent<Button>().enabled);
        Assert.Equal(new[] { true, false, false }, Preview.lines.Select(l => l.gameObject.activeSelf));
        Assert.Equal(Preview.chapters[1].anchoredPosition, Preview.focus.anchoredPosition);
        Assert.Equal(Vector3.one, Preview.windowController.circlePreview.localScale);
        Assert.Equal("preview 3.2", Preview.previewMaterial.mainTexture.name);
        Assert.True(Preview.playGameButton.activeSelf);
        // The chapter's symbol, and its dots: 2 of 6 collected.
        Assert.True(Preview.symbolsHolder.gameObject.activeSelf);
        // Level 2, chapter 1 gives frame 2 * 3 + 1 = 7 of the symbols' animation.
        Assert.Equal(2 * 3 + 1, Preview.symbolsHolder.currentFrame);
        Assert.Equal("2/6", Preview.dotsInfoText.text);
        Assert.Equal(6, Dots().Count);
    }

    [Fact]
    public void TheDotsAndTheirCountComeFromTheChaptersBitMask()
    {
        // Chapter 0's mask is zero, so all its four dots stay black and the count reads "0/4";
        // chapter 1's mask 0b10110 is 22.
        Launch(() => DataManager.containedData.maxAvailableLevel = 3, (1, 0, 0), (1, 1, 0b10110));
        Spiral.Instance.FocusOnLevel(1);
        OpenSelectedLevel();
        Assert.Equal(0, Preview.indexOfFocusedChapter);
        Assert.Equal("0/4", Preview.dotsInfoText.text);
        Assert.All(Dots(), dot => Assert.Equal(Color.black, dot.GetComponent<SVGImage>().color));

        // Chapter 2 has five dots (DotsInfo "01011" marks which are black); bits 1, 2 and 4 of its
        // mask are collected: full size and white, also the dot objects that were black before.
        Click(Preview.chapters[1]);
        Host.Run(2f);
        Assert.Equal(1, Preview.indexOfFocusedChapter);
        Assert.Equal("3/5", Preview.dotsInfoText.text);
        var dots = Dots();
        Assert.Equal(5, dots.Count);
        for (int i = 0; i < 5; i++)
        {
            // For 0b10110, bits 1, 2 and 4 are set and bits 0 and 3 are not, which gives the three
            // collected dots of "3/5".
            bool collected = (0b10110 & (1 << i)) != 0;
            Assert.Equal(collected ? Color.white : Color.black, dots[i].GetComponent<SVGImage>().color);
            Assert.Equal(collected ? 0.1f : 0.05f, dots[i].transform.localScale.x, 3);
            // The DotsInfo string chooses the graphic independently of the mask: positions 1, 3
            // and 4 use dot_black whether collected or not.
            Assert.Equal("01011"[i] == '1' ? "dot_black" : "dot_white", dots[i].GetComponent<SVGImage>().vectorGraphics.name);
        }
    }

    [Fact]
    public void ChaptersSwitchByTheirButtonsAndBySwipesOnTheRightOfTheScreen()
    {
        // Chapter 0 has one bit set of its four dots, chapter 1 two of its five, which the "1/4"
        // and "2/5" below check.
        Launch(() => DataManager.containedData.maxAvailableLevel = 3, (1, 0, 0b1), (1, 1, 0b11));
        Spiral.Instance.FocusOnLevel(1);
        OpenSelectedLevel();
        Assert.Equal(0, Preview.indexOfFocusedChapter);

        // A vertical swipe on the right of a 1920-wide screen: upward from y 300 to 700 moves to
        // the next chapter, downward moves back.
        Touch(1800, 300, TouchPhase.Began);
        Touch(1800, 700, TouchPhase.Ended);
        Host.Run(2f);
        Assert.Equal(1, Preview.indexOfFocusedChapter);
        Assert.Equal("2/5", Preview.dotsInfoText.text);
        Touch(900, 700, TouchPhase.Began); // the left of the screen: no switch
        Touch(900, 300, TouchPhase.Ended);
        Host.Run(2f);
        Assert.Equal(1, Preview.indexOfFocusedChapter);
        Touch(1800, 700, TouchPhase.Began);
        Touch(1800, 300, TouchPhase.Ended);
        Host.Run(2f);
        Assert.Equal(0, Preview.indexOfFocusedChapter);
        Assert.Equal("1/4", Preview.dotsInfoText.text);

        Click(Preview.chapters[2]);
        Host.Run(2f);
        Assert.Equal(2, Preview.indexOfFocusedChapter);
        Assert.Equal("preview 2.3", Preview.previewMaterial.mainTexture.name);
        Assert.Equal(Preview.chapters[2].anchoredPosition, Preview.focus.anchoredPosition);
    }

    [Fact]
    public void TheFullLevelZoomsAndPansWithGesturesAndATapTogglesTheUI()
    {
        Launch(() => DataManager.containedData.maxAvailableLevel = 3);
        Spiral.Instance.FocusOnLevel(1);
        OpenSelectedLevel();
        // The fourth round opens the whole level in its own scene with its own camera, which
        // becomes Camera.main; the play button is hidden there.
        Click(Preview.chapters[3]);
        Host.Run(3f);
        Assert.Equal(3, Preview.indexOfFocusedChapter);
        Assert.True(SceneManager.GetSceneByName("Full level 2").IsValid());
        var camera = LevelPreviewCamera.cameraComponent;
        Assert.True(camera.enabled);
        Assert.Same(camera, Camera.main);
        Assert.False(Preview.playGameButton.activeSelf);
        Assert.Equal(24, camera.orthographicSize);
        Assert.Equal(0, SwitcherX);

        // A double tap zooms in on the point under it and hides the UI; a drag pans, up to the
        // level's border; a second double tap zooms out to the start.
        Gesture("On_DoubleTap", 960 + 480, 540);
        Host.Run(1.5f);
        Assert.Equal(8, camera.orthographicSize);
        Assert.Equal(200, SwitcherX);
        float x = camera.transform.position.x;
        Assert.True(x > 20);
        Touch(960, 540, TouchPhase.Began);
        Gesture("On_TouchStart", 960, 540);
        Gesture("On_Swipe", 960 - 384, 540);
        // At size 8 the 1080-pixel screen height spans 16 world units, so a 384-pixel drag to the
        // left moves the camera 384 * 16 / 1080, about 5.69 units, to the right.
        Assert.Equal(x + 384 * 16f / 1080, camera.transform.position.x, 3);
        Gesture("On_Swipe", 960 - 3840, 540);
        // A drag far past the border clamps the camera so the view's right edge stays at x 68:
        // half its width at size 8 and 16:9 is 8 * 16 / 9, about 14.22, giving about 53.78.
        Assert.Equal(68 - 8 * 16f / 9, camera.transform.position.x, 3);
        Gesture("On_DoubleTap", 960, 540);
        Host.Run(1.5f);
        Assert.Equal(24, camera.orthographicSize);
        Assert.Equal(new Vector3(20, -4, -10), camera.transform.position);
        Assert.Equal(0, SwitcherX);

        // Two fingers spreading to twice their distance halve the size and hide the UI; closing
        // past the start clamps to the whole view and shows it.
        Host.SetTouches(new Touch { position = new Vector2(900, 540) }, new Touch { position = new Vector2(1020, 540) });
        Host.Frame();
        Gesture("On_TouchStart2Fingers", 960, 540, 2, 100);
        // Starting at a finger distance of 100, spreading to 200 scales the size by 100 / 200,
        // from 24 to 12.
        Gesture("On_Pinch", 960, 540, 2, 200);
        Assert.Equal(12, camera.orthographicSize);
        Host.Run(1.1f);
        Assert.Equal(200, SwitcherX);
        // Closing to 50 would make the size larger than the whole view of 24, so it is clamped to
        // 24 and the UI comes back after its animation.
        Gesture("On_Pinch", 960, 540, 2, 50);
        Gesture("On_TouchUp2Fingers", 960, 540, 2, 50);
        Assert.Equal(24, camera.orthographicSize);
        Host.Run(1.1f);
        Assert.Equal(0, SwitcherX);

        // At the whole view a tap hides the UI and the next shows it; so too in the new scene and
        // camera of a full view closed and opened again.
        Gesture("On_SimpleTap", 960, 540);
        Host.Run(1.1f);
        Assert.Equal(200, SwitcherX);
        Gesture("On_SimpleTap", 960, 540);
        Host.Run(1.1f);
        Assert.Equal(0, SwitcherX);
        Click(Preview.backButton);
        Host.Run(1f);
        Assert.False(SceneManager.GetSceneByName("Full level 2").IsValid());
        // The static event fields of EasyTouch are read by reflection; null means no handler of
        // the closed camera is left subscribed.
        foreach (var gesture in new[] { "On_SimpleTap", "On_Cancel2Fingers" }) // the closed camera keeps no handler
            Assert.Null(typeof(EasyTouch).GetField(gesture, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
        OpenSelectedLevel();
        Click(Preview.chapters[3]);
        Host.Run(3f);
        Gesture("On_SimpleTap", 960, 540);
        Host.Run(1.1f);
        Assert.Equal(200, SwitcherX);
    }

    [Fact]
    public void OnceAChaptersDotsAreAllCollectedItsHistoryShowsAndTurnsPages()
    {
        // Chapter 0's mask 0b1111 covers all four of its dots, so its count is hidden and its
        // history can be opened; chapter 1 keeps "1/5".
        Launch(() => DataManager.containedData.maxAvailableLevel = 3, (1, 0, 0b1111), (1, 1, 0b1));
        Spiral.Instance.FocusOnLevel(1);
        OpenSelectedLevel();
        Assert.False(Preview.dotsInfoText.gameObject.activeSelf);
        Click(Preview.historyButton);
        Host.Run(1f);
        var history = HistoryManager.Instance;
        Assert.True(history.textBlock.enabled);
        Assert.False(Preview.previewImage.activeSelf);
        Assert.False(Preview.playGameButton.activeSelf);
        Assert.True(DataManager.isPressedHistoryButton[1].isPressed[0]);
        // Pages hold up to three lines and each next page moves by one line; past the last line
        // the page stays at "The last line.", and the previous page moves back one line.
        Assert.Equal("Level 2, chapter 1: the first line.\nThe second line.\nThe third line.", history.textBlock.text);
        history.ShowNextPage();
        Assert.Equal("The second line.\nThe third line.\nThe last line.", history.textBlock.text);
        history.ShowNextPage();
        history.ShowNextPage();
        history.ShowNextPage();
        Assert.Equal("The last line.", history.textBlock.text);
        history.ShowPreviousPage();
        Assert.Equal("The third line.\nThe last line.", history.textBlock.text);
        Click(Preview.historyButton);
        Host.Run(1f);
        Assert.False(history.textBlock.enabled);
        Assert.True(Preview.previewImage.activeSelf);

        // A chapter with dots still to collect shows its count and has no history to open.
        Click(Preview.chapters[1]);
        Host.Run(2f);
        Assert.Equal("1/5", Preview.dotsInfoText.text);
        Assert.False(Preview.historyButton.enabled);
    }

    [Fact]
    public void PlayStartsTheFocusedChapterFromItsStart()
    {
        Launch(() =>
        {
            DataManager.containedData.maxAvailableLevel = 2;
            DataManager.containedData.maxAvailableChapter = 1;
            // A saved checkpoint of 2 is set so the reset to 0 on Play can be checked.
            DataManager.containedData.lastCheckpoint = 2;
        });
        OpenSelectedLevel();
        Click(Preview.playGameButton.transform);
        Host.Run(0.5f);
        // The newest chapter focused is level 2, chapter 1, whose scene is named Chapter 3.2.
        Assert.Equal("Chapter 3.2", MobileMenu.Instance.currentSceneName);
        Assert.True(SceneManager.GetSceneByName("Chapter 3.2").IsValid());
        Assert.Equal(0, DataManager.containedData.lastCheckpoint);
        Assert.False(Preview.playGameButton.GetComponent<Button>().enabled);
        Assert.True(Preview.windowController.circlePreview.localScale.x > 1); // the window opens full
    }

    [Fact]
    public void BackReturnsToTheSpiralAndCelebratesALevelWhoseSymbolsWereCompletedMeanwhile()
    {
        string folder = Launch(() =>
        {
            DataManager.containedData.maxAvailableLevel = 2;
            DataManager.CollectSymbol(2, 0); DataManager.CollectSymbol(2, 1);
        });
        OpenSelectedLevel();
        Assert.False(Preview.levelPic.gameObject.activeSelf); // the newest level's compact switcher
        // The third symbol of level 2 is collected only while the preview is open, so the spiral
        // finds the level newly completed on return.
        DataManager.CollectSymbol(2, 2); // as the chapter played from here would
        Click(Preview.backButton);
        Host.Frame();
        Assert.True(MobileMenu.Instance.mainMenuSection.activeSelf);
        Assert.False(Preview.gameObject.activeSelf);
        Assert.Equal(2, Spiral.Instance.GetSelectedLevelIndex());
        Assert.Contains("<wasBackButtonOnLevelPreviewPressed>True</wasBackButtonOnLevelPreviewPressed>", World.SaveFile(folder));
        // The holder's child 2 is the animation of level 2.
        var animation = LevelInfoAnimationController.Instance.holder.GetChild(2).GetComponent<SVGFrameAnimator>();
        Host.Run(1.5f);
        Assert.True(animation.IsPlaying);
        // The settings button is disabled while the celebration plays and enabled again once the
        // animation stops on its last frame.
        Assert.False(Spiral.Instance.settingsButton.enabled);
        Host.Run(1f);
        Assert.False(animation.IsPlaying);
        Assert.Equal(animation.FramesCount - 1, animation.currentFrame);
        Assert.True(Spiral.Instance.settingsButton.enabled);

        // An older level's preview shows the level picture again.
        Spiral.Instance.FocusOnLevel(1);
        OpenSelectedLevel();
        Assert.True(Preview.levelPic.gameObject.activeSelf);
    }
}
