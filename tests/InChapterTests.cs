// Issue 7: in a chapter of the example's scene (example/ChapterScene.cs): move, swap worlds, die and
// respawn, checkpoints, collect, finish, camera.
using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class InChapterTests
{
    readonly ITestOutputHelper output;
    public InChapterTests(ITestOutputHelper output) { this.output = output; }

    /// <summary>A later launch, then the chapter played from the menu until its intro hands over control.</summary>
    public static Character Enter(int level, int chapter, Action edit = null)
    {
        World.LaunchLater(edit);
        MobileMenu.Instance.Play(level, chapter, false, true);
        Host.Run(2f);
        Assert.True(Character.Instance.inputFromPlayer);
        return Character.Instance;
    }

    [Fact] public void Explore2() => Explore();
    [Fact] public void Explore()
    {
        var sw = Stopwatch.StartNew();
        var hero = Enter(0, 1);
        output.WriteLine("enter " + sw.ElapsedMilliseconds + " pos " + hero.transform.position);
        Host.KeyDown(KeyCode.Space);
        Host.Frame();
        output.WriteLine("state " + hero.CharacterState);
        for (int i = 0; i < 10; i++) { Host.Run(0.05f); output.WriteLine(hero.transform.position + " black " + hero.InBlackWorld + " " + hero.CharacterState+ " g " + hero.rigidbody.gravityScale); }
        output.WriteLine("t " + sw.ElapsedMilliseconds);
    }
}
