// Stand-in for UnityEngine's Application, Screen, Resolution, Cursor and Debug: persistentDataPath from
// GAME_DATA_PATH (real); screen size set by the host; Debug.Log/LogWarning/LogError print to standard output;
// Quit asks the host to end the player; OpenURL/LoadLevel, Cursor and Debug.Draw* are plain.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, LinuxPlayer = 13 }
    public enum SystemLanguage { English = 10 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                return string.IsNullOrEmpty(p)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "unity3d", "Game")
                    : p;
            }
        }
        public static bool isPlaying => true;
        /// <summary>
        /// Always LinuxPlayer, and systemLanguage below is always English, whatever machine runs
        /// it, while Unity reports the real platform and language.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static int loadedLevel => 0;
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() { Debug.Log("Application.Quit"); Host.QuitRequested = true; }
        public static void LoadLevel(int index) => Debug.Log("Application.LoadLevel: " + index);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The host can set width and height, which are read-only in Unity.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        /// <summary>
        /// Lists only the current size, where Unity lists every supported resolution.
        /// </summary>
        public static Resolution[] resolutions => new[] { currentResolution };
        /// <summary>
        /// Takes effect at once here, while Unity applies a resolution change only when the current
        /// frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        internal static void LogException(Exception e) => LogError(e);
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
