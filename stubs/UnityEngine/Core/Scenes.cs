// Stand-in for UnityEngine.SceneManagement (real): scenes are builders the host registers by name
// (Host.RegisterScene). A load completes on the next frame (the builder runs, its objects belong to the scene
// and then get Awake/OnEnable); an unregistered name logs Unity's error and gives null; unloading destroys
// the scene's objects; DontDestroyOnLoad objects survive Single loads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        public string name;
        public bool valid = true;
    }

    /// <summary>
    /// Only name and IsValid are offered; Unity's Scene also has buildIndex, path, isLoaded,
    /// rootCount and GetRootGameObjects.
    /// </summary>
    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool IsValid() => data != null && data.valid;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad" };
        static SceneData active, building;

        internal static SceneData ForNewObject => building ?? active;

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Registered(sceneName)) return null;
            var data = new SceneData { name = sceneName };
            loaded.Add(data);
            var op = new AsyncOperation();
            PlayerLoop.sceneOps.Add(() => { Build(data, mode); op.isDone = true; });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Any loaded scene can be unloaded here, even the last one, which Unity refuses with a
            // warning and a null result.
            var data = loaded.FirstOrDefault(s => s.name == sceneName);
            if (data == null) return null;
            var op = new AsyncOperation();
            PlayerLoop.sceneOps.Add(() => { Unload(data); op.isDone = true; });
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            var data = loaded.FirstOrDefault(s => s.name == sceneName);
            if (data == null) return false;
            Unload(data);
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        static bool Registered(string sceneName)
        {
            if (builders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        // Host.LoadScene: builds the scene now (Single).
        internal static void LoadNow(string sceneName)
        {
            if (!Registered(sceneName)) return;
            var data = new SceneData { name = sceneName };
            loaded.Add(data);
            Build(data, LoadSceneMode.Single);
        }

        static void Build(SceneData data, LoadSceneMode mode)
        {
            if (!data.valid) return;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in loaded.ToArray()) if (s != data) Unload(s);
                active = data;
            }
            if (active == null) active = data;
            var before = building;
            building = data;
            PlayerLoop.deferWake++;
            try { builders[data.name](); }
            finally { building = before; PlayerLoop.EndDefer(); }
        }

        static void Unload(SceneData data)
        {
            if (!data.valid) return;
            data.valid = false;
            loaded.Remove(data);
            if (active == data) active = loaded.FirstOrDefault();
            foreach (var go in PlayerLoop.objects.ToArray())
                if (!go.destroyed && go.tr.p is null && go.sceneData == data) PlayerLoop.DestroyNow(go);
        }

        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (!(go.tr.p is null)) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.sceneData = dontDestroy;
        }

        internal static void Reset()
        {
            builders.Clear();
            loaded.Clear();
            active = building = null;
        }
    }
}
