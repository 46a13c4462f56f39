// Stand-in for the Unity engine (not Unity's code): scenes kept by name and build index. Engine
// scenes are not written: the start and the tests register the build's scene names and, where a
// test needs one, a builder that creates its objects; an unknown scene loads empty.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal const int DontDestroyHandle = -1;
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        SceneManager.Loaded Info => SceneManager.Info(handle);
        public string name => handle == DontDestroyHandle ? "DontDestroyOnLoad" : Info?.name;
        /// <summary>
        /// The path always points into a fixed Assets/Scenes folder built from the name, while
        /// Unity returns the path where the scene asset actually lies.
        /// </summary>
        public string path => Info == null ? null : "Assets/Scenes/" + name + ".unity";
        public int buildIndex => handle == DontDestroyHandle ? -1 : SceneUtility.GetBuildIndexByScenePath(name);
        public bool isLoaded => Info != null;
        public bool IsValid() => Info != null || handle == DontDestroyHandle;
        public GameObject[] GetRootGameObjects()
        {
            var h = handle;
            return Engine.FindAll(typeof(GameObject), true).Cast<GameObject>().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public override bool Equals(object obj) => obj is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneUtility
    {
        /// <summary>The build index of a scene given by name or path; -1 for a scene not in the build.</summary>
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            var n = System.IO.Path.GetFileNameWithoutExtension(scenePath ?? "");
            return SceneManager.build.FindIndex(b => b.name == n);
        }
    }

    public static class SceneManager
    {
        internal class Loaded { public int handle; public string name; }
        internal class BuildScene { public string name; public Action<Scene> build; }

        internal static readonly List<BuildScene> build = new List<BuildScene>();
        static readonly List<Loaded> loaded = new List<Loaded>();
        static int nextHandle = 1, activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Stand-in only: adds a scene to the build (its index is the order of adding), with what builds its objects.</summary>
        public static void AddToBuild(string name, Action<Scene> builder = null)
        {
            var scene = build.FirstOrDefault(b => b.name == name);
            if (scene == null) build.Add(new BuildScene { name = name, build = builder });
            else if (builder != null) scene.build = builder;
        }

        internal static Loaded Info(int handle) => loaded.FirstOrDefault(l => l.handle == handle);

        internal static void Reset()
        {
            loaded.Clear();
            activeHandle = 0;
        }

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => build.Count;

        public static Scene GetActiveScene()
        {
            if (Info(activeHandle) == null)
            {
                // When the active handle matches no loaded scene, this stub makes the first loaded
                // scene active; if none is loaded yet, it first registers one named after build
                // scene 0 (or "Main" with an empty build). Unity always has its start scene
                // loaded, so it never needs this.
                if (loaded.Count == 0) loaded.Add(new Loaded { handle = nextHandle++, name = build.Count > 0 ? build[0].name : "Main" });
                activeHandle = loaded[0].handle;
            }
            return new Scene(activeHandle);
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            activeHandle = scene.handle;
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(loaded[index].handle);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(l => l.name == name)?.handle ?? 0);
        public static Scene GetSceneByBuildIndex(int index) => index >= 0 && index < build.Count ? GetSceneByName(build[index].name) : new Scene(0);

        static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= build.Count) throw new ArgumentException("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
            return build[buildIndex].name;
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Like Unity, LoadScene completes in the next frame.
            Engine.nextFrame.Add(() => DoLoad(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            void Try()
            {
                op.progress = 0.9f;
                if (!op.allowSceneActivation) { Engine.nextFrame.Add(Try); return; }
                DoLoad(sceneName, mode);
                op.progress = 1;
                op.isDone = true;
            }
            Engine.nextFrame.Add(Try);
            return op;
        }

        static void DoLoad(string sceneName, LoadSceneMode mode)
        {
            var n = System.IO.Path.GetFileNameWithoutExtension(sceneName);
            if (mode == LoadSceneMode.Single)
                foreach (var l in loaded.ToList()) Unload(l);
            var scene = new Loaded { handle = nextHandle++, name = n };
            loaded.Add(scene);
            int previous = activeHandle;
            activeHandle = scene.handle;
            build.FirstOrDefault(b => b.name == n)?.build?.Invoke(new Scene(scene.handle));
            if (mode == LoadSceneMode.Additive && Info(previous) != null) activeHandle = previous;
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            sceneLoaded?.Invoke(new Scene(scene.handle), mode);
        }

        static void Unload(Loaded l)
        {
            foreach (var go in new Scene(l.handle).GetRootGameObjects()) Engine.DestroyNow(go);
            loaded.Remove(l);
            if (activeHandle == l.handle) activeHandle = loaded.Count > 0 ? loaded[0].handle : 0;
            sceneUnloaded?.Invoke(new Scene(l.handle));
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(System.IO.Path.GetFileNameWithoutExtension(sceneName)));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var info = Info(scene.handle);
            if (info == null || loaded.Count < 2) return null;
            var op = new AsyncOperation();
            Engine.nextFrame.Add(() => { if (loaded.Contains(info)) Unload(info); op.progress = 1; op.isDone = true; });
            return op;
        }
    }
}
