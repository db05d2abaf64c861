// Issue 11: the finale, in the example's "End" scene reached as a player reaches it: a later launch
// with the last level open, its button on the spiral, the preview that starts it.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class FinaleTests
{
    readonly ITestOutputHelper output;
    public FinaleTests(ITestOutputHelper output) { this.output = output; }

    [Fact]
    public void TheLastSymbolPlaysTheFinaleSavesTheFinishedGameAndShowsTheWholeLastLevel()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        string folder = World.LaunchLater(() =>
        {
            DataManager.containedData.maxAvailableLevel = DataManager.LevelsCount - 1;
            DataManager.containedData.controls = (int)Settings.ControlType.ACCELEROMETER;
        });
        Spiral.Instance.transform.Find("0").GetComponent<Button>().onClick.Invoke();
        Host.Run(4f);
        output.WriteLine("launched " + clock.ElapsedMilliseconds);
        var hero = Character.Instance;
        Assert.Equal("End", hero.gameObject.scene.name);
        Assert.True(hero.inputFromPlayer);

        Host.SetAcceleration(new Vector3(0.3f, 0, 0)); // tilted right, to the symbol at x 8
        Host.Run(1.5f);
        Host.SetAcceleration(Vector3.zero);
        Assert.Contains("<isGameFinished>True</isGameFinished>", World.SaveFile(folder));
        Assert.Contains("YOUR_ACHIEVEMENT_ID_FINISH_GAME", Social.reportedIds);
        Assert.False(MobileMenu.Instance.pauseButton.GetComponent<Button>().enabled);
        Assert.True(hero.mainCamera.GetComponent<BordersInFinal>().enabled);
        Assert.Same(GameObject.Find("CameraTarget").transform, hero.mainCamera.target);
        output.WriteLine("collected " + clock.ElapsedMilliseconds);

        Host.Run(4f);
        Assert.Equal(-10, GameObject.Find("FinalPlatforms").transform.position.y, 3);
        Assert.Same(GameObject.Find("CharacterParent").transform, hero.transform.parent);
        var uroTarget = GameObject.Find("UroTarget").transform;
        Assert.True(Uroboros.Instance.canControlTarget);
        float x = uroTarget.position.x;
        Host.SetAcceleration(new Vector3(-0.3f, 0, 0));
        Host.Run(1f);
        Host.SetAcceleration(Vector3.zero);
        Assert.True(uroTarget.position.x < x - 1);
        output.WriteLine("steered " + clock.ElapsedMilliseconds);

        Host.Run(40f);
        output.WriteLine("end " + clock.ElapsedMilliseconds);
        Assert.False(SceneManager.GetSceneByName("End").IsValid());
        Assert.True(SceneManager.GetSceneByName("Full level End").IsValid());
        Assert.True(LevelPreview.Instance.gameObject.activeSelf);
    }
}
