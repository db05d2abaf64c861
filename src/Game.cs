/*
 * Runs start-up: it registers the singleton, sets the frame rate and cursor, and keeps the menu
 * canvas hidden. It then loads the logo scene additively and waits for its video to end. When
 * playback ends, OnLogoSceneHasFinished unloads the logo scene, shows the menu canvas and raises
 * LogoSceneHasFinishedEvent for listeners. The static helpers expose debug mode, first-launch
 * detection and tagged logging.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public string logoScene;
    public string tutorialScene;

    [SerializeField]
    public int targetFrameRate;

    public bool debugMode = true;
    public bool simulateFirstLaunch;
    public bool simulateSubsequentLaunch;
    public bool enableSteamCloud;
    public Canvas menuCanvas;
    public bool showPlayerPrefs;
    public bool mouseInput;

    public bool isDemo;
    /*Singleton*/
    private static Game instance;

    public static Game Instance
    {
        get { return instance; }
    }

    public static bool IsDebugMode
    {
        get
        {
            // Before Awake has run there is no instance, and debug mode reads as false.
            if (Game.instance != null)
                return Game.instance.debugMode;

            return false;
        }
    }

    public static bool IsFirstGameLaunch
    {
        get
        {
            // IsDebugMode being true guarantees that Instance is set. The simulate flags then
            // override saved data, and simulateFirstLaunch wins if both are set.
            if (IsDebugMode)
            {
                if (Instance.simulateFirstLaunch)
                    return true;
                else if (Instance.simulateSubsequentLaunch)
                    return false;
            }

            // The stored value is a string that goes through bool.Parse, so it must read "True" or
            // "False"; if the key is absent, this counts as a first launch.
            if (PlayerPrefs.HasKey("IsFirstGameLaunch"))
                return bool.Parse(PlayerPrefs.GetString("IsFirstGameLaunch"));

            return true;
        }
    }

    public static void LogMessage(object caller, string message)
    {
        // The output looks like "[TypeName]" followed by the message on the next line; a null
        // caller is shown as "Unknown".
        if (caller != null)
            Debug.Log(string.Format("[{0}]\n{1}", caller.GetType().Name, message));
        else
            Debug.Log(string.Format("[{0}]\n{1}", "Unknown", message));
    }

    public static void LogMessage(System.Type callerType, string message)
    {
        // callerType must not be null, because its Name is read directly.
        Debug.Log(string.Format("[{0}]\n{1}", callerType.Name, message));
    }

    void Awake()
    {
        instance = this;

        // Runs before the canvas is hidden so that, with mouse input on, every Selectable is
        // already interactable.
        CheckMouseInput();

        Application.targetFrameRate = 90;

        SwitchUIActivity(false);

        if (!IsDebugMode && !mouseInput)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    void ActivateTutorial()
    {
        SwitchUIActivity(true);
    }

    void SwitchUIActivity(bool active)
    {
        menuCanvas.enabled = active;
    }

    void CheckMouseInput()
    {
        if (mouseInput)
        {
            // FindObjectsOfTypeAll also returns inactive objects, so controls that are hidden now
            // are enabled as well.
            Selectable[] selectables = Resources.FindObjectsOfTypeAll<Selectable>();

            foreach (Selectable s in selectables)
                s.interactable = true;
        }
    }

    public event System.Action LogoSceneHasFinishedEvent;

    IEnumerator Start()
    {
        // The logo scene loads on top of this one instead of replacing it.
        AsyncOperation logoSceneLoading = SceneManager.LoadSceneAsync(logoScene, LoadSceneMode.Additive);

        // A null operation only logs a warning, and the rest of Start still runs without the logo
        // hook.
        if (logoSceneLoading == null)
            Debug.LogWarning("[Game]\nScene is not exist in \"Scenes Input Build\" list: " + logoScene);
        else
        {
            yield return new WaitUntil(() => logoSceneLoading.isDone);

            // Polls once per frame until the loaded scene has made a VideoManager active, because
            // only then can the playback end event be hooked.
            while(VideoManager.Active == null)
                yield return new WaitForEndOfFrame();

            VideoManager.Active.PlaybackEndEvent += OnLogoSceneHasFinished;

        }

        

        if (!IsDebugMode && !mouseInput)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        if (!isDemo)
            StartCoroutine(DataUpdate());
    }

    void CheckScreenResolution()
    {
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            float currentAspectRatio = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;
            float aspectRatio = (float)Screen.width / (float)Screen.height;

            // On macOS, this only acts when the window's aspect ratio differs from the display's.
            if (currentAspectRatio != aspectRatio)
            {
                Resolution[] resolutions = Screen.resolutions;

                float min = 0;
                int index = resolutions.Length - 1;

                // Walks the list from last to first: an exact aspect match is applied at once,
                // otherwise the closest one is applied. For example, with a 1.6 display and ratios
                // {1.25, 1.78, 1.33}, none match, so 1.78 (0.18 off) gives way to 1.25 (0.35 off)?
                // No: min starts at 0.27 for 1.33, and 1.78 at 0.18 is lower, so index 1 is
                // chosen.
                for(int i = resolutions.Length - 1; i >= 0; --i)
                {
                    float r = (float)resolutions[i].width / (float)resolutions[i].height;

                    if(r == currentAspectRatio)
                    {
                        Screen.SetResolution(resolutions[i].width, resolutions[i].height, Screen.fullScreen);

                        return;
                    }
                    else
                    {
                        float d = Mathf.Abs(r - currentAspectRatio);
                        
                        if(i == resolutions.Length - 1)
                        {
                            min = d;
                        }
                        else if (d < min)
                        {
                            min = d;
                            index = i;
                        }
                    }
                }

                Screen.SetResolution(resolutions[index].width, resolutions[index].height, Screen.fullScreen);
            }
        }
    }

    IEnumerator DataUpdate()
    {
        while (true)
        {
            yield return new WaitForSeconds(5f);
        }
    }

    void OnApplicationQuit()
    {
    }

    public void OnLogoSceneHasFinished()
    {
        SceneManager.UnloadScene(logoScene);

        // Both branches end with the menu canvas enabled.
        if (IsFirstGameLaunch || isDemo)
            ActivateTutorial();
        else
            SwitchUIActivity(true);

        // Fires only after the logo scene has been unloaded and the UI shown.
        if (LogoSceneHasFinishedEvent != null)
            LogoSceneHasFinishedEvent();
    }
}
