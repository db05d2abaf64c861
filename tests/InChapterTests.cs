// Issue 7: in a chapter of the example's scene (example/ChapterScene.cs, whose header gives the layout): move,
// swap worlds, die and respawn, checkpoints, collect, finish, camera. The hero plays on the chapter's
// Contacts, which sends the trigger and collision messages as physics would.
using System;
using System.Linq;
using System.Reflection;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public static class InChapter
{
    /// <summary>A later launch on a save file edited by edit, the controls on the keyboard's Horizontal axis
    /// (Settings.ControlType.NONE), then the chapter played from the menu until its intro hands over control.</summary>
    public static Character Enter(int level, int chapter, Action edit = null)
    {
        Launch(edit);
        MobileMenu.Instance.Play(level, chapter, false, true);
        return InControl();
    }

    /// <summary>The same launch, then the newest chapter of the first level entered as a player does: its
    /// button on the spiral, then Play in its preview.</summary>
    public static Character EnterFromPreview(Action edit)
    {
        Launch(edit);
        World.PlayFromPreview();
        return InControl();
    }

    static void Launch(Action edit)
    {
        Folder = World.LaunchLater(() =>
        {
            DataManager.containedData.controls = (int)Settings.ControlType.NONE;
            edit?.Invoke();
        }, 4f);
    }

    static Character InControl()
    {
        RunUntil(() => Character.Instance != null && Character.Instance.inputFromPlayer, 4f);
        return Character.Instance;
    }

    /// <summary>The data folder of the last Enter.</summary>
    public static string Folder;

    public static string SaveFile => World.SaveFile(Folder);

    public static Vector2 Position => Character.Instance.transform.position;

    /// <summary>Runs frames until done holds (at most the given simulated seconds) and asserts that it does.</summary>
    public static void RunUntil(Func<bool> done, float seconds)
    {
        for (int i = (int)(seconds * 60); i > 0 && !done(); i--) Host.Frame();
        Assert.True(done());
    }

    /// <summary>Holds the Horizontal axis until the hero passes x (moving that way), then lets go.</summary>
    public static void WalkTo(float x, float seconds = 4f)
    {
        bool right = x > Position.x;
        Host.SetAxis("Horizontal", right ? 1 : -1);
        RunUntil(() => right ? Position.x >= x : Position.x <= x, seconds);
        Host.SetAxis("Horizontal", 0);
    }

    public static void Key(KeyCode key)
    {
        Host.KeyDown(key);
        Host.Frame();
    }

    /// <summary>A touch on the screen for one frame.</summary>
    public static void Touch(float x, float y, TouchPhase phase)
    {
        Host.SetTouches(new Touch { position = new Vector2(x, y), phase = phase, deltaTime = 1f / 60 });
        Host.Frame();
    }

    /// <summary>OnTriggerEnter2D (or Exit) between two objects' colliders, as the example's trigger command
    /// sends it: to each of the two that has a receiver.</summary>
    public static void Trigger(GameObject one, GameObject other, bool exit = false)
    {
        string message = exit ? "OnTriggerExit2D" : "OnTriggerEnter2D";
        foreach (var (to, from) in new[] { (one, other), (other, one) })
            if (to.GetComponents<MonoBehaviour>().Any(b => b.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) != null))
                to.SendMessage(message, from.GetComponent<Collider2D>());
    }

    public static GameObject Find(string path) => GameObject.Find(path);
}

public class InChapterTests
{
    [Fact]
    public void TheHeroMovesByEachControlTypeAndInverseControlFlipsIt()
    {
        var hero = InChapter.Enter(0, 1);
        var body = hero.rigidbody;
        Assert.Equal(7, body.gravityScale);
        void Hold(float seconds, Action input)
        {
            for (int i = (int)(seconds * 60); i > 0; i--) { input(); Host.Frame(); }
        }

        // On-screen buttons: the pressed button's value counts while a finger is down.
        Settings.controlType = Settings.ControlType.BUTTONS;
        MobileMenu.Instance.SetRight(1);
        Hold(0.5f, () => Host.SetTouches(new Touch { position = new Vector2(100, 100), phase = TouchPhase.Stationary }));
        Assert.True(body.velocity.x > 3);
        Host.Frame();
        Assert.Equal(Vector2.zero, MobileMenu.Instance.buttonsInput);

        Settings.controlType = Settings.ControlType.ACCELEROMETER;
        Host.SetAcceleration(new Vector3(-0.5f, 0, 0));
        Host.Run(0.5f);
        Assert.True(body.velocity.x < -3);
        Host.SetAcceleration(Vector3.zero);

        // The stick: a finger put down on the left half and dragged right.
        Settings.controlType = Settings.ControlType.TOUCH_STICK;
        InChapter.Touch(200, 300, TouchPhase.Began);
        Hold(0.5f, () => Host.SetTouches(new Touch { position = new Vector2(400, 300), phase = TouchPhase.Moved }));
        Assert.True(body.velocity.x > 3);
        Host.Frame();

        Settings.controlType = Settings.ControlType.NONE;
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.5f);
        Assert.True(body.velocity.x < -3);
        hero.inverseControl = true;
        Host.Run(0.5f);
        Assert.True(body.velocity.x > 3);
        Assert.InRange(InChapter.Position.y, 0.3f, 0.35f); // on Black_1 all along
        Assert.False(hero.InBlackWorld);
    }

    [Fact]
    public void SpaceSwapsIntoTheBlackWorldAndATouchOnTheRightSwapsBack()
    {
        var hero = InChapter.Enter(0, 1);
        var black1 = InChapter.Find("Platforms/Black_1").GetComponent<Platform>();
        var body = hero.visualBody.GetComponent<Renderer>();
        int swaps = 0;
        hero.SwapEvent += () => swaps++;

        InChapter.Key(KeyCode.Space);
        Assert.Equal(Character.State.CAN_SWAP, hero.CharacterState);
        Assert.True(hero.GetComponent<CircleCollider2D>().isTrigger);
        InChapter.RunUntil(() => hero.InBlackWorld, 1f);
        Host.Run(0.5f);
        // Through Black_1's top: inside its outline, gravity upward, standing under the top, white on black.
        Assert.Equal(1, swaps);
        Assert.Same(black1, Character.lastExitPlatform);
        Assert.Equal(-7, hero.rigidbody.gravityScale);
        Assert.InRange(InChapter.Position.y, -0.35f, -0.3f);
        Assert.Equal(Character.State.IDLE, hero.CharacterState);
        Assert.False(hero.GetComponent<CircleCollider2D>().isTrigger);
        Assert.Equal(Color.white, body.sharedMaterial.color);

        InChapter.Touch(Screen.width * 0.75f, 300, TouchPhase.Began);
        Assert.Equal(Character.State.CAN_SWAP, hero.CharacterState);
        InChapter.RunUntil(() => !hero.InBlackWorld, 1f);
        Host.Run(0.5f);
        Assert.Equal(2, swaps);
        Assert.Equal(7, hero.rigidbody.gravityScale);
        Assert.InRange(InChapter.Position.y, 0.3f, 0.35f);
        Assert.Equal(Color.black, body.sharedMaterial.color);
    }

    [Fact]
    public void TheSpikeKillsTheHeroWhoRespawnsAtTheLastCheckpointAndDeathsAreCounted()
    {
        var hero = InChapter.Enter(0, 1, () => DataManager.containedData.deathCount = 98);
        int deaths = 0;
        hero.DeathEvent += () => deaths++;

        // Walking right on the white world's tops, past checkpoint 1 at x 20, into Death_1 at x 26.
        Host.SetAxis("Horizontal", 1);
        InChapter.RunUntil(() => hero.CharacterState == Character.State.DEATH, 4f);
        Host.SetAxis("Horizontal", 0);
        Assert.InRange(InChapter.Position.x, 25, 26.5f);
        Assert.Equal(1, deaths);
        Assert.Contains("<DeathCount>99</DeathCount>", InChapter.SaveFile);
        Assert.False(hero.GetComponent<Collider2D>().enabled);
        Assert.Equal("CharacterDeath", hero.animCharacter.lastState);

        System.Threading.Thread.Sleep(550); // Character times its death with the wall clock
        Host.Run(0.1f);
        Assert.Equal(new Vector2(20, 0.4f), InChapter.Position);
        Assert.True(hero.GetComponent<Collider2D>().enabled);
        Assert.Equal(Character.State.IDLE, hero.CharacterState);
        Assert.Equal("CharacterRespawn", hero.animCharacter.lastState);

        // The kill zone below the level is the other way to die; the hundredth death earns its achievement.
        InChapter.Trigger(hero.gameObject, InChapter.Find("Death"));
        Assert.Equal(2, deaths);
        Assert.Contains("<DeathCount>100</DeathCount>", InChapter.SaveFile);
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_DIE_100_TIMES" }, Social.reportedIds);
    }

    [Fact]
    public void ACheckpointPassedBecomesTheOneToRespawnAt()
    {
        var hero = InChapter.Enter(0, 1);
        var checkpoint = InChapter.Find("CheckpointManager/Checkpoint1");
        Assert.Equal(0, CheckpointManager.Instance.LastCheckpoint);
        InChapter.WalkTo(18.5f);
        Assert.Equal(0, CheckpointManager.Instance.LastCheckpoint);
        Host.Run(0.1f);
        Assert.Equal(1, CheckpointManager.Instance.LastCheckpoint);
        Assert.Same(checkpoint.transform, CheckpointManager.Instance.GetLastCheckpointTransform());
        Assert.True(checkpoint.GetComponent<Animator>().GetBool("collision"));
    }

    [Fact]
    public void DotsAndTheSymbolAreCollectedSavedAndHiddenWhenTheChapterLoadsAgain()
    {
        var hero = InChapter.Enter(0, 1);
        var dot0 = InChapter.Find("MorseCodeManager/Dot0");
        var dot1 = InChapter.Find("MorseCodeManager/Dot1");
        var symbol = InChapter.Find("Symbols/2");
        World.GiveClip("dot_collected_0");
        World.GiveClip("dot_collected_1");

        // Dot0 floats over Black_1: touched, it is drawn to the hero and its bit saved.
        InChapter.WalkTo(7);
        Assert.Equal(1, DataManager.GetDotsBitcode(0, 1));
        Assert.Contains("<Level_0 Chapter_0=\"0\" Chapter_1=\"1\"", InChapter.SaveFile);
        InChapter.RunUntil(() => !dot0.activeSelf, 1f);
        Assert.True(World.Effect("dot_collected_0").isPlaying);

        // Dot1 and the symbol lie under Black_2's top: reached in the black world.
        Host.SetAxis("Horizontal", 1);
        InChapter.RunUntil(() => InChapter.Position.x > 19.5f, 2f);
        InChapter.Key(KeyCode.Space);
        InChapter.RunUntil(() => !hero.inputFromPlayer, 1f);
        Host.SetAxis("Horizontal", 0);
        Assert.True(hero.InBlackWorld);
        Assert.Equal(3, DataManager.GetDotsBitcode(0, 1));
        Assert.True(DataManager.GetSymbol(0, 1));
        Assert.Contains("<Level_0 Chapter_0=\"False\" Chapter_1=\"True\"", InChapter.SaveFile);
        Assert.True(hero.rigidbody.isKinematic);
        InChapter.RunUntil(() => !dot1.activeSelf, 1f);
        Assert.True(World.Effect("dot_collected_1").isPlaying);

        // The pop-up shows the symbol in its slot; the hero comes back after the animation.
        Host.Run(1.5f);
        var slot = MobileMenu.Instance.symbOnPopUp[1].GetComponent<SVGImage>();
        Assert.True(slot.enabled);
        Assert.Equal("symbol_2", slot.vectorGraphics.name);
        Assert.False(symbol.GetComponent<SVGRenderer>().enabled);
        InChapter.RunUntil(() => hero.inputFromPlayer, 3f);
        Assert.False(hero.rigidbody.isKinematic);
        Assert.Equal(Vector3.one * 0.65f, hero.transform.localScale);

        MobileMenu.Instance.Play(0, 1, false, false);
        InChapter.RunUntil(() => Character.Instance != hero && Character.Instance.inputFromPlayer, 4f);
        Assert.Null(InChapter.Find("MorseCodeManager/Dot0"));
        Assert.NotNull(InChapter.Find("MorseCodeManager/Dot2"));
        Assert.Null(InChapter.Find("Symbols/2"));
    }

    [Fact]
    public void TheFinalSymbolOpensTheNextChapterAndShowsItInThePreview()
    {
        var hero = InChapter.Enter(0, 1, () =>
        {
            DataManager.containedData.maxAvailableChapter = 1;
            DataManager.CollectSymbol(0, 1);
        });
        int collected = 0;
        hero.CollectedFinalSymbolEvent += () => collected++;

        // Key N takes the hero above the final symbol once the chapter's symbol is collected.
        InChapter.Key(KeyCode.N);
        InChapter.RunUntil(() => !hero.inputFromPlayer, 0.5f);
        Assert.Equal(1, collected);
        Assert.Equal(2, DataManager.containedData.maxAvailableChapter);
        Assert.True(CheckpointManager.Instance.JustOpenedNewChapter);
        Assert.False(CheckpointManager.Instance.JustOpenedNewLevel);
        Assert.Equal("Symbol_activate", InChapter.Find("FinalSymbol").GetComponent<Animator>().lastState);
        Assert.False(hero.GetComponent<Collider2D>().enabled);
        Assert.True(hero.IsPlayingFinalSymAnimation);

        Host.Run(0.5f);
        Assert.True(LevelPreview.Instance.gameObject.activeSelf);
        Assert.True(MobileMenu.Instance.modes[0].activeSelf);
        Assert.Contains("<MaxAvailableChapter>2</MaxAvailableChapter>", InChapter.SaveFile);
    }

    [Fact]
    public void TheCameraFollowsZoomsAndKeepsToItsZones()
    {
        // Chapter 1.1 holds FirstLevelCamController: the camera never scrolls left of its start and a
        // wall follows the screen's left edge; no swap at that wall.
        var hero = InChapter.Enter(0, 0);
        var camera = hero.mainCamera;
        var view = camera.GetCamera();
        Assert.Equal(0, camera.transform.position.x);

        InChapter.WalkTo(-12);
        Host.Run(0.5f);
        Assert.Equal(0, camera.transform.position.x);
        Assert.InRange(InChapter.Position.x, -15.2f, -14.5f);
        Assert.False(hero.canSwap);
        InChapter.Key(KeyCode.Space);
        Assert.Equal(Character.State.IDLE, hero.CharacterState);

        // Walking right, the camera follows and widens with the speed; CameraSizeTrigger at x 10 sets size 10.
        Host.SetAxis("Horizontal", 1);
        InChapter.RunUntil(() => InChapter.Position.x > 0, 3f);
        Assert.True(hero.canSwap);
        InChapter.RunUntil(() => InChapter.Position.x > 8, 2f);
        Assert.InRange(camera.transform.position.x, 2, 8);
        Assert.True(camera.AutoZoom);
        Assert.True(camera.newCameraSize > camera.normalCameraSize);
        Assert.True(view.orthographicSize > camera.normalCameraSize);
        InChapter.RunUntil(() => InChapter.Position.x > 10, 1f);
        Assert.False(camera.AutoZoom);
        Assert.Equal(10, camera.newCameraSize);
        InChapter.RunUntil(() => InChapter.Position.x > 12, 1f);
        Assert.Equal(camera.normalCameraSize, camera.newCameraSize);
        Host.SetAxis("Horizontal", -1);
        InChapter.RunUntil(() => hero.rigidbody.velocity.x < 1, 1f);
        Host.SetAxis("Horizontal", 0);

        // RotateCameraTrigger turns the view upside down and the controls with it, and back on leaving.
        var rotate = InChapter.Find("RotateCameraTrigger");
        InChapter.Trigger(rotate, hero.gameObject);
        Host.Run(1.1f);
        Assert.Equal(180, camera.transform.eulerAngles.z, 1);
        Assert.True(hero.inverseControl);
        InChapter.Trigger(rotate, hero.gameObject, exit: true);
        Host.Run(1.1f);
        Assert.Equal(0, camera.transform.eulerAngles.z, 1);
        Assert.False(hero.inverseControl);
    }
}
