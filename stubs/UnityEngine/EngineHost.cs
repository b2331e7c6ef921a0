// Stand-in for the Unity engine (not Unity's code): the calls that exist for the host only (the
// example program and the tests).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>
        /// Registers the builder of a scene. It creates the scene's objects; while it runs, components
        /// get no Awake/OnEnable. When it returns, every active object of the scene gets Awake and
        /// OnEnable (creation order), all before any Start.
        /// </summary>
        public static void RegisterScene(string name, System.Action builder)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            Engine.sceneBuilders[name] = builder ?? throw new ArgumentNullException(nameof(builder));
        }

        /// <summary>
        /// Asset name (Resources path or bundle asset name) to a new GameObject, or null. Objects made
        /// while it runs are prefab assets: in no scene, never awake, not found by Find. One asset per
        /// name is kept.
        /// </summary>
        public static void SetPrefabSource(Func<string, GameObject> source) => Engine.prefabSource = source;

        /// <summary>Reads PlayerPrefs from this JSON file (if it exists) and rewrites it on every Set.</summary>
        public static void SetPlayerPrefsFile(string path) => PlayerPrefs.SetFile(path);

        /// <summary>
        /// Runs one frame: waits for web requests in flight; advances time; applies a pending scene
        /// load; takes queued input; Start; Update; coroutines; end-of-frame coroutines; Destroys.
        /// </summary>
        public static void Step() => Engine.Step();

        /// <summary>
        /// Runs frames until that much scaled game time has passed (at least one frame). While
        /// Time.timeScale is 0 it counts unscaled time instead, so it always ends.
        /// </summary>
        public static void RunFor(float gameSeconds)
        {
            double startScaled = Time.timeValue, startUnscaled = Time.unscaledTimeValue;
            do
            {
                Engine.Step();
                if (Time.timeScale <= 0f && Time.unscaledTimeValue - startUnscaled >= gameSeconds - 1e-6) break;
            }
            while (Time.timeValue - startScaled < gameSeconds - 1e-6);
        }

        /// <summary>OnApplicationPause(paused) to every active, enabled MonoBehaviour.</summary>
        public static void SendApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);

        /// <summary>OnApplicationQuit to every active, enabled MonoBehaviour.</summary>
        public static void SendApplicationQuit() => Engine.Broadcast("OnApplicationQuit");

        /// <summary>Next frame: mouse button 0 goes down at this screen position; the frame after, it comes up.</summary>
        public static void Click(Vector2 screenPosition) => Input.QueueClick(screenPosition);

        /// <summary>Next frame: the key goes down (GetKeyDown is true for that frame only).</summary>
        public static void PressKey(KeyCode key) => Input.QueueKey(key);

        /// <summary>The names of the clips played with PlayOneShot since the last call, in order.</summary>
        public static List<string> TakeSoundEffectsPlayed()
        {
            var played = new List<string>(AudioSource.oneShotsPlayed);
            AudioSource.oneShotsPlayed.Clear();
            return played;
        }

        /// <summary>Root objects of the loaded scenes, then the DontDestroyOnLoad ones, in sibling order.</summary>
        public static List<GameObject> Roots() => Engine.Roots();

        /// <summary>The animator's current state name ("" for the default state).</summary>
        public static string AnimatorState(Animator animator) => Object.IsNull(animator) ? "" : animator.CurrentState;

        /// <summary>
        /// Destroys every object at once (OnDisable/OnDestroy) and clears scenes, coroutines, queued
        /// input, the one-shot clips played, PlayerPrefs (memory and file binding), registered scenes, the prefab source and the
        /// asset caches; time goes back to 0 with timeScale 1.
        /// </summary>
        public static void Reset()
        {
            PlayerPrefs.Reset(); // first, so OnDestroy handlers do not write to the old file
            Engine.Reset();
            Coroutines.Clear();
            SceneManagement.SceneManager.Reset();
            Networking.UnityWebRequest.Reset();
            Input.Reset();
            AudioSource.oneShotsPlayed.Clear();
            PlayerPrefs.Reset();
            Resources.Reset();
            Random.Reset();
            Time.Reset();
        }
    }
}
