// Stand-in for the Unity engine (not Unity's code): object model (Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null and converts to false
    /// ("fake null"), although the C# reference is still there.
    /// </summary>
    public class Object
    {
        string objectName = "";
        internal bool isDestroyed;
        internal bool destroyPending;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? "";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        /// <summary>Destroys a GameObject (with its children) or a single component at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        /// <summary>Keeps the root of the given GameObject (or of the component's GameObject) through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object
            => Cloner.Instantiate(original, null, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Cloner.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Cloner.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => Cloner.Instantiate(original, parent, false, default, default);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformValue;
        internal bool activeSelfValue = true;
        internal SceneData scene;      // null for prefab assets
        internal bool isAsset;
        internal bool dying;           // being torn down right now
        internal long serial;          // creation order
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            base.name = name;
            var t = new Transform();
            t.owner = this;
            components.Add(t);
            transformValue = t;
            Engine.RegisterGameObject(this);
        }

        public Transform transform => transformValue;

        public string tag
        {
            get => tagValue;
            set => tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public bool activeSelf => activeSelfValue;

        /// <summary>True when this object and all its ancestors are active (always false for prefab assets).</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (isAsset) return false;
                for (var t = transformValue; t != null; t = t.parentValue)
                    if (!t.owner.activeSelfValue) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Engine.RefreshTree(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (!c.isDestroyed && c is T found) return found;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>Components of type T on this object and its active descendants.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>();
            CollectInChildren(this, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, List<T> result)
        {
            if (!go.activeSelfValue) return;
            foreach (var c in go.components)
                if (!c.isDestroyed && c is T found) result.Add(found);
            foreach (var child in go.transformValue.children.ToArray())
                CollectInChildren(child.owner, result);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        /// <summary>
        /// Finds an active object by name, or by path "a/b" (which may start at any object unless it
        /// has a leading '/'), over all loaded scenes and then the DontDestroyOnLoad objects.
        /// </summary>
        public static GameObject Find(string name) => Engine.Find(name);
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transformValue;

        internal override string GetName() => owner != null ? owner.name : base.GetName();

        internal override void SetName(string value)
        {
            if (owner != null) owner.name = value;
            else base.SetName(value);
        }

        public T GetComponent<T>() => owner == null ? default : owner.GetComponent<T>();

        public T[] GetComponentsInChildren<T>()
            => owner == null ? new T[0] : owner.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                EnabledChanged();
            }
        }

        internal virtual void EnabledChanged() { }

        public bool isActiveAndEnabled => m_Enabled && owner != null && !isDestroyed && owner.activeInHierarchy;
    }

    /// <summary>
    /// Base of the game's scripts. The engine calls its messages (Awake, OnEnable, Start, Update,
    /// OnDisable, OnDestroy, OnApplicationPause, OnApplicationQuit) by name. One made with `new`
    /// has no GameObject.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public MonoBehaviour() { }

        /// <summary>Runs the routine up to its first yield now; the frame loop resumes it later.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);

        /// <summary>Stops the coroutine; a null or finished handle is ignored.</summary>
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);

        public static void print(object message) => Debug.Log(message);

        internal override void EnabledChanged() => Engine.RefreshBehaviour(this);
    }

    /// <summary>Data asset. Fields the serializer would fill (lists, arrays, strings, serializable classes) start non-null.</summary>
    public class ScriptableObject : Object
    {
        protected ScriptableObject()
        {
            // Field initialisers of the subclass have already run here.
            Serialization.FillNullFields(this);
        }
    }
}
