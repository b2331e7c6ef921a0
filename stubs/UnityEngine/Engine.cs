// Stand-in for the Unity engine (not Unity's code): the world (scenes, object registry), component
// lifecycle and message dispatch, and the frame loop.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A loaded scene: its root objects in sibling order.</summary>
    internal sealed class SceneData
    {
        public readonly string name;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();

        public SceneData(string name) { this.name = name; }
    }

    internal static class Engine
    {
        // ---- world -------------------------------------------------------------------------
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static SceneData activeScene;
        internal static SceneData dontDestroyScene;
        static long nextSerial;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();

        /// <summary>While above zero, components get no Awake/OnEnable (scene building, cloning).</summary>
        internal static int hold;
        /// <summary>While above zero, new GameObjects are prefab assets (the host's prefab source is running).</summary>
        static int assetScope;

        internal static readonly Dictionary<string, System.Action> sceneBuilders = new Dictionary<string, System.Action>();
        internal static Func<string, GameObject> prefabSource;
        static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();

        internal enum Phase { None, Scenes, Start, Update, Coroutines, EndOfFrame, Destroy }
        internal static Phase phase = Phase.None;
        internal static bool InFrame => phase != Phase.None;

        static Engine() { ResetWorld(); }

        static void ResetWorld()
        {
            loadedScenes.Clear();
            activeScene = new SceneData("");
            loadedScenes.Add(activeScene);
            dontDestroyScene = new SceneData("DontDestroyOnLoad");
        }

        internal static void RegisterGameObject(GameObject go)
        {
            go.serial = ++nextSerial;
            if (assetScope > 0)
            {
                go.isAsset = true;
                return;
            }
            go.scene = activeScene;
            activeScene.roots.Add(go);
        }

        /// <summary>Loaded scenes, then the DontDestroyOnLoad objects.</summary>
        internal static IEnumerable<SceneData> SearchScenes()
        {
            foreach (var s in loadedScenes.ToArray()) yield return s;
            yield return dontDestroyScene;
        }

        internal static List<GameObject> RootList(GameObject go) => go.scene?.roots;

        internal static void Reparent(Transform t, Transform newParent)
        {
            var go = t.owner;
            if (t.parentValue != null) t.parentValue.children.Remove(t);
            else go.scene?.roots.Remove(go);
            t.parentValue = newParent;
            if (newParent != null)
            {
                newParent.children.Add(t);
                SetScene(go, newParent.owner.scene);
            }
            else
            {
                go.scene?.roots.Add(go);
            }
        }

        static void SetScene(GameObject go, SceneData scene)
        {
            go.scene = scene;
            foreach (var child in go.transformValue.children) SetScene(child.owner, scene);
        }

        /// <summary>Active objects (depth first, sibling order) of every loaded scene and of DontDestroyOnLoad.</summary>
        internal static IEnumerable<GameObject> ActiveObjects()
        {
            foreach (var scene in SearchScenes())
                foreach (var root in scene.roots.ToArray())
                    foreach (var go in ActiveTree(root))
                        yield return go;
        }

        static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            if (go.isDestroyed || !go.activeSelfValue) yield break;
            yield return go;
            foreach (var child in go.transformValue.children.ToArray())
                foreach (var g in ActiveTree(child.owner))
                    yield return g;
        }

        internal static GameObject Find(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            bool rooted = path[0] == '/';
            var segments = new List<string>();
            foreach (var s in path.Split('/'))
                if (s.Length > 0) segments.Add(s);
            if (segments.Count == 0) return null;
            foreach (var scene in SearchScenes())
            {
                foreach (var root in scene.roots.ToArray())
                {
                    if (rooted)
                    {
                        if (root.name != segments[0] || !root.activeSelfValue) continue;
                        var t = MatchPath(root.transformValue, segments, 1);
                        if (t != null) return t.owner;
                        continue;
                    }
                    foreach (var go in ActiveTree(root))
                    {
                        if (go.name != segments[0]) continue;
                        var t = MatchPath(go.transformValue, segments, 1);
                        if (t != null) return t.owner;
                    }
                }
            }
            return null;
        }

        static Transform MatchPath(Transform t, List<string> segments, int index)
        {
            if (!t.owner.activeSelfValue) return null;
            if (index == segments.Count) return t;
            foreach (var child in t.children)
            {
                if (child.owner.name != segments[index]) continue;
                var found = MatchPath(child, segments, index + 1);
                if (found != null) return found;
            }
            return null;
        }

        // ---- components ----------------------------------------------------------------------

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go)) { Debug.LogError("AddComponent on a destroyed GameObject."); return null; }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericTypeDefinition)
            {
                Debug.LogError("AddComponent: " + type + " is not a concrete component type.");
                return null;
            }
            if (type == typeof(Transform)) return go.transformValue;
            if (type == typeof(RectTransform)) return EnsureRectTransform(go);

            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in req.Types())
                    if (go.GetComponent(needed) == null) AddComponent(go, ConcreteType(needed));

            // There is no [DisallowMultipleComponent] check here. Unity refuses a second such
            // component on one object and logs an error, but this code adds it anyway.
            var c = CreateComponent(go, type);
            Serialization.FillNullFields(c);
            if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            return c;
        }

        /// <summary>An abstract required type (e.g. TMP_Text) is met with its first concrete subclass.</summary>
        static Type ConcreteType(Type t)
        {
            if (!t.IsAbstract) return t;
            foreach (var candidate in t.Assembly.GetTypes())
                if (!candidate.IsAbstract && t.IsAssignableFrom(candidate)) return candidate;
            return t;
        }

        /// <summary>Creates the component on the object without messages or field filling.</summary>
        internal static Component CreateComponent(GameObject go, Type type)
        {
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            c.owner = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            return c;
        }

        /// <summary>Turns the object's plain Transform into a RectTransform, keeping tree and values.</summary>
        internal static RectTransform EnsureRectTransform(GameObject go)
        {
            if (go.transformValue is RectTransform existing) return existing;
            var old = go.transformValue;
            var rt = new RectTransform();
            rt.owner = go;
            rt.CopyValuesFrom(old);
            rt.parentValue = old.parentValue;
            if (old.parentValue != null)
            {
                var siblings = old.parentValue.children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (var child in old.children)
            {
                child.parentValue = rt;
                rt.children.Add(child);
            }
            old.children.Clear();
            go.components[0] = rt;
            go.transformValue = rt;
            old.isDestroyed = true;
            return rt;
        }

        // ---- lifecycle -----------------------------------------------------------------------

        /// <summary>Brings every MonoBehaviour of the object and its descendants in line with its active/enabled state.</summary>
        internal static void RefreshTree(GameObject go)
        {
            if (go.isAsset || go.isDestroyed) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            foreach (var child in go.transformValue.children.ToArray())
                RefreshTree(child.owner);
        }

        static bool IsLive(MonoBehaviour mb)
        {
            var go = mb.owner;
            return go != null && !mb.isDestroyed && !go.isDestroyed && !go.dying && go.activeInHierarchy;
        }

        /// <summary>
        /// Awake (once) then OnEnable when the component is live and enabled; OnDisable when it stops
        /// being so; coroutines end when its object is no longer active.
        /// </summary>
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.owner == null || mb.isDestroyed || mb.owner.isAsset) return;
            if (!IsLive(mb))
            {
                if (mb.enableSent)
                {
                    mb.enableSent = false;
                    Send(mb, "OnDisable");
                }
                Coroutines.StopAll(mb);
                return;
            }
            if (hold > 0) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                if (!IsLive(mb)) { RefreshBehaviour(mb); return; }
            }
            bool wanted = mb.enabled;
            if (wanted && !mb.enableSent)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
            else if (!wanted && mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        /// <summary>Awake/OnEnable for every live object, in creation order (used when a hold ends).</summary>
        internal static void WakeAll()
        {
            var all = new List<GameObject>();
            foreach (var scene in SearchScenes())
                foreach (var root in scene.roots)
                    CollectTree(root, all);
            all.Sort((a, b) => a.serial.CompareTo(b.serial));
            foreach (var go in all)
            {
                if (go.isDestroyed) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb) RefreshBehaviour(mb);
            }
        }

        internal static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transformValue.children) CollectTree(child.owner, into);
        }

        internal static void Destroy(Object obj)
        {
            if (Object.IsNull(obj) || obj.destroyPending) return;
            var go = obj as GameObject ?? (obj as Component)?.owner;
            if (go != null && go.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted (" + obj.name + ").");
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
                return;
            }
            obj.destroyPending = true;
            destroyQueue.Add(obj);
        }

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        /// <summary>OnDisable for enabled components, then OnDestroy for awoken ones; the objects then compare equal to null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            if (obj is GameObject root)
            {
                var tree = new List<GameObject>();
                CollectTree(root, tree);
                foreach (var g in tree) g.dying = true;
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.enableSent)
                        {
                            mb.enableSent = false;
                            Send(mb, "OnDisable");
                        }
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.StopAll(mb);
                            if (mb.awoken && !mb.isDestroyed) Send(mb, "OnDestroy");
                        }
                var t = root.transformValue;
                if (t.parentValue != null) t.parentValue.children.Remove(t);
                else root.scene?.roots.Remove(root);
                foreach (var g in tree)
                {
                    foreach (var c in g.components) c.isDestroyed = true;
                    g.isDestroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.enableSent)
                    {
                        mb.enableSent = false;
                        Send(mb, "OnDisable");
                    }
                    Coroutines.StopAll(mb);
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.owner?.components.Remove(c);
                c.isDestroyed = true;
            }
            else
            {
                obj.isDestroyed = true;
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.owner;
            if (Object.IsNull(go) || go.isAsset) return;
            // A child object moves its whole hierarchy, root included, into DontDestroyOnLoad
            // here. Unity only warns for a non-root object and leaves it in its scene.
            var root = go.transformValue.root.owner;
            if (root.scene == dontDestroyScene) return;
            root.scene?.roots.Remove(root);
            dontDestroyScene.roots.Add(root);
            SetScene(root, dontDestroyScene);
        }

        /// <summary>Destroys every object of the loaded scenes (not DontDestroyOnLoad ones) at once.</summary>
        internal static void UnloadScenes()
        {
            foreach (var scene in loadedScenes.ToArray())
            {
                // Objects made by OnDisable/OnDestroy while unloading land in this scene too.
                for (int round = 0; round < 10 && scene.roots.Count > 0; round++)
                    foreach (var root in scene.roots.ToArray()) DestroyNow(root);
                scene.loaded = false;
            }
            loadedScenes.Clear();
        }

        /// <summary>Makes a new scene active, runs its builder with messages held, then wakes its objects.</summary>
        internal static void BuildScene(string name, System.Action builder)
        {
            var scene = new SceneData(name);
            loadedScenes.Add(scene);
            activeScene = scene;
            Time.LevelLoaded();
            hold++;
            try { builder(); }
            catch (Exception e) { LogException(e, "scene builder '" + name + "'"); }
            finally { hold--; }
            if (hold == 0) WakeAll();
        }

        // ---- prefab assets -------------------------------------------------------------------

        /// <summary>The host's prefab for an asset name (cached: one asset per name), or null.</summary>
        internal static GameObject LoadPrefab(string assetName)
        {
            if (prefabCache.TryGetValue(assetName, out var cached) && !Object.IsNull(cached)) return cached;
            if (prefabSource == null) return null;
            GameObject go = null;
            assetScope++;
            try { go = prefabSource(assetName); }
            catch (Exception e) { LogException(e, "prefab source for '" + assetName + "'"); }
            finally { assetScope--; }
            if (!Object.IsNull(go)) prefabCache[assetName] = go;
            return Object.IsNull(go) ? null : go;
        }

        // ---- messages ------------------------------------------------------------------------

        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// The most-derived instance method of that name (any access level) whose parameters match
        /// the message; a hidden base declaration is not called.
        /// </summary>
        static MethodInfo FindMessage(Type type, string name, Type[] parameters)
        {
            if (messageCache.TryGetValue((type, name), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    var ps = m.GetParameters();
                    if (ps.Length != parameters.Length) continue;
                    bool match = true;
                    for (int i = 0; i < ps.Length; i++)
                        if (ps[i].ParameterType != parameters[i]) match = false;
                    if (match) { found = m; break; }
                }
            }
            messageCache[(type, name)] = found;
            return found;
        }

        internal static bool HasMessage(MonoBehaviour mb, string name) => FindMessage(mb.GetType(), name, Type.EmptyTypes) != null;

        /// <summary>Calls a message if the script declares it; an exception is logged and swallowed.</summary>
        internal static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            var signature = args.Length == 0 ? Type.EmptyTypes : Array.ConvertAll(args, a => a.GetType());
            var m = FindMessage(mb.GetType(), name, signature);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, args.Length == 0 ? null : args);
                if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e, mb.GetType().Name + "." + name);
            }
        }

        /// <summary>Writes an exception raised by game code as one error line.</summary>
        internal static void LogException(Exception e, string where)
        {
            string at = "";
            if (e.StackTrace != null)
            {
                foreach (var line in e.StackTrace.Split('\n'))
                {
                    var l = line.Trim();
                    if (l.Length == 0) continue;
                    at = " " + l;
                    break;
                }
            }
            // Only the first stack-trace line is kept here, while Unity's own log of an exception
            // carries the full trace.
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + where + ")" + at);
        }

        // ---- frame loop ----------------------------------------------------------------------

        static bool Eligible(MonoBehaviour mb) =>
            !mb.isDestroyed && mb.owner != null && mb.awoken && mb.enabled && IsLive(mb);

        internal static void Step()
        {
            if (InFrame)
            {
                Debug.LogError("EngineHost.Step called from inside a frame; ignored.");
                return;
            }
            Networking.UnityWebRequest.CompleteInFlight();
            try
            {
                Time.Advance();
                phase = Phase.Scenes;
                SceneManagement.SceneManager.ApplyPending();
                Input.BeginFrame();

                phase = Phase.Start;
                for (int pass = 0; pass < 10; pass++)
                {
                    bool any = false;
                    foreach (var mb in behaviours.ToArray())
                    {
                        if (mb.started || !Eligible(mb)) continue;
                        mb.started = true;
                        any = true;
                        Send(mb, "Start");
                    }
                    if (!any) break;
                }

                // This loop sends Update only. Unity also calls FixedUpdate and LateUpdate each
                // frame, but this loop sends neither.
                phase = Phase.Update;
                foreach (var mb in behaviours.ToArray())
                    if (mb.started && Eligible(mb) && HasMessage(mb, "Update")) Send(mb, "Update");

                phase = Phase.Coroutines;
                Coroutines.RunFrame();

                phase = Phase.EndOfFrame;
                Coroutines.RunEndOfFrame();

                phase = Phase.Destroy;
                ProcessDestroyQueue();
                behaviours.RemoveAll(mb => mb.isDestroyed);
            }
            finally
            {
                phase = Phase.None;
            }
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.awoken && mb.isActiveAndEnabled && IsLive(mb)) Send(mb, message, args);
        }

        internal static List<GameObject> Roots()
        {
            var list = new List<GameObject>();
            foreach (var scene in SearchScenes())
                foreach (var root in scene.roots)
                    if (!root.isDestroyed) list.Add(root);
            return list;
        }

        /// <summary>Destroys every object at once and forgets scenes, coroutines, builders and caches.</summary>
        internal static void Reset()
        {
            destroyQueue.Clear();
            hold = 0;
            assetScope = 0;
            phase = Phase.None;
            // Objects made by OnDisable/OnDestroy while tearing down are destroyed too.
            for (int round = 0; round < 10; round++)
            {
                bool any = false;
                foreach (var scene in SearchScenes())
                    foreach (var root in scene.roots.ToArray())
                    {
                        DestroyNow(root);
                        any = true;
                    }
                if (!any) break;
            }
            behaviours.Clear();
            destroyQueue.Clear();
            ResetWorld();
            sceneBuilders.Clear();
            prefabSource = null;
            prefabCache.Clear();
        }
    }
}
