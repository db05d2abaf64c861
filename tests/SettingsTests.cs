/*
 * Drives the Settings screen through its two entry points: the first-launch control picker and the
 * settings opened from the main menu. Each test launches a world, clicks UI objects with
 * World.Click, advances time with Host.Run or Host.Frame, and reads the cards' layout through
 * CardsX and CardsScale in controlTypes order. A chosen card is stored in both
 * DataManager.containedData.controls and the static Settings.controlType, and reaches the save
 * file on confirm or on Save. The last test builds SectionSwitcher objects by hand.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Horizontal anchored positions of the control cards, in controlTypes order, so a whole layout
    /// compares as one array.
    /// </summary>
    static float[] CardsX(Settings settings)
    {
        return settings.controlTypes.Select(c => c.anchoredPosition.x).ToArray();
    }

    /// <summary>
    /// Only the x of localScale is read; the tests expect 1 for an unfocused card and 1.85 for the
    /// focused one.
    /// </summary>
    static float[] CardsScale(Settings settings)
    {
        return settings.controlTypes.Select(c => c.localScale.x).ToArray();
    }

    [Fact]
    public void FirstLaunchChoiceReachesTheFileAndComesBackAfterReInit()
    {
        string folder = World.Launch();
        var settings = Settings.Instance;

        // No card focused: laid out evenly at normal size, no tabs, no back, confirm at scale 0.
        Assert.Equal(Settings.ControlType.NONE, Settings.controlType);
        Assert.Equal(new[] { -440f, 0f, 440f }, CardsX(settings));
        Assert.Equal(new[] { 1f, 1f, 1f }, CardsScale(settings));
        Assert.False(settings.buttonsPanel.activeSelf);
        Assert.False(settings.backButton.activeSelf);
        Assert.False(settings.debugSectionButton.activeSelf);
        Assert.True(settings.chooseControlModeText.activeSelf);
        Assert.True(settings.confirmControlTypeButton.activeSelf);
        Assert.Equal(Vector3.zero, settings.confirmControlTypeButton.transform.localScale);

        // The touch-stick card grows and loops its demo: the stick sweeps, the tap hint plays through,
        // and in the second round the stick sweeps again.
        World.Click(settings.controlTypes[2].gameObject);
        Assert.Equal(2, DataManager.containedData.controls);
        Assert.Equal(Settings.ControlType.TOUCH_STICK, Settings.controlType);
        // Four seconds let the focus animation finish and the demo play past the end of its tap
        // animation. The third card moves from 440 to 400 and grows to 1.85, and the middle card
        // makes room by moving from 0 to -60.
        Host.Run(4f);
        Assert.Equal(new[] { -440f, -60f, 400f }, CardsX(settings));
        Assert.Equal(new[] { 1f, 1f, 1.85f }, CardsScale(settings));
        var tap = settings.controlTypes[2].GetComponentInChildren<ImageAnimation>();
        Assert.Equal(tap.FramesCount - 1, tap.currentFrame);
        Assert.True(settings.joystick.anchoredPosition.x < -60f);
        Assert.Equal(Vector3.one, settings.confirmControlTypeButton.transform.localScale);

        // Confirm closes the picker, switches to the normal settings layout and loads the first
        // chapter; the frame lets the switch take effect before the checks.
        World.Click(settings.confirmControlTypeButton);
        Host.Frame();
        Assert.False(MobileMenu.Instance.isShowingSelectControlScreen);
        Assert.True(settings.buttonsPanel.activeSelf);
        Assert.True(settings.backButton.activeSelf);
        Assert.False(settings.confirmControlTypeButton.activeSelf);
        Assert.False(settings.chooseControlModeText.activeSelf);
        Assert.Equal("Chapter 1.1", MobileMenu.Instance.currentSceneName);
        Assert.True(MobileMenu.Instance.IsLoadedAnyScene);
        Assert.Contains("<Controls>2</Controls>", World.SaveFile(folder));

        // Both the container and the static controlType are wiped before ReInit, so the asserts
        // show that both come back from the saved Controls value of 2.
        DataManager.containedData = new DataManager.DataContainer();
        Settings.controlType = Settings.ControlType.NONE;
        DataManager.ReInit();
        Assert.Equal(2, DataManager.containedData.controls);
        Assert.Equal(Settings.ControlType.TOUCH_STICK, Settings.controlType);
    }

    [Fact]
    public void FromTheMainMenuTheTabsShowOneSectionAndSaveWritesTheControls()
    {
        // The lambda seeds the data before launch: control 0 and debug mode, so the debug tab
        // button shows and the first card opens focused.
        string folder = World.LaunchLater(() =>
        {
            DataManager.containedData.controls = 0;
            DataManager.containedData.isDebug = true;
        });
        var menu = MobileMenu.Instance;
        var settings = menu.settingsSection.GetComponent<Settings>();
        World.Click(menu.mainMenuSection.transform.Find("SettingsButton").gameObject);
        Host.Frame();

        Assert.False(menu.mainMenuSection.activeSelf);
        Assert.True(settings.buttonsPanel.activeSelf);
        Assert.True(settings.backButton.activeSelf);
        Assert.True(settings.debugSectionButton.activeSelf);
        Assert.False(settings.confirmControlTypeButton.activeSelf);
        Assert.False(settings.chooseControlModeText.activeSelf);
        // With the first card focused, it moves from -440 to -400 and scales to 1.85, pushing the
        // middle card to 60: the mirror of the touch-stick layout.
        Assert.Equal(new[] { -400f, 60f, 440f }, CardsX(settings));
        Assert.Equal(new[] { 1.85f, 1f, 1f }, CardsScale(settings));

        // The third tab shows only its own section and turns on its selection marker, child 1 of
        // the button, while the first tab's marker goes off.
        World.Click(settings.buttons[2]);
        Assert.Equal(new[] { false, false, true, false }, settings.sections.Select(s => s.activeSelf));
        Assert.True(settings.buttons[2].transform.GetChild(1).gameObject.activeSelf);
        Assert.False(settings.buttons[0].transform.GetChild(1).gameObject.activeSelf);

        // Back on the controls tab the buttons card's demo plays again (leaving it ended the demo).
        World.Click(settings.buttons[0]);
        Assert.Equal(new[] { true, false, false, false }, settings.sections.Select(s => s.activeSelf));
        // On return the buttons card's demo restarts at width 25 and grows within 0.8 s.
        Assert.Equal(25f, settings.controlButtons[1].sizeDelta.x);
        Host.Run(0.8f);
        Assert.True(settings.controlButtons[1].sizeDelta.x > 25f);

        World.Click(settings.controlTypes[1].gameObject);
        Host.Run(0.7f);
        Assert.Equal(new[] { 1f, 1.85f, 1f }, CardsScale(settings));
        // Save writes Controls 1 while the settings screen stays open.
        settings.Save();
        Assert.Contains("<Controls>1</Controls>", World.SaveFile(folder));

        World.Click(settings.backButton);
        Host.Frame();
        Assert.True(menu.mainMenuSection.activeSelf);
        Assert.False(menu.settingsSection.activeSelf);
    }

    [Fact]
    public void SectionSwitcherKeepsOneSectionShown()
    {
        World.Fresh();
        // Builds an inactive root with one page per flag and attaches the switcher before
        // activating the root, so the switcher starts against these initial flags; one frame lets
        // it run.
        GameObject[] Pages(params bool[] active)
        {
            var root = new GameObject("Switcher");
            root.SetActive(false);
            var pages = active.Select((a, i) => Scenes.Node("Page" + i, root, a)).ToArray();
            root.AddComponent<SectionSwitcher>().sections = pages;
            root.SetActive(true);
            Host.Frame();
            return pages;
        }

        var several = Pages(false, true, true);
        // With several pages active, only the first active one, index 1, stays shown.
        Assert.Equal(new[] { false, true, false }, several.Select(p => p.activeSelf));
        var switcher = several[0].transform.parent.GetComponent<SectionSwitcher>();
        switcher.ActivateSection(several[0]);
        // Activating the same page twice leaves page 0 alone shown.
        switcher.ActivateSection(several[0]);
        Assert.Equal(new[] { true, false, false }, several.Select(p => p.activeSelf));

        var none = Pages(false, false);
        // With no page active, the first page is switched on.
        Assert.Equal(new[] { true, false }, none.Select(p => p.activeSelf));
    }
}
