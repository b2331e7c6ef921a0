// Stand-in for the Unity engine (not Unity's code): scenes and scene loading.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>A scene handle; a scene that is not loaded gives an invalid handle.</summary>
    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
    }

    /// <summary>
    /// Scenes are built by the builders the host registered (EngineHost.RegisterScene). A load
    /// (always single mode) is applied at the start of the next frame: the objects of the loaded
    /// scenes are destroyed (not DontDestroyOnLoad ones), then the builder runs and the new
    /// objects get Awake/OnEnable before any Start.
    /// </summary>
    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public string name;
            public AsyncOperation operation;
        }

        static readonly List<PendingLoad> pending = new List<PendingLoad>();

        public static int sceneCount => Engine.loadedScenes.Count;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= Engine.loadedScenes.Count) throw new System.ArgumentException("Invalid scene index " + index);
            return new Scene(Engine.loadedScenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var s in Engine.loadedScenes)
                if (s.name == name) return new Scene(s);
            return default;
        }

        /// <summary>False (never an exception) for a scene that is not loaded.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded || !Engine.loadedScenes.Contains(scene.data)) return false;
            Engine.activeScene = scene.data;
            return true;
        }

        public static void LoadScene(string sceneName)
        {
            if (!Known(sceneName)) return;
            pending.Add(new PendingLoad { name = sceneName });
        }

        /// <summary>Progress holds at 0.9 while allowSceneActivation is false; the scene activates on the next frame after it is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation();
            pending.Add(new PendingLoad { name = sceneName, operation = op });
            return op;
        }

        static bool Known(string sceneName)
        {
            if (sceneName != null && Engine.sceneBuilders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
            return false;
        }

        /// <summary>Frame step: applies loads in request order; a held async load holds the ones after it.</summary>
        internal static void ApplyPending()
        {
            while (pending.Count > 0)
            {
                var load = pending[0];
                if (load.operation != null)
                {
                    if (load.operation.progressValue < 0.9f) load.operation.progressValue = 0.9f;
                    if (!load.operation.allowSceneActivation) return;
                }
                pending.RemoveAt(0);
                if (!Engine.sceneBuilders.TryGetValue(load.name, out var builder)) continue;
                Engine.UnloadScenes();
                Engine.BuildScene(load.name, builder);
                if (load.operation != null)
                {
                    load.operation.progressValue = 1f;
                    load.operation.done = true;
                }
            }
        }

        internal static void Reset() => pending.Clear();
    }
}
