// Tutorials, hints and slow-motion zones (issue 8), each on a small scene added to chapter 1.2 beside the
// real hero. The zones stand far from the hero, so the chapter's Contacts never touches them: the tests
// send their trigger messages by hand, as physics would.
using System;
using System.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

static class TutorialWorld
{
    /// <summary>A later launch, then chapter 1.2, run until its intro hands the hero to the player.</summary>
    public static Character EnterChapter()
    {
        World.LaunchLater();
        return World.PlayChapter(0, 1, 2.5f);
    }

    /// <summary>A new object, inactive until the scene part is built, at a spot away from the hero.</summary>
    public static GameObject Part(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = Vector3.zero;
            go.SetActive(true);
        }
        else
            go.transform.position = new Vector3(-200, 100, 0);
        return go;
    }

    /// <summary>A trigger box of the object.</summary>
    public static T Zone<T>(GameObject go) where T : Component
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(4, 4);
        box.isTrigger = true;
        return go.AddComponent<T>();
    }

    /// <summary>An object whose Animation plays its one clip, as the help bubbles and the question do.</summary>
    public static GameObject Animated(string name, GameObject parent)
    {
        var go = Part(name, parent);
        go.AddComponent<Animation>().clip = new AnimationClip { name = name };
        return go;
    }

    /// <summary>The hero enters or leaves the zone, as physics reports it to the zone.</summary>
    public static void Enter(Component zone) => zone.SendMessage("OnTriggerEnter2D", Character.Instance.GetComponent<Collider2D>());
    public static void Exit(Component zone) => zone.SendMessage("OnTriggerExit2D", Character.Instance.GetComponent<Collider2D>());

    public static bool Playing(GameObject go) => go.GetComponent<Animation>().isPlaying;

    /// <summary>The hero dies in the chapter's kill zone, as physics reports it.</summary>
    public static void Die() => Character.Instance.SendMessage("OnTriggerEnter2D", GameObject.Find("Death").GetComponent<Collider2D>());

    /// <summary>Lets the hero's wall-clock death time pass (Character.cs times it with DateTime.Now) and respawns it.</summary>
    public static void Respawn()
    {
        System.Threading.Thread.Sleep(600);
        Host.Run(0.1f);
        Assert.True(Character.Instance.GetComponent<Collider2D>().enabled);
    }

    /// <summary>
    /// The slow-motion jump tutorial, as its prefab holds it: the controller and, as its children, the help
    /// bubble, the slow-motion area (AltSlowMotionTrigger), the hints, the trajectory's markers and the
    /// restart, reset-time and passed triggers. Built inactive: the counters switch it on.
    /// </summary>
    public static AltTutorialController AltTutorial()
    {
        var root = Part("AltTutorial");
        var tutorial = root.AddComponent<AltTutorialController>();
        tutorial.helpBubble = Animated("HelpBubble", root);
        tutorial.slowMotionArea = Part("SlowMotionArea", root);
        Zone<AltSlowMotionTrigger>(tutorial.slowMotionArea).tutorialController = tutorial;
        tutorial.tapHint = Part("TapHint", root);
        tutorial.tapHint.AddComponent<SVGFrameAnimator>().framesPerSecond = 12;
        tutorial.restartTutorial = Part("RestartTutorial", root);
        Zone<RestartTutorial>(tutorial.restartTutorial).tutorialController = tutorial;
        tutorial.holdRightHint = Part("HoldRightHint", root);
        tutorial.momentumHint = Part("MomentumHint", root);
        tutorial.trajectory = Part("Trajectory", root);
        for (int i = 0; i < 5; i++)
            Part("Marker" + i, tutorial.trajectory);
        tutorial.resetTimeScaleTrigger = Part("ResetTimeScaleTrigger", root);
        Zone<ResetTimeScaleTrigger>(tutorial.resetTimeScaleTrigger);
        tutorial.tutorialPassedTrigger = Part("TutorialPassedTrigger", root);
        Zone<DisableTutorialTrigger>(tutorial.tutorialPassedTrigger).tutorialController = tutorial;
        return tutorial;
    }

    public static bool MarkersAt(AltTutorialController tutorial, float scale)
    {
        return Enumerable.Range(0, tutorial.trajectory.transform.childCount)
            .All(i => tutorial.trajectory.transform.GetChild(i).localScale == Vector3.one * scale);
    }

    /// <summary>Only the help bubble of the tutorial's parts is shown, playing, and the markers wait at scale 0.</summary>
    public static void AssertReset(AltTutorialController tutorial)
    {
        var shown = Enumerable.Range(0, tutorial.transform.childCount).Select(i => tutorial.transform.GetChild(i).gameObject).Where(go => go.activeSelf);
        Assert.Equal(new[] { tutorial.helpBubble }, shown);
        Assert.True(Playing(tutorial.helpBubble));
        Assert.True(MarkersAt(tutorial, 0));
    }

    public static void Tap()
    {
        Host.SetTouches(new Touch { position = new Vector2(Screen.width * 0.75f, 300), phase = TouchPhase.Began });
        Host.Frame();
    }
}

public class TutorialTests : IDisposable
{
    // The tutorial's flags are static and outlive the scene, as they do between two chapters in one run
    // of the app: each test starts from a fresh run.
    public void Dispose()
    {
        AltTutorialController.enabledTutorialHint = false;
        DetectCharacter.enableHint = false;
    }

    [Fact]
    public void TheDemoDoubleStepsLeftRightAndStopsThenHandsControlBack()
    {
        var hero = TutorialWorld.EnterChapter();

        // The double: a second Character marked duplicate and driven by the AI flag, saved inactive.
        var twin = TutorialWorld.Part("Double");
        twin.transform.position = new Vector3(-200, 0, 0);
        twin.AddComponent<Rigidbody2D>();
        twin.AddComponent<CircleCollider2D>().radius = 0.5f;
        var body = TutorialWorld.Part("Body", twin);
        body.AddComponent<MeshFilter>().mesh = Character.GetCircleMesh();
        body.AddComponent<MeshRenderer>();
        var pimpa = TutorialWorld.Part("Pimpa", twin).AddComponent<Pimpa>();
        var character = twin.AddComponent<Character>();
        character.duplicate = true;
        character.inputFromAI = true;
        character.mainCamera = hero.mainCamera;
        character.normalShader = hero.normalShader;
        character.negativeShader = hero.negativeShader;
        character.fluidOvoAura = hero.fluidOvoAura;
        character.fluidEffectPostProcessingMaterial = hero.fluidEffectPostProcessingMaterial;
        character.fluidPlatformDistanceMeshMaterial = hero.fluidPlatformDistanceMeshMaterial;
        character.visualBody = body;
        character.pimpa = pimpa;
        pimpa.character = character;

        var tutorialObject = TutorialWorld.Part("Tutorial");
        var tutorial = TutorialWorld.Zone<Tutorial>(tutorialObject);
        tutorial.character = character;
        tutorial.handController = tutorialObject.AddComponent<CharacterHandController>();
        tutorial.handController.intervals = new[]
        {
            new CharacterHandController.ControlPoint { type = CharacterHandController.ControlType.LEFT, time = 0.5f },
            new CharacterHandController.ControlPoint { type = CharacterHandController.ControlType.RIGHT, time = 0.5f },
            new CharacterHandController.ControlPoint { type = CharacterHandController.ControlType.NONE, time = 0.5f },
        };
        tutorial.helpBubble = TutorialWorld.Animated("HelpBubble", tutorialObject);
        var arrow = TutorialWorld.Part("Arrow", tutorialObject);
        tutorialObject.SetActive(true);
        Host.Frame();
        Assert.False(twin.activeSelf);
        Assert.False(arrow.activeSelf);

        TutorialWorld.Enter(tutorial);
        Assert.True(twin.activeSelf);
        Assert.True(arrow.activeSelf);
        Assert.False(tutorial.helpBubble.activeSelf);
        Assert.False(hero.inputFromPlayer);
        Assert.Same(twin.transform, hero.mainCamera.target);
        Assert.Same(hero, Character.Instance);

        Host.Run(0.4f);
        Assert.Equal(CharacterHandController.ControlType.LEFT, tutorial.handController.currentAction);
        Assert.True(twin.GetComponent<Rigidbody2D>().velocity.x < -1);
        Host.Run(0.5f);
        Assert.Equal(CharacterHandController.ControlType.RIGHT, tutorial.handController.currentAction);
        Assert.True(twin.GetComponent<Rigidbody2D>().velocity.x > 1);
        Host.Run(0.5f);
        Assert.Equal(CharacterHandController.ControlType.NONE, tutorial.handController.currentAction);
        Assert.True(twin.activeSelf);

        Host.Run(0.2f);
        Assert.False(twin.activeSelf);
        Assert.False(arrow.activeSelf);
        Assert.Equal(new Vector2(-200, 0), (Vector2)twin.transform.position);
        Assert.True(hero.inputFromPlayer);
        Assert.Same(hero.transform, hero.mainCamera.target);
        Assert.True(tutorial.helpBubble.activeSelf);
        Assert.True(TutorialWorld.Playing(tutorial.helpBubble));
    }

    [Fact]
    public void TheSlowMotionJumpTutorialSlowsTimeForATapAndResetsWithoutOne()
    {
        TutorialWorld.EnterChapter();
        var tutorial = TutorialWorld.AltTutorial();
        var counter = TutorialWorld.Zone<DeathCounter>(TutorialWorld.Part("DeathCounter"));
        counter.tutorial = tutorial;
        var detect = TutorialWorld.Zone<DetectCharacter>(TutorialWorld.Part("DetectCharacter"));
        var area = tutorial.slowMotionArea.GetComponent<AltSlowMotionTrigger>();
        var pause = MobileMenu.Instance.pauseButton.GetComponent<Button>();
        tutorial.gameObject.SetActive(true);
        counter.gameObject.SetActive(true);
        detect.gameObject.SetActive(true);
        Host.Frame();
        Assert.False(tutorial.gameObject.activeSelf);

        // Three entries into the counter's zone open the tutorial on its bubble.
        TutorialWorld.Enter(counter);
        TutorialWorld.Enter(counter);
        Assert.False(tutorial.gameObject.activeSelf);
        TutorialWorld.Enter(counter);
        Assert.True(tutorial.gameObject.activeSelf);
        Assert.False(counter.gameObject.activeSelf);
        TutorialWorld.AssertReset(tutorial);

        // Reaching the detector starts it: the zones appear and the markers grow over a second.
        TutorialWorld.Enter(detect);
        Host.Frame();
        Assert.True(AltTutorialController.enabledTutorialHint);
        Assert.False(tutorial.helpBubble.activeSelf);
        Assert.True(tutorial.slowMotionArea.activeSelf && tutorial.restartTutorial.activeSelf && tutorial.resetTimeScaleTrigger.activeSelf && tutorial.tutorialPassedTrigger.activeSelf);
        Assert.False(TutorialWorld.MarkersAt(tutorial, 1));
        Host.Run(1.1f);
        Assert.True(TutorialWorld.MarkersAt(tutorial, 1));

        // In the area time slows and the hints show, the tap hint sped up to look right in slow motion.
        void EnterArea()
        {
            TutorialWorld.Enter(area);
            Assert.Equal(0.1f, Time.timeScale);
            Assert.Equal(0.0006f, Time.fixedDeltaTime, 6);
            Assert.True(tutorial.tapHint.activeSelf);
            Assert.Equal(120, tutorial.tapHint.GetComponent<SVGFrameAnimator>().framesPerSecond);
            Host.Run(0.6f);
            Assert.True(tutorial.holdRightHint.activeSelf);
            Assert.Equal(Vector3.one, tutorial.holdRightHint.transform.localScale);
        }
        EnterArea();

        // Leaving without a tap resets the tutorial and eases time back over a real second.
        TutorialWorld.Exit(area);
        TutorialWorld.AssertReset(tutorial);
        Host.Run(0.5f);
        Assert.InRange(Time.timeScale, 0.4f, 0.7f);
        Assert.False(pause.enabled);
        Host.Run(0.6f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.006f, Time.fixedDeltaTime, 6);
        Assert.True(pause.enabled);

        // The retry slows time and shows the hints as the first try did; Space inside follows the
        // trajectory at its own speed, and the reset-time trigger eases it back.
        TutorialWorld.Enter(detect);
        Host.Frame();
        EnterArea();
        Host.KeyDown(KeyCode.Space);
        Host.Frame();
        Assert.Equal(0.2f, Time.timeScale);
        Assert.False(tutorial.slowMotionArea.activeSelf || tutorial.tapHint.activeSelf || tutorial.holdRightHint.activeSelf);
        TutorialWorld.Enter(tutorial.resetTimeScaleTrigger.GetComponent<ResetTimeScaleTrigger>());
        Host.Run(1.1f);
        Assert.Equal(1f, Time.timeScale);
        var restart = tutorial.restartTutorial.GetComponent<RestartTutorial>();
        TutorialWorld.Enter(restart);
        TutorialWorld.AssertReset(tutorial);

        // Once more with a tap on the screen; the passed trigger gives time back at once and folds the markers.
        TutorialWorld.Enter(detect);
        Host.Run(1.1f);
        TutorialWorld.Enter(area);
        TutorialWorld.Tap();
        Assert.Equal(0.2f, Time.timeScale);
        TutorialWorld.Enter(tutorial.tutorialPassedTrigger.GetComponent<DisableTutorialTrigger>());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.006f, Time.fixedDeltaTime, 6);
        Host.Run(0.6f);
        Assert.True(TutorialWorld.MarkersAt(tutorial, 0));
    }

    [Fact]
    public void HintsShowForALingeringSwapAFacepalmAndRepeatedDeathsAndThePauseButtonHides()
    {
        var hero = TutorialWorld.EnterChapter();
        var swap = TutorialWorld.Zone<SwapTutorial>(TutorialWorld.Part("SwapTutorial"));
        swap.characterScript = hero;
        swap.timeToWaitSwap = 2;
        swap.tapHint = TutorialWorld.Part("TapHint");
        var facepalm = TutorialWorld.Zone<AdvanceTutorialHint>(TutorialWorld.Part("AdvanceTutorialHint"));
        facepalm.enableHint = TutorialWorld.Part("Hint");
        var deaths = TutorialWorld.Zone<AdvanceTutorialDeathCounter>(TutorialWorld.Part("AdvanceTutorialDeathCounter"));
        deaths.maxDeaths = 2;
        deaths.questionObject = TutorialWorld.Animated("Question", null);
        var hidePause = TutorialWorld.Zone<HidePauseTrigger>(TutorialWorld.Part("HidePauseTrigger"));
        foreach (var zone in new Component[] { swap, facepalm, deaths, hidePause })
            zone.gameObject.SetActive(true);
        Host.Frame();

        TutorialWorld.Enter(facepalm);
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_FACEPALM" }, Social.reportedIds);
        Assert.True(facepalm.enableHint.activeSelf);
        Assert.False(facepalm.gameObject.activeSelf);

        // A tap on the pause area shows the button for 5 s; the trigger hides it after 2.
        var image = InGameUI.Instance.pauseButtonImage;
        MobileMenu.Instance.pauseButton.GetComponent<Button>().onClick.Invoke();
        Host.Run(0.1f);
        TutorialWorld.Enter(hidePause);
        Host.Run(1.8f);
        Assert.Equal(Vector3.one, image.localScale);
        Assert.True(image.GetComponent<Image>().enabled);
        Host.Run(0.9f);
        Assert.Equal(Vector3.zero, image.localScale);
        Assert.False(image.GetComponent<Image>().enabled);
        Assert.False(InGameUI.Instance.touchedPauseArea);

        // The tap hint waits timeToWaitSwap in the zone; a swap takes it away for good.
        TutorialWorld.Enter(swap);
        Host.Run(1.9f);
        Assert.False(swap.tapHint.activeSelf);
        Host.Run(0.2f);
        Assert.True(swap.tapHint.activeSelf);
        TutorialWorld.Tap();
        Assert.False(swap.tapHint.activeSelf);
        Assert.False(swap.gameObject.activeSelf);

        // The question comes after the second death inside the zone, once.
        TutorialWorld.Enter(deaths);
        TutorialWorld.Die();
        TutorialWorld.Respawn();
        Assert.False(deaths.questionObject.activeSelf);
        TutorialWorld.Die();
        Assert.True(deaths.questionObject.activeSelf);
        Assert.True(TutorialWorld.Playing(deaths.questionObject));
        Assert.False(deaths.GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void SlowMotionZonesEaseTimeOnUnscaledTimeAndTheFixedStepZoneRestoresItsStep()
    {
        TutorialWorld.EnterChapter();
        var slow = TutorialWorld.Zone<SlowMotionTrigger>(TutorialWorld.Part("SlowMotionTrigger"));
        var step = TutorialWorld.Zone<ChangeFixedTimestepTrigger>(TutorialWorld.Part("ChangeFixedTimestepTrigger"));
        slow.gameObject.SetActive(true);
        step.gameObject.SetActive(true);
        Host.Frame();

        TutorialWorld.Enter(slow);
        Host.Run(0.15f);
        Assert.InRange(Time.timeScale, 0.21f, 0.6f);
        Host.Run(0.2f);
        Assert.Equal(0.2f, Time.timeScale, 6);
        Assert.Equal(0.0012f, Time.fixedDeltaTime, 6);
        TutorialWorld.Exit(slow);
        Host.Run(0.35f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0.006f, Time.fixedDeltaTime, 6);

        TutorialWorld.Enter(step);
        Assert.Equal(0.005f, Time.fixedDeltaTime);
        TutorialWorld.Exit(step);
        Assert.Equal(0.006f, Time.fixedDeltaTime);
    }

    [Fact]
    public void DeathsCountOnlyWhileTheHeroIsInsideTheZone()
    {
        TutorialWorld.EnterChapter();
        var tutorial = TutorialWorld.AltTutorial();
        var alt = TutorialWorld.Zone<AltDeathCounter>(TutorialWorld.Part("AltDeathCounter"));
        alt.tutorial = tutorial;
        var advance = TutorialWorld.Zone<AdvanceTutorialDeathCounter>(TutorialWorld.Part("AdvanceTutorialDeathCounter"));
        advance.maxDeaths = 1;
        advance.questionObject = TutorialWorld.Animated("Question", null);
        tutorial.gameObject.SetActive(true);
        alt.gameObject.SetActive(true);
        advance.gameObject.SetActive(true);
        Host.Frame();

        TutorialWorld.Enter(alt);
        TutorialWorld.Enter(advance);
        TutorialWorld.Exit(alt);
        TutorialWorld.Exit(advance);
        TutorialWorld.Die();
        Assert.False(tutorial.gameObject.activeSelf);
        Assert.False(advance.questionObject.activeSelf);
        TutorialWorld.Respawn();

        TutorialWorld.Enter(alt);
        TutorialWorld.Enter(advance);
        TutorialWorld.Die();
        Assert.True(tutorial.gameObject.activeSelf);
        TutorialWorld.AssertReset(tutorial);
        Assert.False(alt.gameObject.activeSelf);
        Assert.True(advance.questionObject.activeSelf);
    }
}
