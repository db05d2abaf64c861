/*
 * Runs the mobile menu canvas. It keeps exactly one menu section visible, loads and unloads
 * chapter scenes additively, switches between the menu and gameplay modes, and handles pause,
 * restart and the pop-up window that collected symbols fly into. Start waits for the logo scene to
 * finish before calling Init, which either shows the settings section on first launch or restores
 * a single active section. Play unloads the current and preview scenes, then loads the chapter;
 * two coroutines wait on that load, and one of them also waits for the window-open flag before
 * StartGame runs. LateUpdate moves the pop-up window toward the position chosen by showWindow,
 * which WaitWhileCollectingSymbol sets.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using DG.Tweening;
using SVGImporter;


/// <summary>
/// Singleton component: Awake stores itself in the static instance field, and other code reaches it
/// through MobileMenu.Instance.
/// </summary>
public class MobileMenu : MonoBehaviour
{

    /// <summary>
    /// Returns null until some MobileMenu has run Awake, because the backing field starts as null.
    /// </summary>
    public static MobileMenu Instance { get { return instance; } }

    /// <summary>
    /// Set from saved data only on the first-launch branch of Init; nothing in this class resets it
    /// to false.
    /// </summary>
    public static bool isFirstGameStart;

    public GameObject mainMenuSection;
    public GameObject pauseSection;
    public GameObject settingsSection;

    /// <summary>
    /// Written only by ActivateSection, when it switches away from a non-null section; BackAction
    /// reads it to decide where to return.
    /// </summary>
    GameObject previousActiveSection;

    GameObject activeSection;

    /// <summary>
    /// Init leaves at most one of these active; if none is active it activates sections[0], so an
    /// empty array would throw there.
    /// </summary>
    public GameObject[] sections;

    /// <summary>
    /// Index 0 is shown in the menu and pause states and index 1 during gameplay, so at least two
    /// entries are required.
    /// </summary>
    public GameObject[] modes;

    public GameObject backgroundUI;

    public AsyncOperation fullLevelLoadingAsyncOperation;

    /// <summary>
    /// x is written by SetLeft and y by SetRight; Update zeroes both whenever there are no touches.
    /// </summary>
    public Vector2 buttonsInput;

    public LevelPreview levelPreviewSection;

    public Camera menuCamera;

    /// <summary>
    /// Used both as the length of the window full-open animation and as the DOTween delay before
    /// windowFullOpenAnimationFinished turns true, so the two stay in step.
    /// </summary>
    public float durationToOpenChapter = 2f;

    public RectTransform[] inGameUIElements;
    public RectTransform pauseButton;
    /// <summary>
    /// Same index order as inGameUIElements; these are the sizes ShowInGameUIElements tweens back
    /// to after a hide has shrunk the elements to zero.
    /// </summary>
    Vector2[] sizesOfInGameUIElements;

    public GameObject pauseMenuButtonsParent;
    public GameObject restartConfirmationParent;
    public GameObject goToMainMenuConfirmationParent;

    public SVGFrameAnimator symbolsHolder;

    public RectTransform[] allUIElementsOnTheLeft;

    /// <summary>
    /// Gate for AfterChapterIsLoaded: the game does not start until this is true, even if the scene
    /// has already loaded.
    /// </summary>
    bool windowFullOpenAnimationFinished;


    public static bool isInitialized;

    public bool isLaunchingChapterFromLevelPreview;

    public bool IsLoadedAnyScene { get { return isLoadedAnyScene; } set { isLoadedAnyScene = value; } }

    /// <summary>
    /// Levels 0 to 8 map to "Full level 1" through "Full level 9"; for example, level 3 gives "Full
    /// level 4". Level 9 or higher gives "Full level End".
    /// </summary>
    public static string GetFullLevelSceneName(int level)
    {
        if (level < 9) {
            return "Full level " + (level + 1);
        } else {
            return "Full level End";
        }
    }

    /// <summary>
    /// Raised by AfterChapterIsLoaded after every completed chapter load. The handler added in Init
    /// is not removed, so it also runs after later loads.
    /// </summary>
    public event System.Action onChapterLoaded;

    void Awake()
    {
        Application.targetFrameRate = 60;

        // сохраняем синглтон
        instance = this;

        // достаем размеры каждого элемента UI в игре
        sizesOfInGameUIElements = new Vector2[inGameUIElements.Length];
        for (int i = 0; i < sizesOfInGameUIElements.Length; i++) {
            sizesOfInGameUIElements[i] = inGameUIElements[i].sizeDelta;
        }

        // Makes the root rect match the screen in pixels.
        GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);

        float screenAspect = ((float)Screen.width) / Screen.height;
        // True when the aspect ratio is within 0.1 of 4:3. For example, 2048x1536 gives 1.333,
        // which is true, and 1920x1080 gives 1.778, which is false.
        isIPad = Mathf.Abs(screenAspect - 4f / 3f) < 0.1f;

    }

    void Start()
    {
        Debug.Log("MobileMenu.Start realtimeSinceStartup:" + Time.realtimeSinceStartup);

        // Loads saved data before Init can run, because Init reads DataManager.containedData.
        DataManager.Init();

        // Init is deferred until the logo scene reports that it has finished.
        Game.Instance.LogoSceneHasFinishedEvent += Init;

        float aspect = ((float)Screen.width) / Screen.height;

        // On screens wider than 16:9 the scaler matches height. For example, 2340x1080 gives 2.17,
        // which is greater than 1.778, so the value is set to 1.
        if (aspect > 1920f / 1080f) {
            GetComponent<CanvasScaler>().matchWidthOrHeight = 1f;  
        }
		
    }

    public void StartFirstLevel()
    {
        // Level 0, chapter 0, with no window-open effect and no music restart.
        MobileMenu.Instance.Play(0, 0, false, false);  
    }

    void ShowSelectControlsScreen()
    {
        backgroundUI.SetActive(true);
        // Set here and not cleared anywhere in this class.
        isShowingSelectControlScreen = true;
        ActivateSection(settingsSection);
    }

    public void Init()
    {
		
        Debug.Log("MobileMenu.Init realtimeSinceStartup:" + Time.realtimeSinceStartup);

        isInitialized = true;

        // First launch: the background is turned black and the settings section is shown instead
        // of the main menu.
        if (DataManager.containedData.isFirstGameLaunch) {
            isFirstGameStart = DataManager.containedData.isFirstGameLaunch;
            isLaunchingChapterFromLevelPreview = false;

            MobileMenu.Instance.backgroundUI.SetActive(true);
            MobileMenu.Instance.backgroundUI.GetComponent<Image>().color = Color.black;

            // Restores the background once a chapter has loaded, undoing the black set just above.
            onChapterLoaded += () => {
                MobileMenu.Instance.backgroundUI.SetActive(false);
                MobileMenu.Instance.backgroundUI.GetComponent<Image>().color = Color.white;
            };

            // Every section is hidden first, so only the settings section ends up visible.
            this.HideAllSections();

            ShowSelectControlsScreen();
        } else {

            // ----------------------------------------

            SocialUserAuthenticate();

            // ----------------------------------------

            bool oneActiveSectionExists = false;
            // While activeSection is still null, the first active section is kept; every other
            // active section is turned off.
            foreach (GameObject s in sections) {
                if (s.activeSelf) {
                    oneActiveSectionExists = true;
                    if ((activeSection == null)) {
                        activeSection = s;
                    } else {
                        s.SetActive(false);
                    }
                }
            }
            // Falls back to sections[0] when nothing was active in the scene.
            if (!oneActiveSectionExists) {
                activeSection = sections[0];
                sections[0].SetActive(true);
            }
            // Only the main menu section triggers ShowMainScreen and the spiral focus on the
            // highest unlocked level.
            if (activeSection == mainMenuSection) {
                ShowMainScreen();
                Spiral.Instance.FocusOnLevel(DataManager.containedData.maxAvailableLevel);
            }

        }

    }

    public void GoToURL(string url)
    {
        Application.OpenURL(url);
    }


    void OnApplicationQuit()
    {
        // Saves local data when the application quits.
        DataManager.UpdateLocalDataFile();
    }

    public void SetLeft(float leftValue)
    {
        buttonsInput.x = leftValue;
    }

    public void SetRight(float rightValue)
    {
        buttonsInput.y = rightValue;
    }

    public void Restart()
    {
        // Pausing sets the time scale to zero, so it is set back to one before the chapter
        // reloads.
        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(1);

        // выключаем все кнопки пока не перезапустится уровень
        Button[] buttons = restartConfirmationParent.GetComponentsInChildren<Button>();
        foreach (var btn in buttons) {
            btn.enabled = false;
        }

        InGameUI.Instance.pauseButtonImage.GetComponent<Image>().enabled = false;

        // Both the saved and the runtime checkpoint are cleared, so the chapter restarts from
        // checkpoint zero.
        DataManager.containedData.lastCheckpoint = 0;
        CheckpointManager.Instance.LastCheckpoint = 0;
        this.Play(CheckpointManager.Instance.chapterInfo.levelNumber, CheckpointManager.Instance.chapterInfo.chapterNumber, false, false);
    }

    public void LoadFullLevel()
    {
        // The name is recorded on LevelPreview as its loaded preview scene.
        string levelName = GetFullLevelSceneName(CheckpointManager.Instance.chapterInfo.levelNumber);
        LevelPreview.Instance.loadedPreviewSceneName = levelName;

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        // The handle is kept public so that callers can poll its progress.
        fullLevelLoadingAsyncOperation = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Additive);
    }

    public void UnloadCurrentScene()
    {
        // Same as UnloadCurrentSceneReturnOp, but discards the returned operation.
        UnloadCurrentSceneReturnOp();
    }

    public AsyncOperation UnloadCurrentSceneReturnOp()
    {
        // Unloads only when a scene is marked as loaded. The flag is cleared at once, so a second
        // call returns null; Play treats null as already done.
        if (Instance.IsLoadedAnyScene) {
            var op = SceneManager.UnloadSceneAsync(Instance.currentSceneName);
            Instance.IsLoadedAnyScene = false;
            return op;
        }
        return null;
    }

    public void PlayFinalLevel()
    {
        // Opens the last level, chapter 0, with the window-open effect.
        MobileMenu.Instance.Play(DataManager.LevelsCount - 1, 0, true, false);
    }

    IEnumerator WaitAndRunActionImpl(CustomYieldInstruction yieldInstruction, Action action)
    {
        // The action runs on the frame the instruction stops waiting.
        yield return yieldInstruction;
        action.Invoke();
    }

    void WaitAndRunAction(CustomYieldInstruction yieldInstruction, Action action)
    {
        // The coroutine runs on this component and stops if the component's object is disabled.
        StartCoroutine(WaitAndRunActionImpl(yieldInstruction, action));
    }

    /// <summary>
    /// Builds the scene name: level 2, chapter 1 gives "Chapter 3.2", and the last level always
    /// gives "End" whatever the chapter.
    /// </summary>
    public void Play(int levelIndex, int chapterIndex, bool playShotEffect, bool restartMusic)
    {
        Debug.Log("MobileMenu.Play levelIndex: " + levelIndex + " chapterIndex: " + chapterIndex);
        Debug.Log("MobileMenu.Play start: " + Time.time);

        string sceneName;
        if (levelIndex == DataManager.LevelsCount - 1) {
            sceneName = "End";
        } else {
            sceneName = "Chapter " + (levelIndex + 1) + "." + (chapterIndex + 1);
        }

        // Fills the pop-up symbol slots for the target level before loading starts.
        UpdatePopUpWindow(levelIndex);

        // The flag is reset first, then set either immediately or after the DOTween interval, so
        // AfterChapterIsLoaded always waits for the current call's animation.
        windowFullOpenAnimationFinished = false;
        if (playShotEffect) {
            LevelPreview.Instance.windowController.PlayFullOpen(durationToOpenChapter);
            DOTween.Sequence()
                .AppendInterval(durationToOpenChapter)
                .AppendCallback(() => {
                    Debug.Log("windowFullOpenAnimationFinished: " + Time.time);
                    windowFullOpenAnimationFinished = true;
                })
            ;
        } else {
            windowFullOpenAnimationFinished = true;
        }

        // StartGame later reads this value to pick the music.
        Instance.currentLevelIndex = levelIndex;

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        // Must run before currentSceneName is overwritten, because the unload uses the old name.
        var unloadCurrentSceneOp = UnloadCurrentSceneReturnOp();
        Instance.currentSceneName = sceneName;
        AsyncOperation unloadPreviewSceneOp = null;
        if (LevelPreview.Instance) {
            unloadPreviewSceneOp = LevelPreview.Instance.UnloadPreviewScene();
        }



        // The new chapter loads only once both unloads have finished or were never started.
        WaitAndRunAction(new WaitUntil(() => {
            return (unloadCurrentSceneOp == null || unloadCurrentSceneOp.isDone) &&
            (unloadPreviewSceneOp == null || unloadPreviewSceneOp.isDone);
        }), () => {
            var chapterLoadingOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            // Both coroutines watch the same load operation.
            StartCoroutine(UpdateDataAfterLoadingChapter(chapterLoadingOp, levelIndex, chapterIndex));
            StartCoroutine(AfterChapterIsLoaded(chapterLoadingOp, restartMusic));

            // Marked as loaded when the load starts, so a later unload targets this sceneName.
            Instance.IsLoadedAnyScene = true;
        });
    }

    IEnumerator AfterChapterIsLoaded(AsyncOperation chapterLoadingOp, bool restartMusic)
    {
        // Raises onChapterLoaded, then waits for the window animation, hides the in-game UI,
        // starts the game, and enables physics with player input off until the start animation
        // runs.
        yield return new WaitUntil(() => {
            return chapterLoadingOp.isDone;
        });
        Debug.Log("After scnene is loaded: " + Time.time);

        if (onChapterLoaded != null) {
            onChapterLoaded();
        }

        yield return new WaitUntil(() => {
            return windowFullOpenAnimationFinished;
        });

        this.ForceHideInGameUIElements();
        this.StartGame(restartMusic);


        Character.Instance.rigidbody.simulated = true;
        Character.Instance.inputFromPlayer = false;

        // In the tutorial the character body is hidden and the tutorial start animation runs
        // instead of the chapter one.
        if (Character.Instance.inTutorial) {
            Character.Instance.visualBody.SetActive(false);
            TutorialStartAnimation.Instance.Init();
        } else {
            StartChapterAnimation.Instance.Init();
        }
    }

    void CaptureScreenshot()
    {
        var chapterInfo = CheckpointManager.Instance.chapterInfo;
        // Saves to a path such as "screenshots/3.2.png" for level 2, chapter 1.
        ScreenCapture.CaptureScreenshot("screenshots/" + (chapterInfo.levelNumber + 1) + "." + (chapterInfo.chapterNumber + 1) + ".png");
    }


    /// <summary>
    /// Tweens every in-game element to zero size over the given duration, and scales the
    /// pause-button tap animator to zero if InGameUI exists.
    /// </summary>
    public void HideInGameUIElements(float duration = 0.7f)
    {
        foreach (var e in inGameUIElements) {
            e.DOSizeDelta(new Vector2(0, 0), duration);
        }

        if (InGameUI.Instance != null) {
            InGameUI.Instance.tapAnimatorForPauseButton.transform.DOScale(0, duration);
        }
    }

    /// <summary>
    /// Instant form of HideInGameUIElements, used just before StartGame so that no tween is still
    /// running.
    /// </summary>
    public void ForceHideInGameUIElements()
    {
        for (int i = 0; i < inGameUIElements.Length; i++) {
            inGameUIElements[i].sizeDelta = new Vector2(0, 0);
        }

        if (InGameUI.Instance != null) {
            InGameUI.Instance.tapAnimatorForPauseButton.transform.localScale = new Vector3(0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Tweens the elements back to the sizes cached in Awake over 0.7 s. The pause button is
    /// force-hidden while its tap animator scales back up.
    /// </summary>
    public void ShowInGameUIElements(bool playControlAnimation)
    {
        pauseButton.GetComponent<Button>().enabled = true;

        for (int i = 0; i < inGameUIElements.Length; i++) {
            inGameUIElements[i].DOSizeDelta(sizesOfInGameUIElements[i], 0.7f);
        }

        if (InGameUI.Instance != null && playControlAnimation) {
            InGameUI.Instance.SwitchControlHintAnimation((Settings.ControlType)DataManager.containedData.controls, 2f);
        }

        if (InGameUI.Instance != null) {
            InGameUI.Instance.ForceHidePauseButton();
            InGameUI.Instance.tapAnimatorForPauseButton.transform.DOScale(1, 0.7f);
            if (InGameUI.Instance.tapAnimatorForPauseButtonIsPlaying) {
                InGameUI.Instance.tapAnimatorForPauseButton.enabled = true;
                InGameUI.Instance.tapAnimatorForPauseButton.Play();
            }
        }
    }

    public void ResetWindowController()
    {
        if (LevelPreview.Instance) {
            LevelPreview.Instance.windowController.Reset();
        }
    }

    /// <summary>
    /// Waits for the load and then one end of frame before saving lastLevel and lastChapter.
    /// </summary>
    IEnumerator UpdateDataAfterLoadingChapter(AsyncOperation loading, int levelIndex, int chapterIndex)
    {
        yield return new WaitUntil(() => {
            return loading.isDone;
        });
        yield return new WaitForEndOfFrame();
        DataManager.containedData.lastLevel = levelIndex;
        DataManager.containedData.lastChapter = chapterIndex;
        DataManager.UpdateLocalDataFile();
    }

    public void ResetGame()
    {
        // Progress is reset before the spiral refocuses, so it focuses on the reset state.
        DataManager.ResetProgress();

        Spiral.Instance.FocusOnLastUnlockedButton();
    }

    public void OnContinueFromPauseButtonClick()
    {
        // StartGame sets the time scale to 1; the following call must come after it so that the
        // scale saved before the pause wins.
        StartGame(false);

        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(timeScaleBeforePause);
        Character.Instance.inputFromPlayer = true;

        if (InGameUI.Instance != null) {
            InGameUI.Instance.ContinueTapAnimationIfPaused();
            InGameUI.Instance.RevealPauseButton(0);
            InGameUI.Instance.HidePauseButton(3f);
        }
    }

    /// <summary>
    /// Turns on the gameplay mode and plays "Chapter N" music, where N is currentLevelIndex + 1
    /// (level 0 gives "Chapter 1"); the last level plays "End".
    /// </summary>
    public void StartGame(bool restartMusic)
    {
        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(1);

        if (Character.Instance != null) {
            Character.Instance.mainCamera.gameObject.SetActive(true);
        }
        modes[0].SetActive(false);
        modes[1].SetActive(true);

        string levelMusic;
        if (currentLevelIndex == DataManager.LevelsCount - 1) {
            levelMusic = "End";
        } else {
            levelMusic = "Chapter " + (currentLevelIndex + 1);
        }
        SoundManager.Instance.PlayMusic(levelMusic, restartMusic);
    }

    /// <summary>
    /// Leaves gameplay: the character camera is switched off, the menu mode and main section are
    /// shown, and the spiral takes input again.
    /// </summary>
    public void ShowMainScreen()
    {
        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(1);

        if (Character.Instance != null) {
            Character.Instance.mainCamera.gameObject.SetActive(false);
        }
        modes[0].SetActive(true);
        modes[1].SetActive(false);
        ActivateSection(mainMenuSection);
        backgroundUI.SetActive(true);

        Spiral.Instance.SetInputState(true);
        Spiral.Instance.UpdateState();

        SoundManager.Instance.PlayMusic("music_main_menu", false);
    }

    public void ShowLevelPreviewScreen(int levelIndex)
    {
        // The section is activated before the preview is filled in.
        ActivateSection(levelPreviewSection.gameObject);
        LevelPreview.Instance.ShowPreview(levelIndex);
    }

    public void OnPauseButtonClick()
    {
        // The first touch only reveals the pause button and hides it again after 5; the next
        // touch, with touchedPauseArea now true, opens the pause menu.
        if (InGameUI.Instance.touchedPauseArea == false) {
            InGameUI.Instance.touchedPauseArea = true;
            InGameUI.Instance.RevealPauseButton(0.7f);
            InGameUI.Instance.HidePauseButton(5);
            return;
        }

        // Passes true so that inactive children are included, re-enabling the buttons Restart
        // disabled.
        Button[] buttons = restartConfirmationParent.transform.GetComponentsInChildren<Button>(true);
        foreach (var btn in buttons) {
            btn.enabled = true;
        }

        restartConfirmationParent.SetActive(false);
        goToMainMenuConfirmationParent.SetActive(false);
        pauseMenuButtonsParent.SetActive(true);

        // Stores the current scale so that OnContinueFromPauseButtonClick can restore it after the
        // freeze.
        timeScaleBeforePause = Time.timeScale;
        TimeUtil.SetTimeScaleAndChangeFixedTimeStep(0);
        Character.Instance.inputFromPlayer = false;

        if (InGameUI.Instance != null) {
            InGameUI.Instance.PauseTapAnimation();
        }

        if (Character.Instance != null) {
            Character.Instance.mainCamera.gameObject.SetActive(false);
        }

		
		
        ActivateSection(pauseSection);
        SoundManager.Instance.PlaySoundEffect("button");

        Pause();
    }

    /// <summary>
    /// Shows the menu mode over gameplay and saves local data.
    /// </summary>
    public void Pause()
    {
        modes[0].SetActive(true);
        modes[1].SetActive(false);
        mainMenuSection.SetActive(false);
        backgroundUI.SetActive(true);

        DataManager.UpdateLocalDataFile();
    }

    void Update()
    {
        // Clears on-screen button input when no finger is down.
        if (Input.touches.Length == 0 && buttonsInput != Vector2.zero) {
            buttonsInput = Vector2.zero;
        }

        if (Input.GetKeyDown(KeyCode.S)) {
            ScreenCapture.CaptureScreenshot("screenshot.png");
        }

        // A ring buffer of 100 samples is refreshed each frame from unscaled delta time; the label
        // updates each time the index wraps to 0. For example, 100 frames of 0.02 s each average
        // 50, shown as "50".
        if (fps.gameObject.activeSelf) {
            float fpsCurrent = 1f / Time.unscaledDeltaTime;
            fpsEachFrame[curFpsEachFrameIndex] = fpsCurrent;
            curFpsEachFrameIndex = (curFpsEachFrameIndex + 1) % fpsEachFrame.Length;
            if (curFpsEachFrameIndex == 0) {
                float fpsSum = 0;
                for (int i = 0; i < fpsEachFrame.Length; i++) {
                    fpsSum += fpsEachFrame[i];
                }
                float fpsAveraged = fpsSum / fpsEachFrame.Length;
                fps.text = ((int)fpsAveraged).ToString();
            }

        }


    }

    /// <summary>
    /// Returns to the main menu, unloading the chapter, when there is no previous section, the
    /// previous section was the main menu, or this is the first launch. If the previous section was
    /// pause, the pause section reopens; in any other case nothing happens.
    /// </summary>
    public void BackAction()
    {
        if (previousActiveSection == null || previousActiveSection.Equals(mainMenuSection) || DataManager.containedData.isFirstGameLaunch) {
            UnloadCurrentScene();

            ShowMainScreen();
            Spiral.Instance.DoScrollEnd();
        } else if (previousActiveSection.Equals(pauseSection)) {
            ActivateSection(pauseSection);
        }
    }

    public void ActivateSection(GameObject section)
    {
        // Activating the section that is already active is a no-op, which also leaves
        // previousActiveSection unchanged.
        if (section.Equals(activeSection)) {
            return;
        }
        HideAllSections();
        if (activeSection) {
            previousActiveSection = activeSection;
            // Turns off the old section even if it is not in the sections array, which
            // HideAllSections would not reach.
            activeSection.SetActive(false);
        }
        section.SetActive(true);
        activeSection = section;
    }

    public void HideAllSections()
    {
        foreach (GameObject s in sections) {
            s.SetActive(false);
        }
    }

    public void UpdatePopUpWindow(int level)
    {
        // Skips the last level. For every other level the three slots show the frame at
        // ChaptersPerLevel * level + slot when that symbol is collected, and are cleared when it
        // is not; symbOnPopUp needs at least three entries.
        if (level < DataManager.LevelsCount - 1) {
            for (int i = 0; i < 3; i++) {
                if (DataManager.GetSymbol(level, i)) {
                    symbOnPopUp[i].GetComponent<SVGImage>().enabled = true;
                    symbOnPopUp[i].GetComponent<SVGImage>().vectorGraphics = symbolsHolder.frames[DataManager.ChaptersPerLevel * level + i];
                } else {
                    symbOnPopUp[i].GetComponent<SVGImage>().enabled = false;
                    symbOnPopUp[i].GetComponent<SVGImage>().vectorGraphics = null;
                }
            }
        }
    }

    public void CollectSymbol(GameObject collectedSymbol)
    {
        StartCoroutine(AnimateCollectedSymbol(collectedSymbol));
        // The window timing coroutine gets 1.7 / 0.4 = 4.25 s.
        StartCoroutine(WaitWhileCollectingSymbol(1.7f / 0.4f));
    }

    public static Rect BoundsToScreenRect(Bounds bounds)
    {
        Vector3 topLeft = Camera.main.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0));
        Vector3 bottomRight = Camera.main.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0));

        // Flips y to a top-left origin. With a screen height of 1080, topLeft.y 800 and
        // bottomRight.y 700 give a rect y of 280 and a height of 100.
        return new Rect(topLeft.x, Screen.height - topLeft.y, bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
    }

    IEnumerator AnimateCollectedSymbol(GameObject collectedSymbol)
    {
        // The object name is read as a 1-based number: "5" gives index 4, which lands in slot 4 %
        // 3 = 1. A non-numeric name makes int.Parse throw.
        int curSymbolIndex = int.Parse(collectedSymbol.name) - 1;

        symbOnPopUp[curSymbolIndex % 3].GetComponent<SVGImage>().vectorGraphics = collectedSymbol.GetComponent<SVGRenderer>().vectorGraphics;
        Transform parentOfSymbol = symbOnPopUp[curSymbolIndex % 3].transform.parent;
        // The slot is moved to this canvas for the flight, and its original parent is restored at
        // the end.
        symbOnPopUp[curSymbolIndex % 3].transform.SetParent(this.transform);

        // Offsets the slot by the pop-up window's travel distance, so the world position stored
        // next is where the slot will sit once the window has appeared.
        symbOnPopUp[curSymbolIndex % 3].GetComponent<RectTransform>().anchoredPosition -= Vector2.up * (oldPopUpPosition.y - newPopUpPosition.y);

        Vector3 oldPosition = symbOnPopUp[curSymbolIndex % 3].transform.position;

        yield return new WaitForSeconds(1.5f);

        // перемещаем на камеру
        Rect symbolRect = BoundsToScreenRect(collectedSymbol.GetComponent<Renderer>().bounds);

        collectedSymbol.GetComponent<SVGRenderer>().enabled = false;

        symbOnPopUp[curSymbolIndex % 3].GetComponent<SVGImage>().enabled = true;

        Canvas canvas = this.GetComponent<Canvas>();
        // Viewport coordinates times the canvas size, minus half that size, give a centre-relative
        // position; viewport (0.5, 0.5) maps to (0, 0).
        Vector2 pos = (Vector2)Character.Instance.mainCamera.GetCamera().WorldToViewportPoint(collectedSymbol.transform.position);
        symbOnPopUp[curSymbolIndex % 3].GetComponent<RectTransform>().anchoredPosition = new Vector2(
            pos.x * canvas.GetComponent<RectTransform>().sizeDelta.x, 
            pos.y * canvas.GetComponent<RectTransform>().sizeDelta.y
        ) - canvas.GetComponent<RectTransform>().sizeDelta / 2f;

        // Converts screen pixels to a 1920-wide reference. For example, a 100 px symbol on a
        // 1280-wide screen becomes 150 units.
        float symbolSize = 1920.0f / Screen.width * symbolRect.width;
        symbOnPopUp[curSymbolIndex % 3].GetComponent<RectTransform>().sizeDelta = Vector2.one * symbolSize;

        // Shrinks to 50 units and flies back to the stored slot position over 2.5 s; the wait that
        // follows matches that duration before reparenting.
        symbOnPopUp[curSymbolIndex % 3].GetComponent<RectTransform>().DOSizeDelta(Vector2.one * 50f, 2.5f);
        symbOnPopUp[curSymbolIndex % 3].transform.DOMove(oldPosition, 2.5f);

        yield return new WaitForSeconds(2.5f);
        symbOnPopUp[curSymbolIndex % 3].transform.SetParent(parentOfSymbol);
    }

    public IEnumerator WaitWhileCollectingSymbol(float waitingTime)
    {
        // The two waits add up to the full time: with 4.25 s the window shows after about 1.49 s
        // and hides about 2.75 s later.
        yield return new WaitForSeconds(waitingTime * 0.352f);
        showWindow = true;
        yield return new WaitForSeconds(waitingTime * 0.648f);
        showWindow = false;

    }

    public void AppearWindow(float lerpParameter = 0.03f)
    {
        // Called every LateUpdate, so each call closes a fixed fraction of the remaining gap and
        // the window eases in toward newPopUpPosition.
        popUpWindow.GetComponent<RectTransform>().anchoredPosition = Vector3.Lerp(popUpWindow.GetComponent<RectTransform>().anchoredPosition, newPopUpPosition, lerpParameter);
    }

    public void DisappearWindow(float lerpParameter = 0.03f)
    {
        popUpWindow.GetComponent<RectTransform>().anchoredPosition = Vector3.Lerp(popUpWindow.GetComponent<RectTransform>().anchoredPosition, oldPopUpPosition, lerpParameter);
    }

    public void MaybePlayAllSymbolsCollectedAnimation()
    {
        int currentLevelIndex;
        int collectedSymbolsCountAtPreviewEnter;
        // Without LevelPreview, level 0 and a count of zero are used.
        if (LevelPreview.Instance != null) {
            currentLevelIndex = LevelPreview.Instance.currentLevel;
            collectedSymbolsCountAtPreviewEnter = LevelPreview.Instance.collectedSymbolsCountAtPreviewEnter;
        } else {
            currentLevelIndex = 0;
            collectedSymbolsCountAtPreviewEnter = 0;
        }

        Spiral.Instance.FocusOnLevel(currentLevelIndex);

        // The animation plays only if the level is fully collected now but was not when the
        // preview opened; social sign-in follows in either case.
        if (DataManager.IsAllSymbolsCollected(currentLevelIndex) && collectedSymbolsCountAtPreviewEnter < DataManager.SymbolsPerLevel(currentLevelIndex)) {
            LevelInfoAnimationController.Instance.PlayAllSymbolsCollectedAnimation(currentLevelIndex, () => {
                SocialUserAuthenticate();
            });
        } else {
            SocialUserAuthenticate();
        }
    }

    void LateUpdate()
    {

        // Dividing by the time scale recovers a step that ignores slow motion; the dt < 1 check
        // skips very long frames and any non-finite result from a zero time scale. At 60 fps the
        // lerp factor is about 0.05.
        float dt = Time.deltaTime / Time.timeScale;

        if (dt < 1f) {
            if (showWindow == false) {
                DisappearWindow(dt * 3);
            } else {
                AppearWindow(dt * 3);
            }
        }

    }

    public void SocialUserAuthenticateDelayed(float delay)
    {
        // The method is invoked by its string name after the delay, so renaming
        // SocialUserAuthenticate breaks this call.
        Invoke("SocialUserAuthenticate", delay);
    }

    public void SocialUserAuthenticate()
    {
        Debug.Log("SocialUserAuthenticate");
        // The flag makes the platform set-up and sign-in run at most once per component; the
        // sign-in result is ignored.
        if (!wasSocialUserAuthenticateCalled) {
            wasSocialUserAuthenticateCalled = true;
            InitGooglePlayGamesPlatform();
            if (!Social.localUser.authenticated) {
                Debug.Log("Calling Social.localUser.Authenticate");
                Social.localUser.Authenticate(success => {
                });
            }
        }
    }

    void InitGooglePlayGamesPlatform()
    {
        Debug.Log("InitGooglePlayGamesPlatform");
        // Uses the default Google Play Games configuration, then activates it so that the Social
        // API calls go through that platform.
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        // recommended for debugging:
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();
    }


    #region Fields

    bool isLoadedAnyScene;

    public string currentSceneName;
    int currentLevelIndex;

    bool isIPad;

    public bool IsIPad {
        get {
            return isIPad;
        }
    }

    public bool isShowingSelectControlScreen;

    public GameObject[] symbOnPopUp;

    public GameObject popUpWindow;

    bool showWindow;

    public Vector3 newPopUpPosition;
    public Vector3 oldPopUpPosition;

    // fps counter
    float[] fpsEachFrame = new float[100];
    int curFpsEachFrameIndex;
    public Text fps;

    /// <summary>
    /// Starts at 1 so that resuming without a recorded pause runs at normal speed.
    /// </summary>
    float timeScaleBeforePause = 1f;
	
    static MobileMenu instance = null;

    bool wasSocialUserAuthenticateCalled;

    #endregion
}
