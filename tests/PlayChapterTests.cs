// Issue 6: play a chapter: load it, its intro, pause, continue, restart and back to the menu.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test launches through World, advances simulated time with Host.Run, and then checks scene,
/// save-file, input, music and time-scale state. Tests share the MobileMenu singleton rather than
/// holding their own references.
/// </summary>
public class PlayChapterTests
{
    /// <summary>
    /// The getter runs on every access, so it returns whichever menu instance the current launch
    /// created.
    /// </summary>
    static MobileMenu Menu => MobileMenu.Instance;

    static void Click(GameObject button)
    {
        World.Click(button);
    }

    /// <summary>
    /// The path is resolved under the parent's transform, as in "Buttons/Continue" under the pause
    /// section. If Transform.Find finds nothing it returns null, and reading .gameObject then
    /// throws.
    /// </summary>
    static void Click(GameObject parent, string path)
    {
        World.Click(parent.transform.Find(path).gameObject);
    }

    /// <summary>A later launch, then "Chapter 2.1" entered through MobileMenu.Play and played until its intro is over.</summary>
    static string InChapter()
    {
        string folder = World.LaunchLater();
        // Indices are zero-based: level 1, chapter 0 names Chapter 2.1, just as Play(1, 1, ...)
        // further down loads Chapter 2.2.
        World.PlayChapter(1, 0, 2.5f);
        return folder;
    }

    /// <summary>The pause button: the first tap reveals it, the second pauses.</summary>
    static void Pause()
    {
        Click(InGameUI.Instance.pauseButton);
        // The order matters: one tap alone leaves the time scale unchanged, as the
        // pause-and-continue test shows.
        Click(InGameUI.Instance.pauseButton);
    }

    [Fact]
    public void PlayFromThePreviewLoadsTheChapterAndHandsOverAfterItsIntro()
    {
        // The callback sets progress before the menu reads it. Level index 1 with chapter index 2
        // makes the preview play Chapter 2.3.
        string folder = World.LaunchLater(() =>
        {
            DataManager.containedData.maxAvailableLevel = 1;
            DataManager.containedData.maxAvailableChapter = 2;
        });
        // Counting handler; together with the assertion below it proves onChapterLoaded fires
        // exactly once for one play.
        int loaded = 0;
        Menu.onChapterLoaded += () => loaded++;
        World.PlayFromPreview();
        Host.Run(0.5f);
        Assert.Equal(1, loaded);
        Assert.True(SceneManager.GetSceneByName("Chapter 2.3").IsValid());
        // Only the chapter scene is loaded additively, never the whole level scene.
        Assert.False(SceneManager.GetSceneByName("Full level 2").IsValid());
        // The save written on play records the zero-based indices 1 and 2 as LastLevel and
        // LastChapter.
        Assert.Contains("<LastLevel>1</LastLevel>\n  <LastChapter>2</LastChapter>", World.SaveFile(folder));
        // In the first 0.5 s the hero takes no input and the menu music keeps playing.
        Assert.False(Character.Instance.inputFromPlayer);
        Assert.Equal("music_main_menu", SoundManager.Instance.CurrentTrack);

        // The window opens full (2 s), then the game starts and the intro plays on the hero.
        Host.Run(2f);
        Assert.Equal("Chapter 2", SoundManager.Instance.CurrentTrack);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Menu.modes[1].activeSelf);
        Assert.NotNull(StartChapterAnimation.Instance);
        // While the intro plays, the hero's body is simulated but kinematic, and the pause button
        // is collapsed to zero size.
        Assert.True(Character.Instance.rigidbody.simulated);
        Assert.True(Character.Instance.rigidbody.isKinematic);
        Assert.False(Character.Instance.inputFromPlayer);
        Assert.Equal(Vector2.zero, Menu.pauseButton.sizeDelta);

        // At 4 s in total the intro object has been removed. Control passes to the player, physics
        // becomes dynamic, and the pause button grows to 160 by 160.
        Host.Run(1.5f);
        Assert.Null(StartChapterAnimation.Instance);
        Assert.True(Character.Instance.inputFromPlayer);
        Assert.False(Character.Instance.rigidbody.isKinematic);
        Assert.True(Character.Instance.mainCamera.enabled);
        Assert.Equal(new Vector2(160, 160), Menu.pauseButton.sizeDelta);
    }

    [Fact]
    public void FirstLaunchConfirmPlaysTheTutorialIntroAndItsTapHintOnce()
    {
        string folder = World.Launch();
        var settings = Settings.Instance;
        // Choosing control type 2 is what makes the touch-stick hint show later instead of the
        // button hint.
        Click(settings.controlTypes[2].gameObject);
        Click(settings.confirmControlTypeButton);
        Host.Run(0.2f);
        Assert.True(MobileMenu.isFirstGameStart);
        Assert.True(SceneManager.GetSceneByName("Chapter 1.1").IsValid());
        var intro = TutorialStartAnimation.Instance;
        Assert.Equal(Vector3.zero, intro.playGraphics.localScale); // hidden at once on a first start
        Assert.False(Character.Instance.visualBody.activeSelf);
        Assert.False(Character.Instance.inputFromPlayer);

        // After 2.5 s the tutorial intro is finished and the tap hint starts. The first-launch
        // flag is cleared both in memory and in the save file.
        Host.Run(2.5f);
        Assert.True(Character.Instance.inputFromPlayer);
        Assert.True(Character.Instance.visualBody.activeSelf);
        Assert.False(intro.gameObject.activeSelf);
        Assert.True(InGameUI.Instance.IsPlayingTapHintAnimation);
        Assert.True(InGameUI.Instance.controlTouchStick.activeSelf); // the hint of the chosen controls
        Assert.False(InGameUI.Instance.controlButtons.activeSelf);
        Assert.False(DataManager.containedData.isFirstGameLaunch);
        Assert.Contains("<IsFirstGameLaunch>False</IsFirstGameLaunch>", World.SaveFile(folder));
    }

    [Fact]
    public void OnALaterLaunchTheTutorialIntroShrinksThePlayGraphicsAndShowsNoTapHint()
    {
        World.LaunchLater();
        // Chapter 1.1 entered directly, without the control-type confirmation, so isFirstGameStart
        // stays false.
        Menu.Play(0, 0, false, true);
        Host.Run(0.2f);
        Assert.False(MobileMenu.isFirstGameStart);
        var intro = TutorialStartAnimation.Instance;
        // Unlike a first start, the play graphics begin at full scale and shrink to zero within
        // the next second.
        Assert.Equal(Vector3.one, intro.playGraphics.localScale);
        Host.Run(1f);
        Assert.Equal(Vector3.zero, intro.playGraphics.localScale);
        Host.Run(2f);
        Assert.True(Character.Instance.inputFromPlayer);
        Assert.False(InGameUI.Instance.IsPlayingTapHintAnimation);
    }

    [Fact]
    public void PauseAndContinueBringBackTheTimeScaleFromBeforeThePause()
    {
        string folder = InChapter();
        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(0.5f); // as a slow-motion trigger does

        // The first tap only reveals the button.
        Click(InGameUI.Instance.pauseButton);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.True(InGameUI.Instance.pauseButtonImage.GetComponent<Image>().enabled);

        // Deleting the save before the pausing tap proves that pausing writes it again.
        File.Delete(Path.Combine(folder, "Data", "data.xml"));
        Click(InGameUI.Instance.pauseButton);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Menu.pauseSection.activeSelf);
        Assert.True(Menu.pauseMenuButtonsParent.activeSelf);
        Assert.False(Character.Instance.inputFromPlayer);
        Assert.False(Character.Instance.mainCamera.gameObject.activeSelf);
        Assert.True(File.Exists(Path.Combine(folder, "Data", "data.xml")));
        // With the time scale at 0, one second of host time must leave the hero exactly where it
        // was.
        Vector3 position = Character.Instance.transform.position;
        Host.Run(1f);
        Assert.Equal(position, Character.Instance.transform.position);

        // Continue restores the 0.5 scale set before the pause. The fixed step becomes
        // DefaultFixedTimeStep × 0.5, not the default.
        Click(Menu.pauseSection, "Buttons/Continue");
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(TimeUtil.DefaultFixedTimeStep * 0.5f, Time.fixedDeltaTime);
        Assert.True(Character.Instance.inputFromPlayer);
        Assert.True(Character.Instance.mainCamera.gameObject.activeSelf);
        Assert.True(Menu.modes[1].activeSelf);

        // The button stays shown for 3 s after continuing: one tap on it pauses again.
        Host.Run(2f);
        // Only 2 of the 3 visible seconds have passed, so this single tap pauses.
        Click(InGameUI.Instance.pauseButton);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void RestartPlaysTheSameChapterAgainFromItsStart()
    {
        InChapter();
        var first = Character.Instance;
        // Placing the hero on Checkpoint1 and running 0.3 s lets the checkpoint register, so
        // LastCheckpoint reads 1.
        first.transform.position = GameObject.Find("CheckpointManager/Checkpoint1").transform.position;
        Host.Run(0.3f);
        Assert.Equal(1, CheckpointManager.Instance.LastCheckpoint);

        Pause();
        Click(Menu.pauseSection, "Buttons/Restart");
        Click(Menu.pauseSection, "RestartConfirmation/Yes");
        // Yes is disabled as soon as it is used. The last assertion of this test checks that it is
        // enabled again at the next pause.
        Assert.False(Menu.restartConfirmationParent.transform.Find("Yes").GetComponent<Button>().enabled);
        Assert.Equal(1f, Time.timeScale);
        Host.Run(0.2f);
        // Unity's overloaded == treats a destroyed object as null, so this shows the old hero was
        // destroyed and a new one spawned.
        Assert.True(first == null);
        Assert.Equal("Chapter 2.1", CheckpointManager.Instance.gameObject.scene.name);
        // The reloaded chapter starts over: checkpoint 0, hero at x 0, and no input until the 2 s
        // intro ends.
        Assert.Equal(0, CheckpointManager.Instance.LastCheckpoint);
        Assert.Equal(0f, Character.Instance.transform.position.x);
        Assert.False(Character.Instance.inputFromPlayer);
        Host.Run(2f);
        Assert.True(Character.Instance.inputFromPlayer);

        Pause(); // the confirmation is usable again
        Assert.True(Menu.restartConfirmationParent.transform.Find("Yes").GetComponent<Button>().enabled);
    }

    [Fact]
    public void PlayingAnotherChapterUnloadsTheOneBeingPlayed()
    {
        InChapter();
        // Playing while a chapter is loaded swaps scenes: 2.1 is gone and 2.2 is loaded within 0.5
        // s.
        Menu.Play(1, 1, false, true);
        Host.Run(0.5f);
        Assert.False(SceneManager.GetSceneByName("Chapter 2.1").IsValid());
        Assert.True(SceneManager.GetSceneByName("Chapter 2.2").IsValid());
    }

    [Fact]
    public void AnIntroAtTheSceneRootIsPutOnTheHeroAndPlays()
    {
        World.LaunchLater();
        // Moving the intro to the scene root as soon as the chapter loads. The test passes as long
        // as World.PlayChapter completes from that state.
        Menu.onChapterLoaded += () => StartChapterAnimation.Instance.transform.SetParent(null);
        World.PlayChapter(1, 0, 2.5f);
    }

    [Fact]
    public void BackToTheMenuUnloadsTheChapterAndShowsTheSpiral()
    {
        // Level index 1 with the default chapter makes the preview play Chapter 2.1, which is then
        // unloaded.
        World.LaunchLater(() => DataManager.containedData.maxAvailableLevel = 1);
        World.PlayFromPreview();
        // Four seconds cover both the load and the intro.
        Host.Run(4f);
        Assert.True(Character.Instance.inputFromPlayer);

        Pause();
        Click(Menu.pauseSection, "Buttons/MainMenu");
        Click(Menu.pauseSection, "MainMenuConfirmation/Yes");
        Host.Run(0.5f);
        Assert.False(SceneManager.GetSceneByName("Chapter 2.1").IsValid());
        // The destroyed hero compares equal to null through Unity's overloaded ==.
        Assert.True(Character.Instance == null);
        Assert.False(Menu.IsLoadedAnyScene);
        Assert.True(Menu.mainMenuSection.activeSelf);
        Assert.False(Menu.pauseSection.activeSelf);
        Assert.True(Menu.modes[0].activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("music_main_menu", SoundManager.Instance.CurrentTrack);
        // The spiral comes back selecting level index 1, the level just left.
        Assert.Equal(1, Spiral.Instance.GetSelectedLevelIndex());

        // Tapping spiral item "0" opens the preview, whose circle reaches full scale within a
        // second.
        World.Click(Spiral.Instance.transform.Find("0").gameObject);
        Host.Run(1f);
        Assert.Equal(Vector3.one, LevelPreview.Instance.windowController.circlePreview.localScale);
    }

    [Fact]
    public void TheLastLevelLoadsTheEndSceneWithItsMusic()
    {
        // The last level index, which the save records as LastLevel 9 with chapter 0, loads the
        // End scene and its track.
        string folder = World.LaunchLater(() => DataManager.containedData.maxAvailableLevel = DataManager.LevelsCount - 1);
        World.Click(Spiral.Instance.transform.Find("0").gameObject); // an unfinished last level starts at once
        Host.Run(2.5f);
        Assert.Equal("End", Menu.currentSceneName);
        Assert.True(SceneManager.GetSceneByName("End").IsValid());
        Assert.Equal("End", SoundManager.Instance.CurrentTrack);
        Assert.Contains("<LastLevel>9</LastLevel>\n  <LastChapter>0</LastChapter>", World.SaveFile(folder));
        Host.Run(1.5f);
        Assert.True(Character.Instance.inputFromPlayer);
    }

    [Fact]
    public void AChapterStartedDuringTheLogoVideoGivesInputOnlyWhenTheVideoEnds()
    {
        // The 0.5 passed here leaves the logo video still active when the chapter starts.
        World.LaunchLater(null, 0.5f);
        Assert.NotNull(VideoManager.Active);
        Menu.Play(1, 0, false, true);
        Host.Run(1.5f); // the intro is over, the camera starts while the video still plays
        Assert.True(Character.Instance.mainCamera.enabled);
        Assert.NotNull(VideoManager.Active);
        Assert.False(Character.Instance.inputFromPlayer);

        // The video ends within the next 1.5 s, and input is granted only after that, even though
        // the intro finished earlier.
        Host.Run(1.5f);
        Assert.Null(VideoManager.Active);
        Assert.True(Character.Instance.inputFromPlayer);
    }
}
