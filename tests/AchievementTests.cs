/*
 * Checks achievements against the Social stub's host-side records. The GameCenterTab shows its
 * messages and button according to Social.localUser.authenticated. Opening the tab signs in first
 * when needed and counts one achievements UI. GameCenterArchievements.ReportAchievement reports
 * each mapped key once. The first test expects a signed-in user after World.LaunchLater, the
 * second a signed-out one after World.Launch. The checks that achievementsUIShown is 1 and that
 * reportedIds is empty hold only if each test starts with those records cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AchievementTests
{
    /// <summary>
    /// ReportProgress should receive this id for the Izenhard spot; the third test expects the same
    /// id for the IZENHARD key.
    /// </summary>
    const string IzenhardId = "YOUR_ACHIEVEMENT_ID_IZENHARD";

    [Fact]
    public void TheIzenhardSpotEarnsItOnceAndTheTabOpensTheAchievements()
    {
        World.LaunchLater();
        ToolsWorld.Click("Canvas/Menu/MainMenu/SettingsButton");
        ToolsWorld.Click("Canvas/Menu/Settings/Tabs/GameCenterTab");
        Host.Frame();
        var tab = Object.FindObjectOfType<GameCenterTab>();
        Assert.True(tab.authentificatedMessage.activeSelf);
        Assert.True(tab.openGameCenterButton.activeSelf);
        Assert.False(tab.notAuthentificatedMessage.activeSelf);
        tab.openGameCenterButton.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, Social.achievementsUIShown);

        ToolsWorld.Click("Canvas/Menu/Settings/Back");
        ToolsWorld.EnterChapter();
        var spot = GameObject.Find("Izenhard");
        // A checkpoint's collider entering the spot reports nothing; only the hero's collider
        // counts.
        spot.SendMessage("OnTriggerEnter2D", GameObject.Find("CheckpointManager/Checkpoint1").GetComponent<Collider2D>());
        Assert.Empty(Social.reportedIds);
        spot.SendMessage("OnTriggerEnter2D", Character.Instance.GetComponent<Collider2D>());
        // A second entry by the hero still leaves a single report, so the id is sent once.
        spot.SendMessage("OnTriggerEnter2D", Character.Instance.GetComponent<Collider2D>());
        Assert.Equal(new[] { IzenhardId }, Social.reportedIds);
    }

    [Fact]
    public void SignedOutTheTabSaysSoAndOpeningSignsInFirst()
    {
        World.Launch();
        Assert.False(Social.localUser.authenticated);
        Settings.Instance.buttons[1].GetComponent<Button>().onClick.Invoke();
        Host.Frame();
        var tab = Object.FindObjectOfType<GameCenterTab>();
        Assert.False(tab.authentificatedMessage.activeSelf);
        Assert.False(tab.openGameCenterButton.activeSelf);
        Assert.True(tab.notAuthentificatedMessage.activeSelf);

        tab.ShowGameCenter();
        Assert.True(Social.localUser.authenticated);
        Assert.Equal(1, Social.achievementsUIShown);
        Assert.True(tab.authentificatedMessage.activeSelf);
        Assert.True(tab.openGameCenterButton.activeSelf);
        Assert.False(tab.notAuthentificatedMessage.activeSelf);
    }

    [Fact]
    public void AnUnmappedKeyIsNotReportedAndEachKeyIsReportedOnce()
    {
        World.Launch();
        // A key with no id mapped adds nothing to reportedIds.
        GameCenterArchievements.ReportAchievement("no_such_achievement");
        Assert.Empty(Social.reportedIds);

        GameCenterArchievements.ReportAchievement(GameCenterArchievements.FACEPALM);
        GameCenterArchievements.ReportAchievement(GameCenterArchievements.IZENHARD);
        // FACEPALM is not reported again, so the list keeps the first two ids in their order.
        GameCenterArchievements.ReportAchievement(GameCenterArchievements.FACEPALM);
        Assert.Equal(new[] { "YOUR_ACHIEVEMENT_ID_FACEPALM", IzenhardId }, Social.reportedIds);
    }
}
