/*
 * Drives the app from start-up and checks three outcomes: a first launch that goes from the logo
 * video to the choice of controls, a later launch with saved data that opens on the main menu, and
 * the localized menu texts. Each test builds its world with World, advances simulated time with
 * Host, and reads state from the game's singletons.
 */
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void FirstLaunchGoesFromTheLogoToTheChoiceOfControls()
    {
        World.Fresh();
        Scenes.Launch();
        Assert.False(Game.Instance.menuCanvas.enabled);
        // After 1 s the logo video plays in its loaded scene. Five seconds more end both and show
        // the controls choice on black, with Play Games still off.
        Host.Run(1f);
        Assert.NotNull(VideoManager.Active);
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(Scenes.LogoScene).IsValid());

        Host.Run(5f);
        Assert.Null(VideoManager.Active);
        Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName(Scenes.LogoScene).IsValid());
        Assert.True(Game.Instance.menuCanvas.enabled);
        Assert.True(MobileMenu.Instance.isShowingSelectControlScreen);
        Assert.Equal(Color.black, MobileMenu.Instance.backgroundUI.GetComponent<Image>().color);
        Assert.False(MobileMenu.Instance.mainMenuSection.activeSelf);
        Assert.False(PlayGamesPlatform.Activated);
    }

    [Fact]
    public void LaterLaunchShowsTheMainMenuOnTheSavedLevel()
    {
        // The callback sets a saved level of 3 and a music volume of 0.25. The menu is then
        // expected to select level 3 and play its music at that volume.
        World.LaunchLater(() =>
        {
            DataManager.containedData.maxAvailableLevel = 3;
            DataManager.containedData.musicVolume = 0.25f;
        });

        Assert.True(MobileMenu.Instance.mainMenuSection.activeSelf);
        Assert.False(MobileMenu.Instance.isShowingSelectControlScreen);
        Assert.Equal(3, Spiral.Instance.GetSelectedLevelIndex());
        Assert.Equal("music_main_menu", SoundManager.Instance.CurrentTrack);
        Assert.Equal(0.25f, SoundManager.Instance.musicSource.volume);
        Assert.True(PlayGamesPlatform.Activated);
        Assert.True(Social.localUser.authenticated);
    }

    [Fact]
    public void MenuTextsShowTheirValuesAndAMissingKeyKeepsItsText()
    {
        World.Launch();
        var texts = Resources.FindObjectsOfTypeAll<LocalizedText>();
        Assert.NotEmpty(texts);
        foreach (var localized in texts.Where(t => t.gameObject.activeInHierarchy))
        {
            Assert.NotNull(LocalizationManager.instance.GetLocalizedValue(localized.key));
            Assert.Equal(LocalizationManager.instance.GetLocalizedValue(localized.key), localized.GetComponent<Text>().text);
        }

        // The object stays inactive until the key is set, so LocalizedText wakes with the key
        // already in place. An unknown key must leave the text that was already there.
        var go = new GameObject("Missing");
        go.SetActive(false);
        go.AddComponent<Text>().text = "as it was";
        go.AddComponent<LocalizedText>().key = "no_such_key";
        go.SetActive(true);
        Host.Frame();
        Assert.Equal("as it was", go.GetComponent<Text>().text);
    }
}
