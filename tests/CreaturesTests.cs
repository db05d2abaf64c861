using System;
using System.Diagnostics;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CreaturesTests
{
    readonly ITestOutputHelper output;
    public CreaturesTests(ITestOutputHelper output) { this.output = output; }

    static Character Enter(int chapter, Action<Character> add = null)
    {
        World.LaunchLater(() => DataManager.containedData.controls = (int)Settings.ControlType.NONE, 3.5f);
        string name = "Chapter 1." + (chapter + 1);
        Host.RegisterScene(name, () =>
        {
            ChapterScene.Build(0, chapter);
            if (add != null) add(GameObject.Find("Character").GetComponent<Character>());
        });
        MobileMenu.Instance.Play(0, chapter, false, true);
        Host.Frame();
        return Character.Instance;
    }

    [Fact]
    public void Explore()
    {
        var sw = Stopwatch.StartNew();
        var hero = Enter(0);
        output.WriteLine("enter " + sw.ElapsedMilliseconds);
        var pimpa = hero.pimpa;
        var skin = pimpa.GetComponent<SkinnedMeshRenderer>();
        for (int i = 0; i < 40; i++)
        {
            output.WriteLine($"{Time.time:F2} {pimpa.PimpaState} {skin?.sharedMesh?.name} {skin?.enabled} input {hero.inputFromPlayer} angle {pimpa.angle:F1}");
            Host.Run(0.1f);
        }
        output.WriteLine("end " + sw.ElapsedMilliseconds);
    }
}
