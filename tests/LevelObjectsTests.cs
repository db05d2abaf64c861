// Issue 9: level objects in a chapter (moving platforms, motions, lights, recolour zones, streaming),
// each on a small scene built beside the real hero of "Chapter 1.2".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SVGImporter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Colour = Materia.Colour;
using Kind = Platform.PlatformType;

public class LevelObjectsTests
{
    /// <summary>A later launch, then "Chapter 1.2" played from the menu until the intro hands over control.
    /// With contacts false the chapter's contact solver is switched off, so messages go by hand.</summary>
    static Character EnterChapter(bool contacts = false)
    {
        World.LaunchLater();
        MobileMenu.Instance.Play(0, 1, false, true);
        Host.Run(3f);
        Assert.True(Character.Instance.inputFromPlayer);
        if (!contacts) GameObject.Find("Contacts").SetActive(false);
        return Character.Instance;
    }

    static GameObject Node(string name, Vector2 position, GameObject parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        go.transform.position = position;
        return go;
    }

    /// <summary>A platform: a closed edge outline of the w x h rectangle centred on the object, as the chapter's.</summary>
    static Platform Rect(string name, Colour colour, Kind type, Vector2 centre, float w, float h, GameObject parent = null)
    {
        var go = Node(name, centre, parent);
        go.SetActive(false);
        w /= 2; h /= 2;
        go.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-w, -h), new Vector2(-w, h), new Vector2(w, h), new Vector2(w, -h), new Vector2(-w, -h) };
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
        Vector2 from = start;
        foreach (var end in ends)
        {
            var curve = new AnimationPath.PathCurve(AnimationPath.CurveType.BEZIER) { time = time };
            curve.curve.transform.SetParent(path.transform);
            for (int i = 0; i < 3; i++) curve.points[i].transform.position = Vector2.Lerp(from, end, (i + 1) / 3f);
            path.animationPath.Add(curve);
            from = end;
        }
        return path;
    }

    static string Pts(EdgeCollider2D e) => string.Join(" ", e.points.Select(p => $"({p.x:0.##},{p.y:0.##})"));

    [Fact]
    public void Explore()
    {
        var hero = EnterChapter();
        var bas = Rect("Base", Colour.BLACK, Kind.STATIC, new Vector2(200, 0), 4, 4);
        var slider = Rect("Slider", Colour.WHITE, Kind.MOVING, new Vector2(194, 0), 2, 2);
        slider.animationPath = Path(new Vector2(194, 0), WrapMode.PingPong, 2, new Vector2(200, 0), new Vector2(206, 0));
        slider.other = bas.GetComponent<EdgeCollider2D>();
        bas.GetComponent<EdgeCollider2D>().points = new[] { new Vector2(-2, 0), new Vector2(-2, 2), new Vector2(2, 2), new Vector2(2, -2), new Vector2(-2, -2), new Vector2(-2, 0) };
        slider.GetComponent<EdgeCollider2D>().points = new[] { new Vector2(1, 0), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 0) };
        bas.gameObject.SetActive(true);
        slider.gameObject.SetActive(true);
        for (int i = 0; i < 36; i++)
        {
            Console.WriteLine($"{Time.time:0.000} x {slider.transform.position.x:0.00} conn {slider.connectedWithOtherPlatform}/{bas.connectedWithOtherPlatform} inside {slider.insideOtherPlatform} S {Pts(slider.GetComponent<EdgeCollider2D>())} B {Pts(bas.GetComponent<EdgeCollider2D>())}");
            Host.Run(0.125f);
        }
    }
}
