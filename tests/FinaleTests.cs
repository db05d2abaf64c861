// Issue 11: the finale, in the example's "End" scene reached as a player reaches it: a later launch
// with the last level open, its button on the spiral, whose preview starts the unfinished level at once.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FinaleTests
{
    [Fact]
    public void TheLastSymbolPlaysTheFinaleSavesTheFinishedGameAndShowsTheWholeLastLevel()
    {
        string folder = World.LaunchLater(() =>
        {
            DataManager.containedData.maxAvailableLevel = DataManager.LevelsCount - 1;
            DataManager.containedData.controls = (int)Settings.ControlType.ACCELEROMETER;
        });
        Spiral.Instance.transform.Find("0").GetComponent<Button>().onClick.Invoke();
        Host.Run(4f);
        var hero = Character.Instance;
        Assert.Equal("End", hero.gameObject.scene.name);
        var final = Object.FindObjectOfType<FinalScript>();
        // The scene's timings, shortened: the serpent joins 1 s after the symbol, the titles end 1 s
        // later, the menu loads 1 s after that.
        final.timeUroborosFromSymbolToStart = final.timeUroborosFromStartToEndOfTitles = final.timeUroborosFromEndOfTitlesToFinish = 1;
        final.delayBeforeChangeTitle = 0.5f;

        Host.SetAcceleration(new Vector3(0.3f, 0, 0)); // tilted right, to the symbol at x 8
        Host.Run(1.5f);
        Host.SetAcceleration(Vector3.zero);
        Assert.Contains("<isGameFinished>True</isGameFinished>", World.SaveFile(folder));
        Assert.Contains("YOUR_ACHIEVEMENT_ID_FINISH_GAME", Social.reportedIds);
        Assert.False(MobileMenu.Instance.pauseButton.GetComponent<Button>().enabled);
        Assert.True(hero.mainCamera.GetComponent<BordersInFinal>().enabled);
        Assert.Same(final.cameraTarget, hero.mainCamera.target);
        Assert.True(Uroboros.Instance.canControlTarget);

        Host.Run(1f);
        Assert.Same(final.cameraTarget, Uroboros.Instance.transform.parent.parent);
        Assert.True(final.cameraTarget.position.y > 1);
        Assert.True(final.platforms.position.y < -2);
        Assert.Same(final.characterParent, hero.transform.parent);
        Host.Run(1f); // Complete: the serpent rides the final moving platform
        Assert.False(Uroboros.Instance.canControlTarget);
        Assert.Same(final.finalMovingPlatform.transform, final.uroTarget.parent);

        Host.Run(5f); // LoadMenu: the chapter ends, the camera zooms out to the whole level
        Assert.False(SceneManager.GetSceneByName("End").IsValid());
        Assert.True(SceneManager.GetSceneByName("Full level End").IsValid());
        Assert.True(LevelPreview.Instance.gameObject.activeSelf);
        Assert.Equal(DataManager.LevelsCount - 1, LevelPreview.Instance.currentLevel);
    }
}
