// Issue 7: the rules beneath playing a chapter (InChapterTests), in the example's chapter scene: what blocks
// a swap, the crumbling platform, the jumper, the inside/outside test, FinishChapter's unlocks, the final
// zoom, the furthest checkpoint and the dots' bit mask.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ChapterRulesTests
{
    /// <summary>Puts the hero at a spot of the chapter, at rest, and lets it settle there.</summary>
    static void Place(Character hero, float x, float y)
    {
        hero.SetPosition(new Vector3(x, y, 0));
        hero.rigidbody.velocity = Vector2.zero;
        Host.Run(0.3f);
    }

    /// <summary>Swaps with Space and runs until the world has changed and the hero has settled.</summary>
    static void Swap(Character hero)
    {
        bool black = hero.InBlackWorld;
        InChapter.Key(KeyCode.Space);
        InChapter.RunUntil(() => hero.InBlackWorld != black, 1f);
        Host.Run(0.5f);
    }

    /// <summary>The highest the hero gets within a second and a half.</summary>
    static float Peak()
    {
        float peak = float.MinValue;
        for (int i = 0; i < 90; i++) { Host.Frame(); peak = Math.Max(peak, InChapter.Position.y); }
        return peak;
    }

    [Fact]
    public void ANoSwapPlatformAndAnEnableSwapGateNotYetReachedBlockSwapping()
    {
        var hero = InChapter.Enter(0, 1);
        Place(hero, 17, 0.4f); // on NoSwap_1
        InChapter.Key(KeyCode.Space);
        Assert.Equal(Character.State.IDLE, hero.CharacterState);
        Assert.False(hero.GetComponent<CircleCollider2D>().isTrigger);
        Host.Run(0.3f);
        Assert.False(hero.InBlackWorld);
        Assert.InRange(InChapter.Position.y, 0.3f, 0.35f);

        // A gate ahead of the hero keeps it from swapping until it is reached, then removes itself.
        Place(hero, 2, 0.4f);
        var gate = new GameObject("EnableSwap");
        gate.SetActive(false);
        gate.transform.position = new Vector3(5, 1, 0);
        var box = gate.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1, 2);
        box.isTrigger = true;
        gate.AddComponent<EnableSwap>().character = hero;
        gate.SetActive(true);
        Host.Frame();
        InChapter.Key(KeyCode.Space);
        Assert.Equal(Character.State.NO_SWAP, hero.CharacterState);
        Assert.False(hero.GetComponent<CircleCollider2D>().isTrigger);
        InChapter.WalkTo(4);
        Host.Run(0.1f);
        Assert.Null(gate.GetComponent<EnableSwap>());
    }

    [Fact]
    public void APlatformWithADestroyerCrumblesWhenTheHeroLeavesItForTheOtherWorld()
    {
        var hero = InChapter.Enter(0, 1);
        var black1 = InChapter.Find("Platforms/Black_1");
        black1.AddComponent<PlatformDestroyer>(); // as a level would hold it
        Host.Frame();

        Swap(hero); // left through its outline into its own colour's world: it stays
        Assert.True(hero.InBlackWorld);
        Assert.True(black1 != null);

        InChapter.Touch(Screen.width * 0.75f, 300, TouchPhase.Began);
        InChapter.RunUntil(() => !hero.InBlackWorld, 1f);
        Assert.True(black1 != null);
        Host.Run(0.35f);
        Assert.True(black1 == null);
    }

    [Fact]
    public void ABlackJumperLaunchesTheHeroSwappingOutOfItInTheBlackWorld()
    {
        var hero = InChapter.Enter(0, 1);
        Place(hero, 54, 0.4f); // Black_4: an ordinary platform, swapped into and out of with a small hop
        Swap(hero);
        InChapter.Key(KeyCode.Space);
        float plain = Peak();
        Assert.False(hero.InBlackWorld);

        Place(hero, 46, 0.4f); // Jumper_1
        Swap(hero);
        Assert.True(hero.InBlackWorld);
        Assert.InRange(InChapter.Position.y, -0.35f, -0.3f);
        InChapter.Key(KeyCode.Space);
        float launched = Peak();
        Assert.False(hero.InBlackWorld);
        Assert.True(plain < 1.2f, "plain " + plain);
        Assert.True(launched > 2, "launched " + launched);
    }

    [Fact]
    public void IntoContourIsTheParityOfTheOutlinesCrossingsAndLeavesTheOutlineAsItWas()
    {
        var hero = InChapter.Enter(0, 1);
        var black1 = InChapter.Find("Platforms/Black_1").GetComponent<EdgeCollider2D>();
        var white1 = InChapter.Find("Platforms/White_1").GetComponent<EdgeCollider2D>(); // nested in Black_1
        bool Inside(EdgeCollider2D edge, float x, float y, Vector2 velocity)
        {
            hero.SetPosition(new Vector3(x, y, 0));
            hero.rigidbody.velocity = velocity;
            return hero.IntoContour(edge);
        }

        Assert.False(Inside(black1, 0, 1, Vector2.zero)); // above: no crossing
        Assert.False(Inside(black1, -25, -1, Vector2.zero)); // left of it: in and out again
        Assert.True(Inside(black1, 0, -1, Vector2.zero));
        Assert.False(Inside(white1, 0, -1, Vector2.zero));
        Assert.True(Inside(black1, 5, -4.5f, Vector2.zero));
        Assert.True(Inside(white1, 5, -4.5f, Vector2.zero));
        // The ray follows the velocity: up and to the left from inside both.
        Assert.True(Inside(black1, 5, -4.5f, new Vector2(-3, 4)));
        Assert.True(Inside(white1, 5, -4.5f, new Vector2(-3, 4)));
        Assert.False(Inside(white1, 5, -1, new Vector2(-3, -4)));

        int layer = white1.gameObject.layer;
        white1.enabled = false;
        Assert.True(Inside(white1, 5, -4.5f, Vector2.zero));
        Assert.False(white1.enabled);
        Assert.Equal(layer, white1.gameObject.layer);
    }

    [Fact]
    public void FinishChapterOpensTheNextChapterOrLevelOnlyFromTheNewestOne()
    {
        InChapter.Enter(0, 1);
        var manager = CheckpointManager.Instance;
        var data = DataManager.containedData;
        // (level, chapter) finished, the furthest open (level, chapter), then what is open afterwards.
        void Finish(int level, int chapter, int maxLevel, int maxChapter, int newMaxLevel, int newMaxChapter, bool newLevel, bool newChapter)
        {
            manager.chapterInfo = new CheckpointManager.ChapterInfo { levelNumber = level, chapterNumber = chapter };
            DataManager.containedData.lastLevel = level; // as the chapter's load saved them
            DataManager.containedData.lastChapter = chapter;
            DataManager.containedData.maxAvailableLevel = maxLevel;
            DataManager.containedData.maxAvailableChapter = maxChapter;
            CheckpointManager.FinishChapter();
            Assert.Equal((newMaxLevel, newMaxChapter), (DataManager.containedData.maxAvailableLevel, DataManager.containedData.maxAvailableChapter));
            Assert.Equal((newLevel, newChapter), (manager.JustOpenedNewLevel, manager.JustOpenedNewChapter));
        }

        Finish(0, 1, 0, 1, 0, 2, false, true); // the newest chapter opens the next
        Finish(0, 0, 0, 2, 0, 2, false, false); // an older chapter replayed
        Finish(1, 2, 2, 1, 2, 1, false, false); // an older level's last chapter
        Finish(9, 2, 9, 0, 9, 0, true, false); // the last level only flags its end
        Finish(2, 2, 2, 2, 3, 0, true, false); // the newest level's last chapter opens the next level
        var level4 = Spiral.Instance.transform.GetChild(3).GetChild(0);
        Assert.True(level4.GetComponent<SVGImporter.SVGImage>().enabled);
        Assert.False(level4.GetChild(0).gameObject.activeSelf);

        // "smart": chapter 2.1 finished while it is the newest, without the tutorial's hint.
        try
        {
            AltTutorialController.enabledTutorialHint = true;
            Finish(1, 0, 1, 0, 1, 1, false, true);
            Assert.Empty(Social.reportedIds);
            AltTutorialController.enabledTutorialHint = false;
            Finish(1, 0, 1, 0, 1, 1, false, true);
            Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_SMART" }, Social.reportedIds);
        }
        finally { AltTutorialController.enabledTutorialHint = false; }
    }

    [Fact]
    public void TheNewestLevelsLastChapterEndsWithTheZoomOutToTheFullLevel()
    {
        var hero = InChapter.EnterFromPreview(() =>
        {
            DataManager.containedData.maxAvailableChapter = 2;
            DataManager.CollectSymbol(0, 2);
        });
        InChapter.Key(KeyCode.N);
        InChapter.RunUntil(() => !hero.inputFromPlayer, 0.5f);
        Assert.Equal((1, 0), (DataManager.containedData.maxAvailableLevel, DataManager.containedData.maxAvailableChapter));
        Assert.True(CheckpointManager.Instance.JustOpenedNewLevel);
        Assert.True(hero.mainCamera.collectedFinalSym);

        Host.Run(0.2f);
        Assert.True(SceneManager.GetSceneByName("Full level 1").IsValid());
        Assert.Equal("Full level 1", LevelPreview.Instance.loadedPreviewSceneName);

        // The chapter's camera moves and widens onto the level's preview camera, which then takes over.
        var preview = LevelPreviewCamera.cameraComponent;
        Host.Run(0.4f);
        Assert.Equal(preview.orthographicSize, hero.mainCamera.GetCamera().orthographicSize, 2);
        Assert.Equal(preview.transform.position, hero.mainCamera.transform.position);
        Assert.False(preview.enabled);
        Host.Run(2f);
        Assert.True(preview.enabled);
        Assert.False(SceneManager.GetSceneByName("Chapter 1.3").IsValid());
        Assert.True(LevelPreview.Instance.gameObject.activeSelf);
        Assert.Equal(3, LevelPreview.Instance.indexOfFocusedChapter); // the full level
        Assert.Contains("<MaxAvailableLevel>1</MaxAvailableLevel>", InChapter.SaveFile);
    }

    [Fact]
    public void TheCheckpointKeptIsTheFurthestReached()
    {
        var hero = InChapter.Enter(0, 1);
        var manager = CheckpointManager.Instance;
        CheckpointManager.SaveProgress(2);
        CheckpointManager.SaveProgress(InChapter.Find("CheckpointManager/Checkpoint1").transform);
        Assert.Equal(2, manager.LastCheckpoint);
        InChapter.Trigger(hero.gameObject, InChapter.Find("CheckpointManager/Checkpoint0"));
        Assert.Equal(2, manager.LastCheckpoint);
        CheckpointManager.SaveProgress(hero.transform); // not a checkpoint
        Assert.Equal(2, manager.LastCheckpoint);
        manager.LastCheckpoint = 7;
        Assert.Equal(2, manager.LastCheckpoint);
        manager.LastCheckpoint = -1;
        Assert.Equal(0, manager.LastCheckpoint);
    }

    [Fact]
    public void EachDotKeepsItsBitOfTheChaptersMaskWhichHidesItOnLoad()
    {
        var hero = InChapter.Enter(0, 1, () =>
        {
            DataManager.CollectDot(0, 1, 0b100);
            DataManager.CollectDot(0, 0, 0b011);
        });
        var dots = InChapter.Find("MorseCodeManager").transform;
        Assert.True(dots.GetChild(0).gameObject.activeSelf);
        Assert.True(dots.GetChild(1).gameObject.activeSelf);
        Assert.False(dots.GetChild(2).gameObject.activeSelf);

        InChapter.Find("Contacts").SetActive(false); // the messages below come from the test
        hero.SendMessage("OnTriggerEnter2D", dots.GetChild(0).GetComponent<Collider2D>());
        Assert.Equal(0b101, DataManager.GetDotsBitcode(0, 1));
        MorseCodeManager.Instance.CollectDot(dots.GetChild(0));
        MorseCodeManager.Instance.CollectDot(hero.transform); // not one of the chapter's dots
        Assert.Equal(0b101, DataManager.GetDotsBitcode(0, 1));
        Assert.Equal(0b011, DataManager.GetDotsBitcode(0, 0));
        Assert.Contains("<Level_0 Chapter_0=\"3\" Chapter_1=\"5\"", InChapter.SaveFile);
        Assert.Equal(2, MorseCodeManager.GetDotsCount(0b101));
        Assert.Equal(new string('0', 29) + "101", MorseCodeManager.ConvertToBitcode(0b101));
    }
}
