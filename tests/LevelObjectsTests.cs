// Issue 9: level objects in a chapter (moving platforms, motions, lights, recolour zones, streaming),
// each on a small scene built beside the real hero of "Chapter 1.2", with the messages physics and the
// camera would send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SVGImporter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Colour = Materia.Colour;
using Kind = Platform.PlatformType;

/// <summary>
/// Every test enters the chapter through EnterChapter and builds its own objects inactive. It sets
/// their fields and only then activates them with On, so the components' Awake and OnEnable see the
/// configured values. Time advances with Host.Run or Host.Frame, and contact messages come from
/// Touch, except in the lift test.
/// </summary>
public class LevelObjectsTests
{
    /// <summary>A later launch, then "Chapter 1.2" played from the menu until the intro hands over control.
    /// Unless contacts is true the chapter's contact solver is switched off, so messages go by hand.</summary>
    static Character EnterChapter(bool contacts = false)
    {
        World.LaunchLater();
        var hero = World.PlayChapter(0, 1, 3f);
        // GameObject.Find skips inactive objects, so Contacts is looked up while it is still
        // active. A missing object would throw here.
        if (!contacts) GameObject.Find("Contacts").SetActive(false);
        return hero;
    }

    /// <summary>Puts the hero at a point with its body paused, so it stays there while messages go by hand.</summary>
    static void Hold(Character hero, Vector2 at)
    {
        var body = hero.GetComponent<Rigidbody2D>();
        // With simulation off, neither gravity nor contacts move the body. The velocity is zeroed
        // too, so a later re-enable doesn't resume an old speed. Only x and y change; z stays as
        // it was.
        body.simulated = false;
        body.velocity = Vector2.zero;
        hero.transform.position = new Vector3(at.x, at.y, hero.transform.position.z);
    }

    /// <summary>A trigger (or collision) message between the hero and the other's collider, sent to both as
    /// physics would: only to an object with a receiver.</summary>
    static void Touch(Component other, Character hero, string message = "OnTriggerEnter2D")
    {
        // The hero receives the other's collider first, then the other object receives the hero's,
        // so the hero's handlers run before the object's.
        Send(hero.gameObject, message, other.GetComponent<Collider2D>());
        Send(other.gameObject, message, hero.GetComponent<Collider2D>());
    }

    static void Send(GameObject go, string message, Collider2D with)
    {
        // Messages starting with OnCollision are wrapped in a Collision2D made from the collider;
        // trigger messages pass the Collider2D itself.
        object argument = message.StartsWith("OnCollision") ? new Collision2D(with) : (object)with;
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // Default SendMessage requires a receiver and logs an error without one. So a method of
        // that name is first searched for on every MonoBehaviour, public or not, and an object
        // with none is skipped instead.
        if (go.GetComponents<MonoBehaviour>().Any(b => b.GetType().GetMethod(message, any) != null))
            go.SendMessage(message, argument);
    }

    static GameObject Node(string name, Vector2 position, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        // The position is set after parenting, so the node sits at the given world point whatever
        // the parent's transform.
        go.transform.position = position;
        return go;
    }

    /// <summary>An inactive object with a trigger box, to switch on once its components are set.</summary>
    static GameObject Zone(string name, Vector2 centre, float w, float h, string tag = null)
    {
        var go = Node(name, centre);
        // The object is inactive from the start, so the components added next don't wake until the
        // caller activates it. The box size is the full width and height, centred on the object.
        go.SetActive(false);
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.isTrigger = true;
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>An inactive platform: a closed edge outline of the w x h rectangle centred on the object, as the
    /// chapter's are, or the outline given.</summary>
    static Platform Rect(string name, Colour colour, Kind type, Vector2 centre, float w, float h, GameObject parent = null, params Vector2[] outline)
    {
        var go = Node(name, centre, parent);
        go.SetActive(false);
        // Halving yields the corner offsets: a 4 x 1 platform runs from (-2, -0.5) to (2, 0.5).
        // The default outline repeats its first point at the end to close the edge; an outline
        // passed in is used unchanged.
        w /= 2; h /= 2;
        go.AddComponent<EdgeCollider2D>().points = outline.Length > 0 ? outline
            : new[] { new Vector2(-w, -h), new Vector2(-w, h), new Vector2(w, h), new Vector2(w, -h), new Vector2(-w, -h) };
        // Each platform gets a new material, so colour checks on sharedMaterial reflect only that
        // platform.
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color"));
        var platform = go.AddComponent<Platform>();
        platform.type = type;
        platform.color = colour;
        return platform;
    }

    /// <summary>An AnimationPath at start, of Bezier curves through the given ends, each with its control points
    /// at a third and two thirds of the way (a straight line run at even speed) and lasting time seconds.</summary>
    static AnimationPath Path(Vector2 start, WrapMode wrap, float time, params Vector2[] ends)
    {
        var path = Node("Path", start).AddComponent<AnimationPath>();
        path.wrapMode = wrap;
        // from starts at the path node's position and moves to each end in turn, so consecutive
        // curves join end to start.
        Vector2 from = start;
        foreach (var end in ends)
        {
            var curve = new AnimationPath.PathCurve(AnimationPath.CurveType.BEZIER) { time = time };
            curve.curve.transform.SetParent(path.transform);
            // The points go at 1/3, 2/3 and 3/3 of the segment, the last being the end itself. For
            // the lift, (70, -0.5) to (70, 9.5) puts them at y of about 2.83, 6.17 and 9.5.
            for (int i = 0; i < 3; i++) curve.points[i].transform.position = Vector2.Lerp(from, end, (i + 1) / 3f);
            path.animationPath.Add(curve);
            from = end;
        }
        return path;
    }

    static void On(params Component[] parts)
    {
        // Activating the GameObject runs the pending Awake and OnEnable of its components, so the
        // parts wake in the order they are given.
        foreach (var part in parts) part.gameObject.SetActive(true);
    }

    static void Near(Vector2 expected, Vector3 actual, float tolerance = 0.15f)
    {
        // Only x and y are compared; the default tolerance is 0.15 units.
        Assert.True(((Vector2)actual - expected).magnitude < tolerance, "expected " + expected + ", was " + actual);
    }

    /// <summary>The turn from angle a to angle b in degrees, -180..180.</summary>
    static float Turn(float a, float b) => ((b - a) % 360 + 540) % 360 - 180;

    static Vector2[] Points(Component platform) => platform.GetComponent<EdgeCollider2D>().points;

    /// <summary>Whether a blinking object is there: its collider and renderer on.</summary>
    static bool Shown(Collider2D collider) => collider.enabled && collider.GetComponent<Renderer>().enabled;

    /// <summary>Touches the chapter's final symbol (level finished).</summary>
    static void CollectFinalSymbol(Character hero)
    {
        // The hero is parked at (52, 1) with its body paused before the FinalSymbol message is
        // sent. If no active FinalSymbol exists, Find returns null and reading .transform throws.
        Hold(hero, new Vector2(52, 1));
        Touch(GameObject.Find("FinalSymbol").transform, hero);
    }

    // ---- a) moving platforms

    [Fact]
    public void AHeroOnALiftIsCarriedWithoutControlUntilItsOncePathEnds()
    {
        // Contacts stay on here, so the lift is started by real contact when the hero is moved
        // onto it, not by Touch.
        var hero = EnterChapter(contacts: true);
        // A 4 x 1 lift centred at y -0.5 has its top at y 0. Its Once path climbs 10 units in 2 s,
        // 5 a second, and with playAnimationAtStart off it must not move on its own.
        var lift = Rect("Lift", Colour.BLACK, Kind.MOVING, new Vector2(70, -0.5f), 4, 1);
        lift.tag = "MovingPlatform";
        lift.playAnimationAtStart = false;
        lift.animationPath = Path(new Vector2(70, -0.5f), WrapMode.Once, 2, new Vector2(70, 9.5f));
        lift.gameObject.AddComponent<StartMovingPlatform>();
        On(lift);
        Host.Run(0.5f);
        Assert.False(lift.isMoving);
        Near(new Vector2(70, -0.5f), lift.transform.position, 0.001f);

        // The hero drops onto it: it sets off and takes the controls away.
        hero.transform.position = new Vector3(70, 1, hero.transform.position.z);
        // About a second after the hero lands, the lift should be near y 4.5; the 3..6 window
        // allows for the time the hero takes to land. The hero's centre rides 0.8 to 0.9 above the
        // lift's centre, which is 0.3 to 0.4 above its top.
        Host.Run(1f);
        Assert.True(lift.isMoving);
        Assert.False(hero.inputFromPlayer);
        Assert.InRange(lift.transform.position.y, 3f, 6f);
        Assert.InRange(hero.transform.position.y - lift.transform.position.y, 0.8f, 0.9f);

        // At the end of its path it stops, gives the controls back and shrinks away under the hero.
        Host.Run(1.2f);
        // The 2 s path is now over. The lift sits at its end (70, 9.5), its Rigidbody2D has been
        // removed, and its scale is already below 1.
        Assert.True(hero.inputFromPlayer);
        Near(new Vector2(70, 9.5f), lift.transform.position, 0.05f);
        Assert.True(lift.GetComponent<Rigidbody2D>() == null);
        Assert.InRange(lift.transform.localScale.x, 0.5f, 0.99f);
        Assert.True(hero.transform.position.y > 9.5f);

        // It gives them back only once: paused, the hero has none.
        World.Click(InGameUI.Instance.pauseButton);
        World.Click(InGameUI.Instance.pauseButton);
        Host.Frame();
        Assert.False(hero.inputFromPlayer);
    }

    [Fact]
    public void PathsLoopPingPongOrStopAndRunByBodyOrTransformWhileEnabled()
    {
        var hero = EnterChapter();
        var loop = Rect("Loop", Colour.BLACK, Kind.MOVING, new Vector2(100, 0), 2, 1);
        // This is two one-second curves of 6 units each: (100, 0) to (106, 0), then up to (106,
        // 6). The loop lasts 2 s, and startTime 0.5 begins it at x 103.
        loop.animationPath = Path(new Vector2(100, 0), WrapMode.Loop, 1, new Vector2(106, 0), new Vector2(106, 6));
        loop.animationPath.startTime = 0.5f;
        // A single one-second curve from 120 to 126. PingPong runs it forward on even passes and
        // back on odd ones.
        var pingPath = Path(new Vector2(120, 0), WrapMode.PingPong, 1, new Vector2(126, 0));
        // A single ping-pong curve turns round at the platform's parent: the path.
        var ping = Rect("PingPong", Colour.WHITE, Kind.MOVING, new Vector2(120, 0), 2, 1, pingPath.gameObject);
        ping.animationPath = pingPath;
        ping.interactive = false;
        // Tagged MovingPlatform with playAnimationAtStart off, this platform waits for a touch.
        // Its Once path covers 6 units in 1 s.
        var waiting = Rect("Waiting", Colour.BLACK, Kind.MOVING, new Vector2(140, 0), 2, 1);
        waiting.tag = "MovingPlatform";
        waiting.playAnimationAtStart = false;
        waiting.animationPath = Path(new Vector2(140, 0), WrapMode.Once, 1, new Vector2(146, 0));
        On(loop, ping, waiting);

        // The loop starts half a curve in and moves its kinematic body; the ping-pong moves its transform.
        Host.Run(0.25f);
        Assert.True(loop.GetComponent<Rigidbody2D>().isKinematic);
        Assert.True(ping.GetComponent<Rigidbody2D>() == null);
        // At 0.25 s the loop is at path time 0.75, x 100 + 6 x 0.75 = 104.5, and the ping-pong is
        // a quarter of the way along, at 121.5.
        Near(new Vector2(104.5f, 0), loop.transform.position);
        Near(new Vector2(121.5f, 0), ping.transform.position);
        Host.Run(1f);
        // At loop time 1.75 the loop is three quarters up the second curve (y 4.5). The ping-pong
        // is a quarter into its way back: 126 - 1.5 = 124.5.
        Near(new Vector2(106, 4.5f), loop.transform.position);
        Near(new Vector2(124.5f, 0), ping.transform.position);
        Host.Run(1f);
        // Loop time 2.75 wraps to 0.75, and the ping-pong is on a forward pass again, so both
        // repeat their first positions.
        Near(new Vector2(104.5f, 0), loop.transform.position);
        Near(new Vector2(121.5f, 0), ping.transform.position);

        // Switched off it stands; switched on again it goes on from there.
        loop.gameObject.SetActive(false);
        Host.Run(0.5f);
        // Inactive for 0.5 s, the loop stays at path time 2.75. Reactivated for 0.5 s, it reaches
        // 3.25, which wraps to 1.25, a quarter up the second curve: y 1.5.
        Near(new Vector2(104.5f, 0), loop.transform.position);
        loop.gameObject.SetActive(true);
        Host.Run(0.5f);
        Near(new Vector2(106, 1.5f), loop.transform.position);

        // A platform tagged "MovingPlatform" waits for the hero's touch; the hero keeps its controls.
        Near(new Vector2(140, 0), waiting.transform.position, 0.001f);
        // These are collision messages, not trigger ones. The touch starts the platform, 0.5 s
        // puts it halfway at 143, and a further second clamps it to the end at 146.
        Touch(waiting, hero, "OnCollisionEnter2D");
        Host.Run(0.5f);
        Near(new Vector2(143, 0), waiting.transform.position);
        Host.Run(1f);
        Near(new Vector2(146, 0), waiting.transform.position, 0.05f);
        Assert.True(hero.inputFromPlayer);

        // SetPosition places a platform at a path time: Loop keeps the remainder, PingPong mirrors odd
        // passes, Once leaves it where it is.
        ping.gameObject.SetActive(false);
        // Both moving platforms are switched off so their own updates can't shift them between
        // SetPosition and the check.
        loop.gameObject.SetActive(false);
        // The loop lasts 2 s. A time of 1.5 is halfway up the second curve, (106, 3), and 2.25
        // wraps to 0.25, a quarter along the first, x 101.5.
        loop.SetPosition(1.5f);
        Near(new Vector2(106, 3), loop.transform.position, 0.001f);
        loop.SetPosition(2.25f);
        Near(new Vector2(101.5f, 0), loop.transform.position, 0.001f);
        // A time of 1.25 is a quarter into the return pass, mirrored to 0.75 of the curve, x
        // 124.5. A time of 2.25 is a forward pass again at 0.25, x 121.5.
        ping.SetPosition(1.25f);
        Near(new Vector2(124.5f, 0), ping.transform.position, 0.001f);
        ping.SetPosition(2.25f);
        Near(new Vector2(121.5f, 0), ping.transform.position, 0.001f);
        // The Once path is 1 s long. A time of 0.5 is its midpoint, 143; 1.5 is past its end, and
        // the platform must stay at 143 rather than jump to 146.
        waiting.SetPosition(0.5f);
        Near(new Vector2(143, 0), waiting.transform.position, 0.001f);
        waiting.SetPosition(1.5f);
        Near(new Vector2(143, 0), waiting.transform.position, 0.001f);
    }

    [Fact]
    public void ABlinkingPlatformTakesTheHeroOutOfItsWorldAndBackWhenItReturns()
    {
        var hero = EnterChapter();
        // The hero is held at (300, 0), inside the 4 x 4 blink platform. The other platform, 4 x 4
        // at (310, 0), lies clear of the hero.
        Hold(hero, new Vector2(300, 0));
        var blink = Rect("Blink", Colour.BLACK, Kind.STATIC, new Vector2(300, 0), 4, 4);
        // With a lifetime of 1 and an unseenTime of 0.5, the blink is on for 0..1 s, off for
        // 1..1.5, on for 1.5..2.5 and off for 2.5..3, the times checked below.
        blink.lifetime = 1;
        blink.unseenTime = 0.5f;
        var other = Rect("OtherBlink", Colour.WHITE, Kind.STATIC, new Vector2(310, 0), 4, 4);
        other.lifetime = 0.5f;
        other.unseenTime = 0.5f;
        On(blink, other);
        Host.Frame();
        var edge = blink.GetComponent<EdgeCollider2D>();

        // Swapping, the hero passed its outline and is inside it: the black world.
        Touch(blink, hero, "OnTriggerExit2D");
        Assert.True(hero.InBlackWorld);
        Assert.Equal(blink, Character.lastExitPlatform);
        // At 0.7 s the other platform, on a 0.5/0.5 cycle, is already hidden, while the blink is
        // still shown.
        Host.Run(0.7f);
        Assert.False(Shown(other.GetComponent<EdgeCollider2D>())); // a platform the hero never crossed changes nothing
        Assert.True(hero.InBlackWorld);
        Host.Run(0.4f);
        Assert.False(Shown(edge));
        // With the blink hidden, the hero is out of the black world; at 1.6 s both the blink and
        // the black world return.
        Assert.False(hero.InBlackWorld);
        Host.Run(0.5f);
        Assert.True(Shown(edge));
        Assert.True(hero.InBlackWorld);
        Host.Run(0.5f);
        Assert.True(Shown(edge));
        Host.Run(0.5f);
        Assert.False(Shown(edge));
        Assert.False(hero.InBlackWorld);
    }

    [Fact]
    public void AMovingPlatformJoinsItsPartnersOutlineWhileTheyOverlap()
    {
        // The mover is 2 x 2 and starts at x 194; the partner is 4 x 4 at 200, spanning 198..202.
        // The PingPong path is two 2 s curves, 194 to 200 to 206, so the mover covers 3 units a
        // second; the comments in the test give its x at each check.
        EnterChapter();
        // The outlines start and end on the sides that meet: the partner's left, the mover's right.
        var partner = Rect("Partner", Colour.BLACK, Kind.STATIC, new Vector2(200, 0), 4, 4, null,
            new Vector2(-2, 0), new Vector2(-2, 2), new Vector2(2, 2), new Vector2(2, -2), new Vector2(-2, -2), new Vector2(-2, 0));
        var mover = Rect("Mover", Colour.WHITE, Kind.MOVING, new Vector2(194, 0), 2, 2, null,
            new Vector2(1, 0), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 0));
        mover.animationPath = Path(new Vector2(194, 0), WrapMode.PingPong, 2, new Vector2(200, 0), new Vector2(206, 0));
        mover.other = partner.GetComponent<EdgeCollider2D>();
        On(partner, mover);
        // At 195.2 the mover spans 194.2..196.2, short of the partner's left side at 198, so
        // nothing is joined yet.
        Host.Run(0.4f); // x 195.2
        var moverOutline = Points(mover);
        var partnerOutline = Points(partner);
        Assert.Equal(8, moverOutline.Length); // padded with its ends
        Assert.Equal(7, partnerOutline.Length); // closed once more
        Assert.False(mover.connectedWithOtherPlatform);

        // Overlapping: the partner's outline loses its covered left side and the mover's ends meet the
        // partner's corners, both joined.
        Host.Run(0.8f); // x 197.6
        // At 197.6 its right side, 198.6, overlaps the partner. The joined outline therefore ends
        // at the partner's left corners, (198, -2) and (198, 2).
        Assert.True(mover.connectedWithOtherPlatform);
        Assert.True(partner.connectedWithOtherPlatform);
        var p = Points(partner);
        Assert.Equal(new Vector2(-2, 2), p[0]);
        Assert.Equal(new Vector2(-2, -2), p[p.Length - 1]);
        var m = Points(mover);
        Near(new Vector2(198, -2), mover.transform.TransformPoint(m[0]), 0.01f);
        Near(new Vector2(198, 2), mover.transform.TransformPoint(m[m.Length - 1]), 0.01f);

        // Wholly inside, the mover folds to a point and the partner is whole again.
        Host.Run(0.8f); // x 200
        // At 200 the mover spans 199..201, wholly within 198..202.
        Assert.True(mover.insideOtherPlatform);
        Assert.False(mover.connectedWithOtherPlatform);
        Assert.Single(Points(mover).Distinct());
        Assert.Equal(partnerOutline, Points(partner));

        // Out on the other side and apart, both have their own outlines back.
        Host.Run(0.8f); // x 202.4
        // At 202.4 it spans 201.4..203.4 and overlaps the right side. At 204.8 it spans
        // 203.8..205.8 and is clear again.
        Assert.True(mover.connectedWithOtherPlatform);
        Host.Run(0.8f); // x 204.8
        Assert.False(mover.insideOtherPlatform);
        Assert.False(mover.connectedWithOtherPlatform);
        Assert.Equal(moverOutline, Points(mover));
        Assert.Equal(partnerOutline, Points(partner));

        // A mover wider than its partner covers it whole: the partner folds to a point, then is whole again.
        var small = Rect("Small", Colour.BLACK, Kind.STATIC, new Vector2(240, 0.5f), 1, 1);
        var smallOutline = Points(small);
        var wide = Rect("Wide", Colour.WHITE, Kind.MOVING, new Vector2(234, 0), 4, 4);
        wide.animationPath = Path(new Vector2(234, 0), WrapMode.Once, 2, new Vector2(246, 0));
        wide.other = small.GetComponent<EdgeCollider2D>();
        On(small, wide);
        // At 1 s, wide is at 240, spanning 238..242 and covering all of small. At 2.2 s its path
        // has ended at 246, spanning 244..248, clear of small.
        Host.Run(1f); // x 240
        Assert.Single(Points(small).Distinct());
        Host.Run(1.2f); // x 246
        // Small's default outline has five points, so the expected one has six, with the first
        // point appended.
        Assert.Equal(smallOutline.Append(smallOutline[0]), Points(small)); // closed once more
    }

    [Fact]
    public void PartnerEdgesFollowTheCurveTheLightsStartPointAndTheirTarget()
    {
        // The mover's Loop path is two one-second curves, 210 to 212 to 214, 2 s in all. On the
        // first curve the test expects partner a; on the second, partner b at 90 degrees. Fluid
        // edge 0 should stand in during path time 0.5..1 and edge 1 during 1..1.5.
        EnterChapter();
        var a = Rect("A", Colour.BLACK, Kind.STATIC, new Vector2(220, 10), 4, 4);
        var b = Rect("B", Colour.BLACK, Kind.STATIC, new Vector2(230, 10), 4, 4);
        var mover = Rect("Mover", Colour.WHITE, Kind.MOVING, new Vector2(210, 0), 2, 2);
        mover.animationPath = Path(new Vector2(210, 0), WrapMode.Loop, 1, new Vector2(212, 0), new Vector2(214, 0));
        mover.other = a.GetComponent<EdgeCollider2D>();
        // Each curve has its partner and angle; the fluid edges stand in for the joined outlines at path times.
        var dynamic = mover.gameObject.AddComponent<DynamicEdgeUtil>();
        dynamic.iter = new[]
        {
            new DynamicEdgeUtil.Iteration { edge = a.GetComponent<EdgeCollider2D>() },
            new DynamicEdgeUtil.Iteration { edge = b.GetComponent<EdgeCollider2D>(), angle = new Vector3(0, 0, 90) },
        };
        var fluid = mover.fluid = mover.gameObject.AddComponent<FluidEdge>();
        mover.edge = mover.GetComponent<EdgeCollider2D>();
        a.edge = a.GetComponent<EdgeCollider2D>();
        fluid.platforms = new List<Platform> { mover, a };
        fluid.times = new List<float> { 0.5f, 1f, 1.5f };
        // Three fluid edges, one per time, start disabled at (215, 0).
        fluid.edges = fluid.times.Select(t => Node("Fluid " + t, new Vector2(215, 0)).AddComponent<EdgeCollider2D>()).ToList();
        fluid.edges.ForEach(e => e.enabled = false);
        var looker = Rect("Looker", Colour.BLACK, Kind.STATIC, new Vector2(212, -5), 1, 1);
        looker.other = mover.edge;
        // The looker's partner is the mover's edge. With LookAtPlatform, the looker's right axis
        // should keep pointing at the mover, checked to 0.05.
        looker.gameObject.AddComponent<LookAtPlatform>();
        On(a, b, mover, looker);

        // Path time 0.25 is on the first curve: the normal edges are on and all fluid edges are
        // off.
        Host.Run(0.25f);
        Assert.Equal(a.GetComponent<EdgeCollider2D>(), mover.other);
        Assert.Equal(mover.edge, a.other);
        Assert.Equal(mover.edge, b.other);
        Assert.True(mover.edge.enabled && a.edge.enabled);
        Assert.DoesNotContain(fluid.edges, e => e.enabled);
        Assert.True(looker.fusionWithMovingPlatform);
        Near((mover.transform.position - looker.transform.position).normalized, looker.transform.right, 0.05f);
        // Time 0.75 falls between 0.5 and 1. The mover's and a's edges are off and fluid edge 0
        // stands in, recorded as the mover's last active edge.
        Host.Run(0.5f);
        Assert.False(mover.edge.enabled || a.edge.enabled);
        Assert.Equal(new[] { true, false, false }, fluid.edges.Select(e => e.enabled));
        Assert.Equal(fluid.edges[0], mover.lastActiveEdge);
        // Time 1.25 is on the second curve: the partner is b, the mover has turned to 90 degrees,
        // and fluid edge 1 is on.
        Host.Run(0.5f);
        Assert.Equal(b.GetComponent<EdgeCollider2D>(), mover.other);
        Assert.Equal(90, mover.transform.eulerAngles.z, 3);
        Assert.Equal(new[] { false, true, false }, fluid.edges.Select(e => e.enabled));
        Near((mover.transform.position - looker.transform.position).normalized, looker.transform.right, 0.05f);
        // Time 1.85 is past 1.5, so the normal edges return and no fluid edge is on. Another 0.5 s
        // wraps the loop to 0.35, back to partner a at 0 degrees.
        Host.Run(0.6f);
        Assert.True(mover.edge.enabled && a.edge.enabled);
        Assert.DoesNotContain(fluid.edges, e => e.enabled);
        Host.Run(0.5f); // round again
        Assert.Equal(a.GetComponent<EdgeCollider2D>(), mover.other);
        Assert.Equal(0, mover.transform.eulerAngles.z, 3);

        // A light's Switch turns the start of its outline and its partner's between two points; the gap
        // in the open outline follows the start.
        var light = Rect("Light", Colour.WHITE, Kind.HINGE_LIGHT, new Vector2(240, 0), 4, 4);
        var lit = Rect("Lit", Colour.BLACK, Kind.STATIC, new Vector2(240, 0), 2, 2);
        foreach (var platform in new[] { light, lit })
            platform.edgeProperties = new Platform.EdgeUtil { pointCount = 4, points = Points(platform) };
        light.other = lit.GetComponent<EdgeCollider2D>();
        var hinge = light.gameObject.AddComponent<LightObject>();
        hinge.startPointOfLight = new[] { 0, 2 };
        hinge.startPointOfOther = new[] { 1, 3 };
        On(light, lit);
        Host.Frame();
        // After a frame, the HINGE_LIGHT's edge is expected to be a trigger.
        Assert.True(light.GetComponent<EdgeCollider2D>().isTrigger);
        var l = light.edgeProperties.points;
        var o = lit.edgeProperties.points;
        // After the first Switch the light's outline starts at l[3] and the lit one at o[0]. After
        // the second they start at l[1] and o[2], each a rotation of the first four stored points.
        hinge.Switch();
        Assert.Equal(new[] { l[3], l[0], l[1], l[2] }, Points(light));
        Assert.Equal(new[] { o[0], o[1], o[2], o[3] }, Points(lit));
        Assert.Equal(2, light.edgeProperties.start);
        hinge.Switch();
        Assert.Equal(new[] { l[1], l[2], l[3], l[0] }, Points(light));
        Assert.Equal(new[] { o[2], o[3], o[0], o[1] }, Points(lit));
        lit.edgeProperties.points = new[] { o[0], o[1], o[2], o[3], o[0], o[1] }; // two stored beyond the count, dropped first
        // With six stored points, only o[0] to o[3] are rotated, so the lit outline starts at
        // o[1].
        hinge.Switch();
        Assert.Equal(new[] { o[1], o[2], o[3], o[0] }, Points(lit));
    }

    // ---- b) simple motions

    static ObjectSimpleMotions Motion(string name, Vector2 at, ObjectSimpleMotions.Motions kind, float speed, float timer, bool body = false)
    {
        var go = Node(name, at);
        go.SetActive(false);
        // The kinematic body is added before the motion component so it exists when the motion
        // wakes.
        if (body) go.AddComponent<Rigidbody2D>().isKinematic = true;
        var motion = go.AddComponent<ObjectSimpleMotions>();
        motion.Motion = kind;
        motion.speed = speed;
        motion.timer = timer;
        return motion;
    }

    [Fact]
    public void SimpleMotionsGoBackAndForthAndTheScalingOnesAndDotsOnlyWhileSeen()
    {
        EnterChapter();
        var symbol = GameObject.Find("Symbols/2").transform; // the chapter's symbol pulses: SCALE, 0.05 a second, 1 s
        // Each moves 2 units a second for the 1 s timer, then back for 1 s: the block along x, the
        // body up along y, and the dot along y only while seen.
        var block = Motion("Block", new Vector2(400, 0), ObjectSimpleMotions.Motions.HORIZONTAL_TR, 2, 1);
        var body = Motion("Body", new Vector2(420, 0), ObjectSimpleMotions.Motions.VERTICAL_PH, 2, 1, body: true);
        var dot = Motion("Dot", new Vector2(410, 0), ObjectSimpleMotions.Motions.VERTICAL_TR, 2, 1);
        dot.isDot = true;
        On(block, body, dot);
        Host.Run(0.5f);
        // At 0.5 s the block and the body are 1 unit out. The dot, not yet seen, hasn't moved, and
        // the symbol keeps scale 1.
        Near(new Vector2(401, 0), block.transform.position);
        Near(new Vector2(420, 1), body.transform.position);
        Near(new Vector2(410, 0), dot.transform.position, 0.001f);
        Assert.Equal(1f, symbol.localScale.x);

        symbol.SendMessage("OnBecameVisible");
        dot.SendMessage("OnBecameVisible");
        // The block and the body turned at 402 at 1 s and came back 0.25 s, to 401.5. The dot's
        // own 0.75 s takes it to y 1.5. The symbol's 0.75 s at 0.05 a second gives 1.0375.
        Host.Run(0.75f);
        Near(new Vector2(401.5f, 0), block.transform.position);
        Near(new Vector2(420, 1.5f), body.transform.position);
        Near(new Vector2(410, 1.5f), dot.transform.position);
        Assert.Equal(1.0375f, symbol.localScale.x, 2);
        // The block and the body were back at the start at 2 s and then went out again for 0.25 s,
        // to 0.5. The dot, seen for 1.75 s, turned at 1 s and has come 0.75 s back, to y 0.5. The
        // symbol peaked at 1.05 and shrank for 0.75 s to 1.0125.
        Host.Run(1f);
        Near(new Vector2(400.5f, 0), block.transform.position);
        Near(new Vector2(420, 0.5f), body.transform.position);
        Near(new Vector2(410, 0.5f), dot.transform.position);
        Assert.Equal(1.0125f, symbol.localScale.x, 2);

        symbol.SendMessage("OnBecameInvisible");
        dot.SendMessage("OnBecameInvisible");
        float scale = symbol.localScale.x;
        Vector2 seen = dot.transform.position;
        // Unseen, the symbol and the dot hold still, while the block, which doesn't depend on
        // being seen, reaches x 402 at 3 s.
        Host.Run(0.75f);
        Assert.Equal(scale, symbol.localScale.x);
        Assert.Equal(seen, (Vector2)dot.transform.position);
        Near(new Vector2(402, 0), block.transform.position);
    }

    [Fact]
    public void PendulumsSwingAndCirclesTurnByTransformOrBodyAndATimedCirclePauses()
    {
        EnterChapter();
        var swing = Motion("Swing", new Vector2(400, 0), ObjectSimpleMotions.Motions.PENDULUM_TR, 2, 0);
        var swingBody = Motion("SwingBody", new Vector2(402, 0), ObjectSimpleMotions.Motions.PENDULUM_PH, 2, 0, body: true);
        foreach (var pendulum in new[] { swing, swingBody })
        {
            pendulum.angle_start = -30;
            pendulum.angle_end = 30;
        }
        // The circles turn 90 degrees a second. The timed one turns for its 0.5 s timer, stands
        // for 0.5 s, and so on.
        var turn = Motion("Turn", new Vector2(404, 0), ObjectSimpleMotions.Motions.CIRCLE_TR, 90, 0);
        var turnBody = Motion("TurnBody", new Vector2(406, 0), ObjectSimpleMotions.Motions.CIRCLE_PH, 90, 0, body: true);
        var timed = Motion("Timed", new Vector2(408, 0), ObjectSimpleMotions.Motions.CIRCLE_TIME_OUT_PH, 90, 0.5f, body: true);
        On(swing, swingBody, turn, turnBody, timed);
        Func<Component, float> angle = c => Turn(0, c.transform.eulerAngles.z);
        for (int i = 0; i < 5; i++)
        {
            Host.Run(0.25f);
            // Each pendulum should sit at the -30..30 lerp by k = (sin(2t) + 1) / 2, with t =
            // Time.time, to within 1.5 degrees.
            float k = (Mathf.Sin(Time.time * 2) + 1) / 2;
            // The transform pendulum is compared with a quaternion lerp and the body one with a
            // plain angle lerp. Turn takes the difference modulo 360, so -30 read back as 330
            // still matches.
            Assert.InRange(Turn(Quaternion.Lerp(Quaternion.AngleAxis(-30, Vector3.forward), Quaternion.AngleAxis(30, Vector3.forward), k).eulerAngles.z, swing.transform.eulerAngles.z), -1.5f, 1.5f);
            Assert.InRange(Turn(Mathf.Lerp(-30, 30, k), swingBody.transform.eulerAngles.z), -1.5f, 1.5f);
        }
        Assert.InRange(angle(turn), 108, 117); // 90 degrees a second for 1.25 s
        Assert.InRange(angle(turnBody), 108, 117);
        Assert.InRange(angle(timed), 60, 70); // turning 90 degrees a second in 0..0.5 s and from 1 s, still between
        // By 1.6 s the timed circle has turned during 0..0.5 and 1..1.5, 45 + 45 = 90 degrees, and
        // it stands until 2 s. At 2.25 s it has added another 0.25 s, giving 112.5.
        Host.Run(0.35f);
        float still = angle(timed);
        Assert.InRange(still, 84, 92); // and still again from 1.5 s
        Host.Run(0.3f);
        Assert.Equal(still, angle(timed));
        Host.Run(0.35f);
        Assert.InRange(angle(timed), 105, 115);
    }

    // ---- c) lights

    [Fact]
    public void ATwinkleLightBlinksAndTouchedPullsTheHeroIntoItsWorldWithoutControlsUntilDeath()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(300, 0));
        // The white wall is 2 x 8 at (305, 0) and is listed as the light's platform. The light is
        // a 2 x 2 trigger around the held hero, with a child named Target 2 units to its right.
        var wall = Rect("Wall", Colour.WHITE, Kind.STATIC, new Vector2(305, 0), 2, 8);
        var light = Node("Twinkle", new Vector2(300, 0));
        light.SetActive(false);
        light.AddComponent<MeshRenderer>();
        var shape = light.AddComponent<PolygonCollider2D>();
        shape.points = new[] { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1) };
        shape.isTrigger = true;
        Node("Target", new Vector2(302, 0), light);
        var twinkle = light.AddComponent<TwinkleLight>();
        twinkle.color = Colour.BLACK;
        twinkle.lifetime = 1;
        twinkle.unseenTime = 0.5f;
        twinkle.magnetForceValue = -10;
        twinkle.platforms = new[] { wall };
        On(wall, twinkle);
        // With a lifetime of 1 and an unseenTime of 0.5, the light is hidden at 1.1 s and shown
        // again at 1.6 s.
        Host.Run(1.1f);
        Assert.False(Shown(shape));
        Host.Run(0.5f);
        Assert.True(Shown(shape));

        // Touched from the white world: the black world, a pull toward its target, no controls, no swaps,
        // its platforms passable, and it stops blinking.
        Touch(shape, hero);
        Assert.True(hero.InBlackWorld);
        // The pull is expected as a velocity along +x, toward Target, scaled by the fixed time
        // step.
        Assert.Equal(new Vector2(12 * Time.fixedDeltaTime, 0), hero.GetComponent<Rigidbody2D>().velocity);
        Assert.False(hero.inputFromPlayer);
        Assert.False(hero.canSwap);
        Assert.False(wall.GetComponent<EdgeCollider2D>().enabled);
        Host.Run(2f);
        Assert.True(Shown(shape));

        // Death gives all back and the light blinks again.
        hero.deathLengthMillisec = 10;
        // Touching Death gives back input, swapping and the wall's collider at once, and switches
        // the light off.
        Touch(GameObject.Find("Death").transform, hero);
        Assert.True(hero.inputFromPlayer);
        Assert.True(hero.canSwap);
        Assert.True(wall.GetComponent<EdgeCollider2D>().enabled);
        Assert.False(twinkle.isActive);
        // The test waits 20 ms of real time, past the 10 ms death length, before simulated time
        // runs on.
        Thread.Sleep(20);
        Host.Run(1.1f);
        // By 1.1 s later the hero is out of the black world, and the light is hidden as at the
        // start of its first cycle.
        Assert.False(hero.InBlackWorld);
        Assert.False(Shown(shape));

        // The light is forgotten after the first death, so the next one is counted too.
        Touch(GameObject.Find("Death").transform, hero);
        // The second touch of Death, with the light no longer held on to, brings the count to 2.
        Assert.Equal(2, DataManager.containedData.deathCount);
    }

    [Fact]
    public void ARayHoldsTheHeroForItsLifetimeInsideThenGoes()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(300, 0));
        // A 2 x 10 trigger zone surrounds the hero. The ray is a child 5 units up, with a lifetime
        // of 1 s.
        var zone = Zone("RayArea", new Vector2(300, 0), 2, 10);
        var ray = zone.AddComponent<RayOfLightAppearing>();
        ray.rayOfLight = Node("Ray", new Vector2(300, 5), zone);
        ray.rayLifeTime = 1;
        On(ray);
        Host.Run(2f); // its time runs only with the hero inside
        Assert.True(ray.rayOfLight.activeSelf);
        Touch(zone.transform, hero);
        Assert.False(hero.inputFromPlayer);
        Host.Run(0.9f);
        Assert.False(hero.inputFromPlayer);
        Assert.True(ray.rayOfLight.activeSelf);
        // At 0.9 s the hero was still held and the ray still on. By 1.1 s control is back, and the
        // ray, the zone's collider and the component are all off.
        Host.Run(0.2f);
        Assert.True(hero.inputFromPlayer);
        Assert.False(ray.rayOfLight.activeSelf);
        Assert.False(zone.GetComponent<Collider2D>().enabled);
        Assert.False(ray.enabled);
    }

    [Fact]
    public void LightParticlesFlyWhileSeenAndFreezeAtTheFinalSymbolWhenSetTo()
    {
        var hero = EnterChapter();
        var final = GameObject.Find("FinalSymbol");
        var particles = final.AddComponent<LightParticles>(); // as on the game's final symbols
        // Twelve pooled particles, each living 1 s, with one spawned every 0.1 s while seen.
        particles.particlesCount = 12;
        particles.lifeTime = 1;
        particles.frequency = 0.1f;
        particles.particleMaterial = new Material(Shader.Find("Particle"));
        var other = Node("Other", new Vector2(300, 0));
        other.SetActive(false);
        var kept = other.AddComponent<LightParticles>();
        kept.particlesCount = 12;
        kept.finalizeAtLevelFinish = false;
        On(kept);
        Host.Frame();
        Func<GameObject, Transform[]> live = go => Enumerable.Range(0, go.transform.childCount).Select(go.transform.GetChild).Where(t => t.gameObject.activeSelf).ToArray();
        Assert.Equal(12, final.transform.childCount); // the pool
        Host.Run(0.5f);
        Assert.Empty(live(final));

        final.SendMessage("OnBecameVisible");
        other.SendMessage("OnBecameVisible");
        // Seen for 0.5 s at one every 0.1 s gives about five; the 3..12 range allows for frame
        // timing.
        Host.Run(0.5f);
        Assert.InRange(live(final).Length, 3, 12);
        final.SendMessage("OnBecameInvisible");
        // 1.5 s unseen, longer than the 1 s lifetime, lets every spawned particle go out.
        Host.Run(1.5f);
        Assert.Empty(live(final));
        final.SendMessage("OnBecameVisible");
        Host.Run(0.5f);
        Assert.NotEmpty(live(final));
        final.SendMessage("OnBecameInvisible");
        Host.Run(0.8f);

        // The level's end: the hero takes the particles' colour and goes half their reach above the symbol;
        // the particles that went out since it was last seen come back at their size and all stay still.
        CollectFinalSymbol(hero);
        Assert.Equal(particles.particleMaterial, hero.visualBody.GetComponent<Renderer>().sharedMaterial);
        // 1.1 s after collection the hero sits half of maxActionRadius above the symbol. The
        // LightParticles component has been destroyed, which Unity's == null reports.
        Host.Run(1.1f);
        Near((Vector2)final.transform.position + Vector2.up * particles.maxActionRadius / 2, hero.transform.position, 0.01f);
        Assert.True(particles == null);
        var frozen = live(final);
        Assert.NotEmpty(frozen);
        // Each frozen particle's name holds its size as a number, so its x scale must equal the
        // parsed name.
        Assert.All(frozen, t => Assert.Equal(float.Parse(t.name), t.localScale.x));
        Host.Run(1f);
        // Another second changes no local position, so the frozen particles stay still.
        Assert.Equal(frozen.Select(t => t.localPosition), live(final).Select(t => t.localPosition));
        // kept has finalizeAtLevelFinish off, so it survives the level's end and keeps live
        // particles.
        Assert.True(kept != null);
        Assert.NotEmpty(live(other));

        // Out of sight and straight back: one run goes on spawning, not two. Switched off, each particle
        // goes back to the pool once.
        kept.lifeTime = 1;
        kept.frequency = 0.2f;
        other.SendMessage("OnBecameInvisible");
        other.SendMessage("OnBecameVisible");
        Host.Run(2.5f);
        Assert.InRange(live(other).Length, 1, 9); // one a 0.2 s for 1.2 s
        kept.enabled = false;
        Host.Run(1.5f);
        // After 1.5 s disabled, longer than the lifetime, the private stack is read by reflection.
        // It must hold exactly 12; a particle pushed twice would make it larger.
        Assert.Equal(12, ((Stack<Transform>)typeof(LightParticles).GetField("particles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kept)).Count);
    }

    [Fact]
    public void SeenLightsPulseAndSwitchTheirParticlesAndAnimators()
    {
        EnterChapter();
        var glow = Node("Glow", new Vector2(300, 0));
        glow.SetActive(false);
        var pulse = glow.AddComponent<LightVisibleEffect>();
        // With speed 1 and a timer of 0.5, the scale grows from 1 by about 1 a second and resets
        // every 0.5 s. So 0.25 s gives about 1.25, and 0.55 s about 1.05.
        pulse.speed = 1;
        pulse.timer = 0.5f;
        var sparks = Node("Sparks", new Vector2(310, 0));
        var renderer = sparks.AddComponent<ParticleRenderer>();
        sparks.AddComponent<ParticleAppear>();
        var flowers = Node("Flowers", new Vector2(320, 0));
        flowers.AddComponent<BecameVisble>();
        var animator = Node("Flower", new Vector2(320, 1), flowers).AddComponent<Animator>();
        On(pulse);
        Host.Run(0.25f);
        Assert.InRange(glow.transform.localScale.x, 1.2f, 1.26f); // grows about 1 a second
        Host.Run(0.3f);
        Assert.InRange(glow.transform.localScale.x, 1f, 1.06f); // and snaps back every 0.5 s

        sparks.SendMessage("OnBecameInvisible");
        flowers.SendMessage("OnBecameInvisible");
        // Once unseen, the sparks' ParticleRenderer and the Animators under the BecameVisble
        // object are off after a frame.
        Host.Frame();
        Assert.False(renderer.enabled);
        Assert.False(animator.enabled);
        // An Animator added while the group is unseen is still switched by later visibility
        // messages, like the earlier ones.
        var late = Node("Late", new Vector2(320, 2), flowers).AddComponent<Animator>();
        sparks.transform.position = (Vector2)Camera.main.transform.position; // back in view: a disabled renderer gets no OnBecameVisible
        Host.Frame();
        flowers.SendMessage("OnBecameVisible");
        Assert.True(renderer.enabled);
        Assert.True(animator.enabled && late.enabled);
        flowers.SendMessage("OnBecameInvisible");
        Assert.False(late.enabled);
    }

    // ---- d) recolour zones

    /// <summary>The indicator's rings (large, small, bubble): their scales and the colour of the large one.</summary>
    static (float large, float small, float bubble, Color ring) Rings(GameObject zone)
    {
        var place = zone.transform.Find("Recolor Indicator");
        return (place.GetChild(0).localScale.x, place.GetChild(1).localScale.x, place.GetChild(2).localScale.x,
            place.GetChild(0).GetComponent<Renderer>().sharedMaterial.color);
    }

    /// <summary>Whether the zone's platforms, the camera's background and the hero's world are swapped.</summary>
    static void Recoloured(bool swapped, Character hero, Platform black, Platform white)
    {
        Assert.Equal(swapped ? Colour.WHITE : Colour.BLACK, black.color);
        Assert.Equal(swapped ? Color.white : Color.black, black.GetComponent<Renderer>().sharedMaterial.color);
        if (white != null) Assert.Equal(swapped ? Colour.BLACK : Colour.WHITE, white.color);
        Assert.Equal(swapped ? Color.black : Color.white, hero.mainCamera.GetComponent<Camera>().backgroundColor);
        Assert.Equal(swapped, hero.InBlackWorld);
    }

    [Fact]
    public void ARecolorZoneSwapsColoursAndWorldInTurnWhileTheHeroStaysAndRestoresThemOnExit()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(300, 0));
        var black = Rect("Under", Colour.BLACK, Kind.STATIC, new Vector2(300, -5), 10, 4);
        var white = Rect("Over", Colour.WHITE, Kind.STATIC, new Vector2(300, 5), 10, 4);
        // A 10 x 6 zone sits between two 10 x 4 platforms, black below and white above. Colours
        // last 1 s normal and 0.5 s inverted.
        var zone = Zone("RecolorZone", new Vector2(300, 0), 10, 6);
        var area = zone.AddComponent<RecolorArea>();
        area.platforms = new[] { black, white };
        area.normalColorTime = 1;
        area.inverseColorTime = 0.5f;
        On(black, white, area);
        Host.Frame();
        // The indicator starts closed: large ring 0.3, small ring 0.2, empty bubble.
        Assert.Equal((0.3f, 0.2f, 0f), (Rings(zone).large, Rings(zone).small, Rings(zone).bubble));

        // Inside, the rings open and the bubble fills for the normal time, then all is swapped and the
        // bubble fills again in the other colour for the inverse time, and so on.
        Touch(zone.transform, hero);
        // Halfway through the 1 s normal time, the rings are fully open (1 and 0.9), the large one
        // is black and the bubble is about half full. Nothing is swapped yet.
        Host.Run(0.5f);
        var rings = Rings(zone);
        Assert.Equal((1f, 0.9f, Color.black), (rings.large, rings.small, rings.ring));
        Assert.InRange(rings.bubble, 0.45f, 0.55f);
        Recoloured(false, hero, black, white);
        // At 1.1 s the swap from 1 s has happened. The bubble, refilling over the 0.5 s inverse
        // time, is about 0.1 / 0.5 = 0.2 full and white.
        Host.Run(0.6f);
        Recoloured(true, hero, black, white);
        Assert.Equal(Color.white, Rings(zone).ring);
        Assert.InRange(Rings(zone).bubble, 0.1f, 0.3f);
        // At 1.6 s the inverse period (1..1.5) is over and the colours are back. At 2.6 s the next
        // normal second (1.5..2.5) has swapped them again.
        Host.Run(0.5f);
        Recoloured(false, hero, black, white);
        Host.Run(1f);
        Recoloured(true, hero, black, white);

        // Leaving swapped puts all back and the chain stops.
        Touch(zone.transform, hero, "OnTriggerExit2D");
        // Leaving restores everything at once. Two seconds later, longer than either period,
        // nothing has swapped, and the indicator has closed with its small ring at 0.18.
        Recoloured(false, hero, black, white);
        Host.Run(2f);
        Recoloured(false, hero, black, white);
        Assert.Equal((0.3f, 0.18f, 0f), (Rings(zone).large, Rings(zone).small, Rings(zone).bubble));
    }

    [Fact]
    public void ARecolorZoneResetsOnRespawnAndPastItsSwitcherTheColoursStayOnExit()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(300, 0));
        var black = Rect("Under", Colour.BLACK, Kind.STATIC, new Vector2(300, -5), 10, 4);
        var zone = Zone("RecolorZone", new Vector2(300, 0), 10, 6);
        var area = zone.AddComponent<RecolorArea>();
        area.platforms = new[] { black };
        area.normalColorTime = 1;
        area.inverseColorTime = 1;
        // The switcher is a 1 x 6 trigger at (304, 0), inside the zone's right part. Both periods
        // are 1 s, so 1.1 s inside means swapped.
        var switcher = Zone("Switcher", new Vector2(304, 0), 1, 6).AddComponent<OnTriggerExitRecolorSwitcher>();
        switcher.recolorArea = area;
        On(black, area, switcher);
        Host.Frame();
        Touch(zone.transform, hero);
        Host.Run(1.1f);
        Recoloured(true, hero, black, null);

        hero.deathLengthMillisec = 10;
        // Death with a 10 ms length. After 20 ms of real time and 0.1 s the zone is reset. 1.5 s
        // later, past the 1 s period, it still hasn't swapped and the bubble is empty.
        Touch(GameObject.Find("Death").transform, hero);
        Thread.Sleep(20);
        Host.Run(0.1f);
        Recoloured(false, hero, black, null);
        Host.Run(1.5f);
        Recoloured(false, hero, black, null);
        Assert.Equal(0f, Rings(zone).bubble);

        Hold(hero, new Vector2(300, 0));
        Touch(zone.transform, hero);
        Host.Run(1.1f);
        Recoloured(true, hero, black, null);
        // The hero crosses the switcher before leaving the zone. 1.5 s after the exit the colours
        // are still swapped, whereas a plain exit restores them at once.
        Touch(switcher, hero);
        Touch(zone.transform, hero, "OnTriggerExit2D");
        Host.Run(1.5f);
        Recoloured(true, hero, black, null);
    }

    // ---- e) streaming and reveal

    [Fact]
    public void StreamedPartsAndScenesFollowTheHeroAndAGroupShowsOnlyWhileItIsInside()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(500, 0));
        // Sections are 4 x 10 triggers. The first starts active with two parts; the second has one
        // part and names the first as its previous section.
        var first = Zone("Section1", new Vector2(500, 0), 4, 10).AddComponent<LoadSystem>();
        first.active = true;
        first.parts = new[] { Node("Part1a", new Vector2(500, 5)), Node("Part1b", new Vector2(500, -5)) };
        var second = Zone("Section2", new Vector2(510, 0), 4, 10).AddComponent<LoadSystem>();
        second.parts = new[] { Node("Part2", new Vector2(510, 5)) };
        second.previousParts = first;

        // Each registered builder creates one named object, which Find then looks for once that
        // scene is loaded.
        Host.RegisterScene("Level part 1", () => new GameObject("Part 1 art"));
        Host.RegisterScene("Level part 3", () => new GameObject("Part 3 art"));
        var loader = Node("Loader", new Vector2(520, 0));
        loader.SetActive(false);
        var scenes = loader.AddComponent<SceneLoader>();
        scenes.previousScene = "Level part 1";
        scenes.nextScene = "Level part 3";
        // There are two SceneLoader triggers: Back at x 518 and On at x 522, both children of the
        // loader and tagged SceneLoader.
        scenes.triggers = new[] { -2, 2 }.Select(x =>
        {
            var trigger = Node(x < 0 ? "Back" : "On", new Vector2(520 + x, 0), loader);
            trigger.AddComponent<BoxCollider2D>().isTrigger = true;
            trigger.tag = "SceneLoader";
            return trigger.transform;
        }).ToArray();

        var group = Zone("Group", new Vector2(530, 0), 4, 10);
        var stars = new[] { Node("Star1", new Vector2(530, 3), group), Node("Star2", new Vector2(530, -3), group) };
        group.AddComponent<Group>();
        On(first, second, scenes, group.transform);
        Host.Frame();
        Assert.True(first.parts.All(p => p.activeSelf));
        Assert.False(second.parts[0].activeSelf);
        Assert.Equal("Group", group.tag);
        Assert.DoesNotContain(stars, s => s.activeSelf);

        // Entering the second section shows its part and hides every part of the previous one.
        Touch(second, hero);
        Assert.True(second.parts[0].activeSelf);
        Assert.DoesNotContain(first.parts, p => p.activeSelf);

        // On loads the next scene, with the previous one not loaded. Back then swaps them, and On
        // swaps them again, each after a frame.
        Touch(scenes.triggers[1], hero);
        Host.Frame();
        Assert.NotNull(GameObject.Find("Part 3 art"));
        Assert.False(SceneManager.GetSceneByName("Level part 1").IsValid());
        Touch(scenes.triggers[0], hero);
        Host.Frame();
        Assert.NotNull(GameObject.Find("Part 1 art"));
        Assert.Null(GameObject.Find("Part 3 art"));
        Touch(scenes.triggers[1], hero);
        Host.Frame();
        Assert.NotNull(GameObject.Find("Part 3 art"));
        Assert.Null(GameObject.Find("Part 1 art"));

        // The group shows its stars only while the hero is inside.
        Touch(group.transform, hero);
        Assert.All(stars, s => Assert.True(s.activeSelf));
        Touch(group.transform, hero, "OnTriggerExit2D");
        Assert.DoesNotContain(stars, s => s.activeSelf);
    }

    [Fact]
    public void AtTheFinalSymbolMotionsGoBackAndStopAndAGroupShowsItsChildrenFrozen()
    {
        var hero = EnterChapter();
        var block = Motion("Block", new Vector2(400, 0), ObjectSimpleMotions.Motions.HORIZONTAL_TR, 2, 1);
        var group = Zone("Group", new Vector2(420, 0), 4, 10);
        // A dynamic body with no gravity sits inside the group and moves along x at 2 a second. A
        // step platform and an Animator are the group's other children.
        var swinging = Motion("Swinging", new Vector2(420, 3), ObjectSimpleMotions.Motions.HORIZONTAL_PH, 2, 1, body: true);
        swinging.transform.SetParent(group.transform);
        var body = swinging.GetComponent<Rigidbody2D>();
        body.isKinematic = false;
        body.gravityScale = 0;
        var step = Rect("Step", Colour.BLACK, Kind.STATIC, new Vector2(420, -3), 2, 1, group);
        var flower = Node("Flower", new Vector2(420, 0), group).AddComponent<Animator>();
        group.AddComponent<Group>();
        // The children are switched on before the group, so all are active in the hierarchy the
        // moment the group wakes.
        On(swinging, step);
        On(block, group.transform);
        Touch(group.transform, hero);
        Host.Run(0.5f);
        // Half a second at 2 a second takes the body past x 420.5.
        Assert.True(swinging.transform.position.x > 420.5f);

        Touch(group.transform, hero, "OnTriggerExit2D");
        Assert.False(swinging.gameObject.activeSelf);
        // At the final symbol the block is back at its start and off. The group's children are
        // shown again but frozen at their start, the body made kinematic. The step's platform and
        // collider, the animator, the group itself and the chapter's Black_1 platform are all off.
        CollectFinalSymbol(hero);
        Near(new Vector2(400, 0), block.transform.position, 0.001f);
        Assert.False(block.enabled);
        Assert.True(swinging.gameObject.activeSelf && step.gameObject.activeSelf && flower.gameObject.activeSelf);
        Assert.False(swinging.enabled);
        Near(new Vector2(420, 3), swinging.transform.position, 0.001f);
        Assert.True(body.isKinematic);
        Assert.False(step.enabled || step.GetComponent<Collider2D>().enabled);
        Assert.False(flower.enabled);
        Assert.False(group.GetComponent<Collider2D>().enabled || group.GetComponent<Group>().enabled);
        Assert.False(GameObject.Find("Platforms/Black_1").GetComponent<Platform>().enabled);
        // Half a second more moves nothing, and the group's children stay shown.
        Host.Run(0.5f);
        Near(new Vector2(400, 0), block.transform.position, 0.001f);
        Assert.True(swinging.gameObject.activeSelf);
    }

    [Fact]
    public void TriggersLetTheHeroMeetTheirCollidersAndStartTheirAnimationsInTurn()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(700, 0));
        var heroCollider = hero.GetComponent<Collider2D>();
        // Two 1 x 8 walls stand at x 705 and 710, right of the held hero.
        var walls = new[] { 705, 710 }.Select(x => Rect("Wall" + x, Colour.BLACK, Kind.STATIC, new Vector2(x, 0), 1, 8).GetComponent<EdgeCollider2D>()).ToArray();
        var switcher = Zone("ColliderSwitch", new Vector2(700, 0), 4, 10).AddComponent<ColliderEnableSwitcher>();
        switcher.colliders = walls;
        switcher.ignoreCollider = heroCollider;
        On(walls);
        On(switcher);
        // After a frame the switcher has turned both walls off and made them ignore the hero's
        // collider. Entry undoes both, and exit restores them.
        Host.Frame();
        Assert.All(walls, w => Assert.True(!w.enabled && Physics2D.GetIgnoreCollision(w, heroCollider)));
        Touch(switcher, hero);
        Assert.All(walls, w => Assert.True(w.enabled && !Physics2D.GetIgnoreCollision(w, heroCollider)));
        Touch(switcher, hero, "OnTriggerExit2D");
        Assert.All(walls, w => Assert.True(!w.enabled && Physics2D.GetIgnoreCollision(w, heroCollider)));

        // One animation opens after 0.5 s and plays again 1 s after each end; another loops at once.
        var stage = Zone("AnimationTrigger", new Vector2(720, 0), 4, 10);
        Func<string, int, SVGFrameAnimator.LoopType, SVGFrameAnimator> animator = (name, fps, loop) =>
        {
            var go = Node(name, new Vector2(720, 3), stage);
            go.AddComponent<SVGRenderer>();
            var a = go.AddComponent<SVGFrameAnimator>();
            a.frames = Enumerable.Range(0, 6).Select(i => Scenes.Svg(name + "_" + i)).ToArray();
            a.framesPerSecond = fps;
            a.loopType = loop;
            return a;
        };
        // Opening plays 6 frames at 12 a second, 0.5 s, then stops on its last frame. Looping
        // plays 6 frames at 6 a second and repeats.
        var opening = animator("Opening", 12, SVGFrameAnimator.LoopType.STOP_AT_LAST_FRAME);
        var looping = animator("Looping", 6, SVGFrameAnimator.LoopType.LOOP);
        var trigger = stage.AddComponent<AnimationTrigger>();
        trigger.animations = new[]
        {
            new AnimationTrigger.SingleAnimation { animator = opening, delayBeforeStartPlaying = 0.5f, delayAfterOneLoop = 1 },
            new AnimationTrigger.SingleAnimation { animator = looping },
        };
        On(trigger);
        Host.Run(0.5f);
        Assert.False(opening.IsPlaying || looping.IsPlaying);
        // Nothing plays before the hero enters. After entry, looping starts at once and opening
        // only after its 0.5 s delay: off at 0.25 s, on at 0.75 s, done at 1.25 s on frame 5.
        Touch(stage.transform, hero);
        Host.Run(0.25f);
        Assert.True(looping.IsPlaying);
        Assert.False(opening.IsPlaying);
        Host.Run(0.5f);
        Assert.True(opening.IsPlaying);
        Host.Run(0.5f); // played its 6 frames in 0.5 s
        Assert.False(opening.IsPlaying);
        Assert.Equal(5, opening.currentFrame);
        // Its replay starts 1 s after that end, near 2.0 s after entry, so at 2.25 s it plays
        // again on a frame between 1 and 4.
        Host.Run(1f);
        Assert.True(opening.IsPlaying);
        Assert.InRange(opening.currentFrame, 1, 4);
        // The exit stops both. A play started by hand from frame 5 ends at once, and no replay
        // follows within 2 s.
        Touch(stage.transform, hero, "OnTriggerExit2D");
        Assert.False(opening.IsPlaying || looping.IsPlaying);
        opening.GoToFrame(5);
        opening.Play(); // ends at once; no replay once the hero has left
        Host.Run(2f);
        Assert.False(opening.IsPlaying);
        Assert.Equal(5, opening.currentFrame);

        // A second collider of the hero enters before the first leaves: one exit still ends the replays.
        Touch(stage.transform, hero);
        Touch(stage.transform, hero);
        Touch(stage.transform, hero, "OnTriggerExit2D");
        // Opening is still on frame 5, so this play ends at once. 1.25 s passes the 1 s delay, and
        // it must not have restarted.
        opening.Play();
        Host.Run(1.25f);
        Assert.False(opening.IsPlaying);
    }

    [Fact]
    public void SpriteAnimationsPlayByTheirLoopTypeAndADefaultOneStaysOnItsLastFrame()
    {
        EnterChapter();
        // Four meshes named f0 to f3 are shared by three animations at 10 frames a second, 0.1 s
        // per frame.
        var frames = Enumerable.Range(0, 4).Select(i => new Mesh { name = "f" + i }).ToList();
        var animations = new[] { SpriteAnimation.LoopType.DEFAULT, SpriteAnimation.LoopType.LOOP, SpriteAnimation.LoopType.PING_PONG }.Select(loop =>
        {
            var go = Node(loop.ToString(), new Vector2(800, 0));
            go.SetActive(false);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            var animation = go.AddComponent<SpriteAnimation>();
            animation.framesPerSecond = 10;
            animation.loopType = loop;
            animation.SetFrames(frames);
            return animation;
        }).ToArray();
        int pauses = 0;
        animations[0].PauseEvent += () => pauses++;
        On(animations);
        // Half a frame runs first, so each of the ten samples, 0.1 s apart, falls mid-frame.
        Host.Run(0.05f);
        var shown = animations.Select(a => new List<string>()).ToArray();
        for (int step = 0; step < 10; step++)
        {
            for (int i = 0; i < 3; i++) shown[i].Add(animations[i].GetComponent<MeshFilter>().sharedMesh.name);
            Host.Run(0.1f);
        }
        // DEFAULT stops on f3, LOOP wraps to f0, and PING_PONG shows each end twice as it turns:
        // f3 f3, then f0 f0.
        Assert.Equal("f0 f1 f2 f3 f3 f3 f3 f3 f3 f3", string.Join(" ", shown[0]));
        Assert.Equal("f0 f1 f2 f3 f0 f1 f2 f3 f0 f1", string.Join(" ", shown[1]));
        Assert.Equal("f0 f1 f2 f3 f3 f2 f1 f0 f0 f1", string.Join(" ", shown[2]));

        // Stopped at its end it keeps a frame it has: shown again, or played again to the same end.
        var ended = animations[0];
        Assert.False(ended.IsPlaying);
        // Stopping at its end raised PauseEvent once.
        Assert.Equal(1, pauses);
        Assert.Equal(3, ended.currentFrame);
        ended.Refresh();
        Assert.Equal("f3", ended.GetComponent<MeshFilter>().sharedMesh.name);
        // Played again from frame 3, it reaches its end within 0.2 s, raising PauseEvent a second
        // time and staying on f3.
        ended.Play();
        Host.Run(0.2f);
        Assert.Equal(2, pauses);
        Assert.Equal("f3", ended.GetComponent<MeshFilter>().sharedMesh.name);
        // Given fewer frames than the one it is on, it goes back to the first.
        ended.SetFrames(frames.Take(2).ToList());
        ended.Refresh();
        Assert.Equal("f0", ended.GetComponent<MeshFilter>().sharedMesh.name);
        ended.Stop();
        Assert.Equal("f0", ended.GetComponent<MeshFilter>().sharedMesh.name);
    }

    [Fact]
    public void TheFluidEffectSwellsOnASwapButNotInItsDisabledAreaAndItsSwitchGivesPlatformsDistanceMeshes()
    {
        var hero = EnterChapter();
        Hold(hero, new Vector2(600, 0));
        // The post-processing component goes on the hero's camera with the hero's fluid material
        // and is left off.
        var post = hero.mainCamera.gameObject.AddComponent<FluidEffectPostProcessing>();
        post.mat = hero.fluidEffectPostProcessingMaterial;
        post.enabled = false;
        // A 4 x 4 trigger tagged DisableFluidEffectArea sits around the held hero, active at once.
        var area = Zone("NoFluid", new Vector2(600, 0), 4, 4, "DisableFluidEffectArea");
        area.SetActive(true);
        Func<float> fluid = () => hero.fluidEffectPostProcessingMaterial.GetFloat("_FluidThreshold");
        // Space makes the hero ready to swap and raises the material's _FluidThreshold above 0.
        Host.KeyDown(KeyCode.Space);
        Host.Run(0.1f);
        Assert.Equal(Character.State.CAN_SWAP, hero.CharacterState);
        Assert.True(fluid() > 0);
        // Inside the area the threshold is 0 after a frame and stays 0 for 0.2 s. 0.1 s after
        // leaving, it is above 0 again.
        Touch(area.transform, hero);
        Host.Frame();
        Assert.Equal(0f, fluid());
        Host.Run(0.2f);
        Assert.Equal(0f, fluid());
        Touch(area.transform, hero, "OnTriggerExit2D");
        Host.Run(0.1f);
        Assert.True(fluid() > 0);

        // Switched on, the walkable platforms get distance meshes and the post-processing runs; off, both go.
        var block = GameObject.Find("Platforms/Black_1").transform;
        var spike = GameObject.Find("Platforms/Death_1").transform;
        // Setting enableFluidEffect acts at once, without a frame. The post-processing turns on
        // and Black_1 gets a distance_mesh child with triangles, while Death_1 gets none. Setting
        // it false removes both.
        hero.enableFluidEffect = true;
        Assert.True(post.enabled);
        Assert.NotNull(block.Find("distance_mesh"));
        Assert.NotEmpty(block.Find("distance_mesh").GetComponent<MeshFilter>().sharedMesh.triangles);
        Assert.Null(spike.Find("distance_mesh"));
        hero.enableFluidEffect = false;
        Assert.False(post.enabled);
        Assert.Null(block.Find("distance_mesh"));
    }
}
