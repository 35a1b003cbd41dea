// Stand-in for the Unity engine (not the engine): scenes and asset bundles. The world starts with
// one loaded scene, "Main". A loaded scene holds one blank root object named "Root"; loads finish
// at the end of the frame. An asset bundle is a text file whose lines are the scene paths it holds.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly int _handle;
        internal Scene(int handle) { _handle = handle; }

        public int handle { get { return _handle; } }
        public string name { get { return SceneManager.Data(_handle)?.name; } }
        public string path { get { return SceneManager.Data(_handle)?.path; } }
        public bool isLoaded { get { return SceneManager.Data(_handle)?.loaded ?? false; } }
        public bool IsValid() { return SceneManager.Data(_handle) != null; }

        public GameObject[] GetRootGameObjects()
        {
            int h = _handle;
            return Engine.objects.Where(g => g.sceneHandle == h && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a._handle == b._handle; }
        public static bool operator !=(Scene a, Scene b) { return a._handle != b._handle; }
        public override bool Equals(object o) { return o is Scene s && s._handle == _handle; }
        public override int GetHashCode() { return _handle; }
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public string name, path; public bool loaded; }

        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static int nextHandle;
        internal static int activeHandle;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event Events.UnityAction<Scene> sceneUnloaded;

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            scenes.Clear();
            nextHandle = 1;
            activeHandle = 1;
            scenes[nextHandle++] = new SceneData { name = "Main", path = "Main", loaded = true };
            sceneLoaded = null;
            sceneUnloaded = null;
        }

        internal static SceneData Data(int handle) { return scenes.TryGetValue(handle, out var d) ? d : null; }

        public static int sceneCount { get { return scenes.Values.Count(s => s.loaded); } }
        public static Scene GetActiveScene() { return new Scene(activeHandle); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            activeHandle = scene.handle;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Engine.endOfFrame.Add(() => Load(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            bool loaded = false;
            op.done = () => loaded;
            System.Action step = null;
            step = () =>
            {
                if (!op.allowSceneActivation) { Engine.endOfFrame.Add(step); return; }
                Load(sceneName, mode);
                loaded = true;
                op.RaiseCompleted();
            };
            Engine.endOfFrame.Add(step);
            return op;
        }

        /// <summary>
        /// Any name loads here, giving a scene that holds only a blank "Root" object; Unity logs an
        /// error and loads nothing for a scene that is not in the build settings or in a loaded
        /// bundle.
        /// </summary>
        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var h in scenes.Where(s => s.Value.loaded).Select(s => s.Key).ToList()) Unload(h);
            int handle = nextHandle++;
            scenes[handle] = new SceneData { name = Path.GetFileNameWithoutExtension(sceneName), path = sceneName, loaded = true };
            var root = new GameObject("Root");
            root.sceneHandle = handle;
            if (mode == LoadSceneMode.Single) activeHandle = handle;
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        static void Unload(int handle)
        {
            var scene = new Scene(handle);
            foreach (var go in scene.GetRootGameObjects()) Engine.DestroyNow(go);
            scenes[handle].loaded = false;
            if (activeHandle == handle) activeHandle = scenes.FirstOrDefault(s => s.Value.loaded).Key;
            sceneUnloaded?.Invoke(scene);
        }

        /// <summary>
        /// Unloads whatever scene it is given, even the only loaded one, while Unity refuses to
        /// unload the last loaded scene and returns null.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            bool done = false;
            op.done = () => done;
            Engine.endOfFrame.Add(() => { if (scene.isLoaded) Unload(scene.handle); done = true; op.RaiseCompleted(); });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var h = scenes.FirstOrDefault(s => s.Value.loaded && (s.Value.name == sceneName || s.Value.path == sceneName)).Key;
            return UnloadSceneAsync(new Scene(h));
        }
    }
}

namespace UnityEngine
{
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public sealed class AssetBundle : Object
    {
        string[] scenePaths = new string[0];

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var lines = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { name = Path.GetFileName(path), scenePaths = lines };
        }

        /// <summary>
        /// The file is read synchronously inside this call, so assetBundle is already set on the
        /// returned request, unlike Unity, where it is filled in when the load completes.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
        }

        public string[] GetAllScenePaths() { return (string[])scenePaths.Clone(); }
        public bool isStreamedSceneAssetBundle { get { return scenePaths.Length > 0; } }
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}
