// Host entry points (not Unity API): the example program and the tests play Unity's part through these —
// register and load scenes, run frames of 1/60 s, set input and the screen size, quit, reset between tests.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static void RegisterScene(string name, Action build) => SceneManager.builders[name] = build;
        public static void LoadScene(string name) => SceneManager.LoadNow(name);
        public static void Frame() => PlayerLoop.Frame();
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 60.0); i > 0 && !QuitRequested; i--) PlayerLoop.Frame();
        }

        // Application.Quit was called: Unity ends the player after that frame.
        public static bool QuitRequested { get; internal set; }
        // The player quits: OnApplicationQuit to the behaviours of active objects.
        public static void Quit() => PlayerLoop.Quit();

        public static void KeyDown(KeyCode key) => Input.pendingDown.Add(key);
        public static void SetAxis(string name, float value) => Input.axes[name] = value;
        public static void SetTouches(params Touch[] touches) => Input.pending = touches;
        public static void SetAcceleration(Vector3 acceleration) => Input.acceleration = acceleration;
        public static void SetMouse(Vector3 position, bool held) { Input.mousePosition = position; Input.mousePending = held; }
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        // Destroys every object (sending OnDisable/OnDestroy), forgets the scenes and resets time, input,
        // PlayerPrefs memory (read again from the file), physics and screen state.
        public static void Reset()
        {
            PlayerLoop.Reset();
            QuitRequested = false;
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Physics2D.Reset();
            Social.Reset();
            Screen.SetResolution(1920, 1080, true);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Application.targetFrameRate = -1;
            Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
        }
    }
}
