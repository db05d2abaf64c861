// Issue 10: creatures and hazards (serpent, flower, eyes, lightning, Boolque, Pimpa), each on a small scene
// built into the example's chapter beside the real hero, before the scene's objects wake, as the editor saves
// them. The chapter's Contacts sends the hero's messages where the parts touch; the rest go by hand.
using System;
using System.Threading;
using UnityEngine;
using Xunit;

public class CreaturesTests
{
    /// <summary>A later launch with the keyboard's controls, then "Chapter 1.(chapter+1)" played from the menu,
    /// its scene built with the test's parts added; runs until the intro has handed over control.</summary>
    static Character Enter(int chapter, Action<Character> add, float seconds = 1.2f)
    {
        World.LaunchLater(() => DataManager.containedData.controls = (int)Settings.ControlType.NONE, 3.5f);
        Host.RegisterScene("Chapter 1." + (chapter + 1), () =>
        {
            ChapterScene.Build(0, chapter);
            add(GameObject.Find("Character").GetComponent<Character>());
        });
        MobileMenu.Instance.Play(0, chapter, false, true);
        Host.Run(seconds);
        return Character.Instance;
    }

    static GameObject Part(string name, GameObject parent, Vector2 local = default)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.localPosition = local;
        return go;
    }

    static T Zone<T>(GameObject go, Vector2 size, string tag = null) where T : Component
    {
        var box = go.GetComponent<BoxCollider2D>() ?? go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.isTrigger = true;
        if (tag != null) go.tag = tag;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>A solid block that stops the hero.</summary>
    static void Wall(float x) => Part("Wall", null, new Vector2(x, 2)).AddComponent<BoxCollider2D>().size = new Vector2(1, 4);

    static void Send(Component to, string message, Component from) => to.SendMessage(message, from.GetComponent<Collider2D>());

    /// <summary>The serpent: a root, the Uroboros point that the body chases, and the body (MovingSnake) of
    /// segments with their graphics; the first carries the head, whose jaw is a "Death" circle.</summary>
    static Uroboros Serpent(Vector2 at, bool final)
    {
        var root = Part("Serpent", null, at);
        var uroboros = Part("Uroboros", root).AddComponent<Uroboros>();
        var body = Part("Body", root);
        for (int i = 0; i < 6; i++) Part("Graphics", Part("Segment" + i, body));
        var snake = body.AddComponent<MovingSnake>();
        snake.isFinalUroboros = final;
        snake.showAllSymbolsOnUro = true;
        snake._head = uroboros.transform;
        snake.uroHead = Part("Head", body.transform.GetChild(0).GetChild(0).gameObject, new Vector2(1.5f, 0)).transform;
        snake.uroJaw = Part("Jaw", snake.uroHead.gameObject, new Vector2(0.5f, 0)).transform;
        var jaw = snake.uroJaw.gameObject.AddComponent<CircleCollider2D>();
        jaw.radius = 0.6f;
        jaw.isTrigger = true;
        jaw.tag = "Death";
        return uroboros;
    }

    [Fact]
    public void SerpentAppearsChasesKillsGoesBackOnRespawnAndLeavesAtItsTrigger()
    {
        Uroboros uroboros = null;
        ActivateOuroboros activator = null;
        Transform spot = null;
        var hero = Enter(1, h =>
        {
            h.deathLengthMillisec = 250; // a short death: the respawn waits on the wall clock
            Wall(7);
            spot = Part("Uroboros Checkpoint", GameObject.Find("CheckpointManager/Checkpoint0"), new Vector2(-10, 3)).transform;
            uroboros = Serpent(new Vector2(-12, 3), false);
            uroboros.transform.parent.gameObject.SetActive(false);
            activator = Zone<ActivateOuroboros>(Part("ActivateOuroboros", null, new Vector2(4, 2)), new Vector2(1, 6));
            activator.uroboros = uroboros.transform.parent.gameObject;
            activator.uroborosController = uroboros;
        });
        var serpent = uroboros.transform.parent.gameObject;
        var snake = serpent.transform.Find("Body").GetComponent<MovingSnake>();
        Assert.False(serpent.activeSelf);

        // The hero walks into the trigger: the serpent shows at the "Uroboros Checkpoint", jaws shut.
        Host.SetAxis("Horizontal", 1);
        for (int i = 0; i < 120 && !serpent.activeSelf; i++) Host.Frame();
        Host.SetAxis("Horizontal", 0);
        Host.Frame();
        Assert.Equal(spot.position, uroboros.transform.position);
        Assert.False(snake.uroJaw.GetComponent<Collider2D>().enabled);

        // Then it chases the hero, stopped at the wall, opens its jaws near it and kills it.
        Host.Run(1.2f);
        Assert.True(uroboros.transform.position.x > spot.position.x + 1);
        for (int i = 0; i < 300 && hero.CharacterState != Character.State.DEATH; i++) Host.Frame();
        Assert.Equal(Character.State.DEATH, hero.CharacterState);
        Assert.True(snake.uroJaw.GetComponent<Collider2D>().enabled);
        Assert.InRange(snake.uroJaw.localEulerAngles.z, 320f, 359f);
        Assert.True(hero.rigidbody.isKinematic);
        Assert.Equal(1, DataManager.containedData.deathCount);

        // On the respawn it is back at its checkpoint spot, its jaws shut again.
        Thread.Sleep(300);
        Host.Run(0.1f);
        Assert.Equal(new Vector2(0, 0.4f), (Vector2)hero.transform.position);
        Assert.Equal(spot.position, uroboros.transform.position);
        Assert.False(snake.uroJaw.GetComponent<Collider2D>().enabled);

        // Reaching the "UroborosTrigger" turns its trigger off and hides it two seconds later.
        var stop = Zone<Transform>(Part("UroborosTrigger", null, new Vector2(-5, 8)), Vector2.one, "UroborosTrigger");
        Send(uroboros, "OnTriggerEnter2D", stop);
        Assert.False(activator.gameObject.activeSelf);
        Host.Run(1.9f);
        Assert.True(serpent.activeSelf);
        Host.Run(0.2f);
        Assert.False(serpent.activeSelf);
    }

    [Fact]
    public void FinalSerpentGoesWhereThePlayerSteersAndEasesBackInsideTheBorders()
    {
        Uroboros uroboros = null;
        var hero = Enter(1, h =>
        {
            uroboros = Serpent(new Vector2(0, 20), true);
            uroboros.followCharacter = false;
            uroboros.canControlTarget = true; // as FinalScript.OnCharacterEnter sets it
            uroboros.target = Part("UroTarget", uroboros.transform.parent.gameObject).transform;
            uroboros.leftFinalBorder = Part("LeftBorder", null, new Vector2(-5, 20)).transform;
            uroboros.rightFinalBorder = Part("RightBorder", null, new Vector2(5, 20)).transform;
        });
        var root = uroboros.transform.parent;
        Assert.Same(uroboros.uroBody, root.GetComponentInChildren<MovingSnake>());

        // Its target climbs by itself while the root scrolls down as much, so it stays in view; left and
        // right follow the input.
        float rootY = root.position.y;
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.1f);
        Assert.True(root.position.y < rootY - 1);
        Assert.Equal(20, uroboros.target.position.y, 3);
        Assert.True(uroboros.target.position.x < -5);
        Assert.True(uroboros.transform.position.x < -1);

        Host.SetAxis("Horizontal", 1);
        Host.Run(0.2f);
        Assert.True(uroboros.target.position.x > 5);
        Host.SetAxis("Horizontal", 0);
        float past = uroboros.target.position.x - 5;
        Host.Run(0.5f);
        Assert.InRange(uroboros.target.position.x - 5, 0.001f, past - 0.3f);
        Assert.True(uroboros.transform.position.x > 2);
    }

    [Fact]
    public void FlowerCarriesTheHeroInTheBlackWorldGoesToTheFinishAndDiesWithItsRider()
    {
        Follower flower = null;
        FollowerCharacterDetector detector = null;
        FlowerFinishTrigger finish = null;
        GameObject deathZone = null;
        var hero = Enter(1, h =>
        {
            var bed = Part("FlowerBed", null, new Vector2(10, 5));
            var go = Part("Flower", bed);
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Zone<Transform>(go, Vector2.one, "FlowerCollider");
            var clips = go.AddComponent<Animation>();
            foreach (var name in new[] { "Animation_clip_disappear", "Animation_flower_appear" })
                clips.AddClip(new AnimationClip { name = name }, name);
            var top = Part("Top", go);
            top.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-1, 0), new Vector2(1, 0) };
            top.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            flower = go.AddComponent<Follower>();
            flower.topCollider = top;
            flower.platform = top.AddComponent<Platform>();
            flower.platform.color = Materia.Colour.BLACK;
            flower.target = h.transform;
            flower.flowerParent = bed.transform;
            flower.movingSpeed = 200;
            detector = Zone<FollowerCharacterDetector>(Part("Detector", go), new Vector2(2, 1));
            detector.followerObj = go;
            finish = Zone<FlowerFinishTrigger>(Part("FlowerFinish", null, new Vector2(10, 30)), new Vector2(4, 2));
            deathZone = Zone<Transform>(Part("FlowerDeath", null, new Vector2(10, 12)), new Vector2(4, 1), "FlowerDeath").gameObject;
        });
        GameObject.Find("Contacts").SetActive(false);
        var body = flower.GetComponent<Rigidbody2D>();
        var clips = flower.GetComponent<Animation>();

        // Stepped on in the white world, it stays; in the black world it takes off, keeping its rider
        // within 0.2 across.
        hero.SetPosition(new Vector3(10.5f, 5.4f));
        Send(detector, "OnTriggerStay2D", hero);
        Host.Run(0.2f);
        Assert.Equal(new Vector3(10, 5, 0), flower.transform.position);
        hero.InBlackWorld = true;
        hero.SetPosition(new Vector3(10.5f, 5.4f));
        hero.rigidbody.velocity = Vector2.zero;
        Send(detector, "OnTriggerStay2D", hero);
        Host.Run(0.2f);
        Assert.True(flower.transform.position.y > 5.2f);
        Assert.InRange(hero.transform.position.x - flower.transform.position.x, -0.2001f, 0.2001f);

        // The finish trigger sends it there.
        Send(finish, "OnTriggerEnter2D", flower);
        float far = Vector3.Distance(flower.transform.position, finish.transform.position);
        Host.Run(0.3f);
        Assert.True(Vector3.Distance(flower.transform.position, finish.transform.position) < far - 0.3f);

        // "FlowerDeath": the disappear clip, held still; a rider still on it dies two seconds later.
        Send(flower, "OnTriggerEnter2D", deathZone.transform);
        Send(detector, "OnTriggerStay2D", hero);
        Assert.True(clips.IsPlaying("Animation_clip_disappear"));
        Host.Run(1.9f);
        Assert.Equal(Vector2.zero, body.velocity);
        Assert.Equal(0, DataManager.containedData.deathCount);
        Host.Run(0.2f);
        Assert.Equal(1, DataManager.containedData.deathCount);
        Assert.Equal(Platform.PlatformType.NO_SWAP, flower.platform.Type);
        Assert.Equal("NoSwap", flower.topCollider.tag);

        // Three seconds after, it is back at its place, appearing, a platform again.
        Host.Run(1f);
        Assert.Equal(new Vector3(10, 5, 0), flower.transform.position);
        Assert.True(clips.IsPlaying("Animation_flower_appear"));
        Assert.Equal(Platform.PlatformType.STATIC, flower.platform.Type);
        Assert.Equal("Untagged", flower.topCollider.tag);
    }

    [Fact]
    public void EyeWatchesTheHeroUntilTheFinalSymbolIsCollected()
    {
        Eye eye = null;
        var hero = Enter(1, h =>
        {
            eye = Zone<Eye>(Part("Eye", null, new Vector2(51, 3)), new Vector2(4, 6));
            eye.eye = Part("Pupil", eye.gameObject).transform;
            eye.eye.localPosition = new Vector3(0, 0, -1);
            eye.eyeLidUpper = Part("LidUpper", eye.gameObject, new Vector2(0, 0.2f)).transform;
            eye.eyeLidLower = Part("LidLower", eye.gameObject, new Vector2(0, -0.2f)).transform;
            eye.eyeLidWonderCoef = 0.6f;
            eye.actionRadius = 0.3f;
            eye.catEye = true;
        });
        hero.SetPosition(new Vector3(48, 0.4f));
        Host.Run(0.2f);
        Assert.Equal(new Vector3(0, 0, -1), eye.eye.localPosition);

        // Walking in, the pupil turns toward the hero and the lids open; the cat's pupil narrows.
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.4f);
        Vector3 look = eye.eye.localPosition, toHero = (hero.transform.position - eye.transform.position).normalized;
        Assert.True(look.x < -0.05f && look.y < -0.05f);
        Assert.True(look.x * toHero.x + look.y * toHero.y > 0.9f * ((Vector2)look).magnitude);
        Assert.True(eye.eyeLidUpper.localPosition.y > 0.25f && eye.eyeLidLower.localPosition.y < -0.25f);
        Assert.True(eye.eye.localScale.x < 1);

        // The final symbol collected, it stops where it is.
        for (int i = 0; i < 120 && !hero.IsPlayingFinalSymAnimation; i++) Host.Frame();
        Assert.False(eye.enabled);
        look = eye.eye.localPosition;
        Vector3 lid = eye.eyeLidUpper.localPosition;
        Host.Run(0.3f);
        Assert.Equal(look, eye.eye.localPosition);
        Assert.Equal(lid, eye.eyeLidUpper.localPosition);
    }

    [Fact]
    public void LightningWavesKillsAndIsOffOnItsMovingPlatformInThatPlatformsWorld()
    {
        Lightning lightning = null;
        Platform moving = null;
        var hero = Enter(1, h =>
        {
            lightning = Part("Lightning", null, new Vector2(-10, 5)).AddComponent<Lightning>();
            lightning.sections = 5;
            lightning.enableCollider = true;
            var go = Part("MovingPlatform", null, new Vector2(-10, 8));
            go.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, -1) };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            moving = go.AddComponent<Platform>();
            moving.type = Platform.PlatformType.MOVING;
            moving.color = Materia.Colour.BLACK;
            moving.playAnimationAtStart = false;
            moving.animationPath = Part("Path", null, new Vector2(-10, 8)).AddComponent<AnimationPath>();
            var curve = new AnimationPath.PathCurve(AnimationPath.CurveType.BEZIER);
            curve.curve.transform.SetParent(moving.animationPath.transform);
            for (int i = 0; i < 3; i++) curve.points[i].transform.position = new Vector3(-10 + i + 1, 8, 0);
            moving.animationPath.animationPath.Add(curve);
            lightning.movingPlatform = moving;
        });

        // A strip of 5 sections, 4 vertices each and the 2 ends, on 5 bones and a last one; a "Death" box.
        var skin = lightning.GetComponent<SkinnedMeshRenderer>();
        Assert.Equal(22, skin.sharedMesh.vertices.Length);
        Assert.Equal(6, skin.bones.Length);
        Assert.Equal("Death", lightning.tag);
        var box = lightning.GetComponent<BoxCollider2D>();
        Assert.True(box.isTrigger);
        Assert.Equal(new Vector2(13.5f, 0.3f), box.size);

        // The hump runs along the bones, up and down in turn.
        var heights = new float[4];
        for (int i = 0; i < heights.Length; i++) heights[i] = skin.bones[i].localPosition.y;
        Host.Run(0.05f);
        Assert.Contains(heights, y => y > 0);
        Assert.Contains(heights, y => y < 0);
        Assert.NotEqual(heights[1], skin.bones[1].localPosition.y);

        // Last entered the black moving platform: the box is off in the black world, on in the white; any
        // other platform entered, it is on.
        Send(hero, "OnTriggerEnter2D", moving);
        hero.InBlackWorld = true;
        Host.Frame();
        Assert.False(box.enabled);
        hero.InBlackWorld = false;
        Host.Frame();
        Assert.True(box.enabled);
        hero.InBlackWorld = true;
        Host.Frame();
        Send(hero, "OnTriggerEnter2D", GameObject.Find("Platforms/Black_1").transform);
        Host.Frame();
        Assert.True(box.enabled);

        // Touching it kills.
        hero.InBlackWorld = false;
        hero.SetPosition(lightning.transform.position);
        Host.Frame();
        Assert.Equal(Character.State.DEATH, hero.CharacterState);
    }

    [Fact]
    public void BoolquePlaysWhereTheHeroCrossesAPlatformColouredByTheWorldWithItsClipBySpeed()
    {
        Platform medusa = null;
        GameObject bubbles = null;
        var hero = Enter(1, h =>
        {
            h.enableOnlyMedusaBoolque = true;
            var go = Part("Medusa", null, new Vector2(0, -2));
            go.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-2, -1), new Vector2(-2, 1), new Vector2(2, 1), new Vector2(2, -1), new Vector2(-2, -1) };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            medusa = go.AddComponent<Platform>();
            bubbles = Zone<Transform>(Part("BoolqueZone", null, new Vector2(-15, 4)), Vector2.one, "BoolqueTrigger").gameObject;
        });
        GameObject.Find("Contacts").SetActive(false);
        var black1 = GameObject.Find("Platforms/Black_1").transform;

        // Made in the hero's Awake: a fan of 53 vertices on 54 bones, 5 units toward the camera.
        var boolque = hero.boolque;
        Assert.Same(UnityEngine.Object.FindObjectOfType<Boolque>(), boolque);
        var skin = boolque.GetComponent<SkinnedMeshRenderer>();
        var clips = boolque.GetComponent<Animation>();
        Assert.Equal(53, skin.sharedMesh.vertices.Length);
        Assert.Equal(54, skin.bones.Length);
        Assert.Equal(-5, boolque.transform.position.z);

        Action<Vector2, Vector2, Transform> cross = (at, velocity, platform) =>
        {
            hero.SetPosition(at);
            hero.rigidbody.velocity = velocity;
            Send(hero, "OnTriggerEnter2D", platform);
        };
        // A "Medusa" crossed from the white world, still: white, rising to the hit below the hero.
        cross(new Vector2(0, 0.4f), Vector2.zero, medusa.transform);
        Assert.Equal(new Vector3(0, -0.92f, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        Host.Run(0.2f);
        Assert.Equal(new Vector3(0, -1, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        Assert.Equal(Color.white, skin.material.color);
        Assert.True(skin.enabled);

        // From the black world: black, at the hit above, turned over.
        hero.InBlackWorld = true;
        cross(new Vector2(1, -5), Vector2.zero, medusa.transform);
        Assert.Equal(new Vector3(1, -3, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        Assert.Equal(Color.black, skin.material.color);
        Assert.Equal(360 - 135 + 0.3f, boolque.transform.localEulerAngles.z, 2); // to the normal from the centre

        // Other platforms only after a "BoolqueTrigger": slow, "FromBlackLow", absent, plays nothing.
        cross(new Vector2(4, -2), Vector2.zero, black1);
        Assert.Equal(new Vector3(1, -3, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        Send(hero, "OnTriggerEnter2D", bubbles.transform);
        cross(new Vector2(4, -2), Vector2.zero, black1);
        Assert.Equal(new Vector3(4, 0, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        Assert.False(clips.isPlaying);

        // Fast, "FromBlack", here: it plays, and a crossing while it plays is left out; once the clip
        // has ended, the next crossing plays again.
        clips.AddClip(new AnimationClip { name = "FromBlack", length = 0.5f }, "FromBlack");
        cross(new Vector2(6, -2), new Vector2(0, 20), black1);
        Assert.True(clips.IsPlaying("FromBlack"));
        Assert.Equal(new Vector3(6, 0, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        cross(new Vector2(8, -2), new Vector2(0, 20), black1);
        Assert.Equal(new Vector3(6, 0, -5), boolque.transform.position, new Vector3Comparer(0.01f));
        Host.Run(0.6f);
        cross(new Vector2(8, -2), new Vector2(0, 20), black1);
        Assert.Equal(new Vector3(8, 0, -5), boolque.transform.position, new Vector3Comparer(0.01f));
    }

    [Fact]
    public void PimpaFoldsThroughTheIntroAndTheSwapAndLeansWithTheInput()
    {
        var hero = Enter(0, h => Wall(2), 0.5f); // chapter 1.1: the tutorial intro
        var pimpa = hero.pimpa;
        var skin = pimpa.GetComponent<SkinnedMeshRenderer>();
        Func<bool> unfolded = () => skin.sharedMesh.boneWeights.Length == 173; // the skinned mesh, not a fold frame

        // Its mesh is the "Pimpa" of Resources.
        Assert.Equal("Pimpa", pimpa.originalMesh.name);
        Assert.Equal(173, pimpa.originalMesh.vertices.Length);

        // Folded and hidden while the intro plays; unfolded when TutorialStartAnimation wakes the hero.
        Assert.Equal(Pimpa.State.FADEOUT, pimpa.PimpaState);
        Assert.False(skin.enabled);
        Assert.False(unfolded());
        Assert.Equal(0, skin.bones[1].localPosition.y);
        for (int i = 0; i < 240 && pimpa.PimpaState != Pimpa.State.FADEIN; i++) Host.Frame();
        Assert.True(skin.enabled);
        Host.Run(0.5f);
        Assert.True(unfolded());
        Assert.True(skin.bones[1].localPosition.y > 0);
        Assert.Equal(Pimpa.State.IDLE, pimpa.PimpaState);

        // Idle, it sways both ways.
        float low = 0, high = 0;
        for (int i = 0; i < 60; i++)
        {
            Host.Frame();
            low = Math.Min(low, pimpa.angle);
            high = Math.Max(high, pimpa.angle);
        }
        Assert.True(low < -5 && high > 5);

        // Moving, it leans, the chain turning an angle of 90 over 7 bones; against the wall the held axis
        // keeps the lean; let go, it sways again.
        Host.SetAxis("Horizontal", 1);
        Host.Run(0.5f);
        Assert.True(hero.rigidbody.velocity.magnitude < pimpa.minVelocityMagnitude);
        Assert.Equal(Pimpa.State.MOVEMENT, pimpa.PimpaState);
        Assert.Equal(90, pimpa.angle, 3);
        Assert.Equal(90 / 7f, skin.bones[1].localEulerAngles.z, 3);
        Host.SetAxis("Horizontal", 0);
        Host.Frame();
        Assert.Equal(Pimpa.State.IDLE, pimpa.PimpaState);
        Host.SetAxis("Horizontal", -1);
        Host.Run(0.3f);
        Assert.True(hero.rigidbody.velocity.x < -1);
        Assert.True(pimpa.angle < -45);

        // A swap folds it, bones going down, through the fold frames; in the other world it unfolds.
        float raised = skin.bones[1].localPosition.y;
        Host.KeyDown(KeyCode.Space);
        for (int i = 0; i < 30 && unfolded(); i++) Host.Frame();
        Assert.Equal(Pimpa.State.FADEOUT, pimpa.PimpaState);
        Assert.False(unfolded());
        Assert.True(skin.bones[1].localPosition.y < raised / 2);
        Host.Run(0.5f);
        Assert.True(hero.InBlackWorld);
        Assert.True(unfolded());

        // HIDE shows the last fold frame; leaving it brings the skinned mesh back.
        pimpa.PimpaState = Pimpa.State.HIDE;
        Assert.False(unfolded());
        pimpa.PimpaState = Pimpa.State.IDLE;
        Assert.True(unfolded());
    }

    class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        readonly float tolerance;
        public Vector3Comparer(float tolerance) { this.tolerance = tolerance; }
        public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude <= tolerance;
        public int GetHashCode(Vector3 v) => 0;
    }
}
