// Stand-in for the Unity engine (not Unity's code): Transform tree and RectTransform values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position in the object tree. Positions and scales are plain values: the world position is the
    /// parent's world position plus the local position scaled by the parents' scales; rotation is
    /// stored but not composed.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Vector3 localScaleValue = Vector3.one;
        Vector3 localEulerValue;
        Quaternion localRotationValue = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPositionValue);
            set
            {
                if (parentValue == null) { localPositionValue = value; return; }
                localPositionValue = Divide(value - parentValue.position, parentValue.lossyScale);
            }
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 lossyScale => parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue);

        public Quaternion localRotation
        {
            get => localRotationValue;
            set { localRotationValue = value; localEulerValue = value.eulerAngles; }
        }

        /// <summary>Same value as localRotation: parent rotations are not composed.</summary>
        public Quaternion rotation
        {
            get => localRotation;
            set => localRotation = value;
        }

        public Vector3 localEulerAngles
        {
            // Returns the angles exactly as last set. Unity derives them from the rotation, so
            // setting (-90, 0, 0) reads back as (270, 0, 0) there but (-90, 0, 0) here.
            get => localEulerValue;
            set { localEulerValue = value; localRotationValue = Quaternion.Euler(value); }
        }

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentValue != null) t = t.parentValue;
                return t;
            }
        }

        public int childCount => children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves this object under the parent (null = scene root); keeps the world position and scale when asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentValue)) return;
            if (!ReferenceEquals(parent, null))
            {
                for (var t = parent; t != null; t = t.parentValue)
                    if (t == this) { Debug.LogError("SetParent: a transform cannot become a child of itself or of its descendants."); return; }
                if (parent.owner.isAsset != owner.isAsset)
                {
                    Debug.LogError("SetParent: cannot mix prefab asset objects and scene objects (" + name + " under " + parent.name + ").");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            Engine.Reparent(this, parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                localScaleValue = parentValue == null ? worldScale : Divide(worldScale, parentValue.lossyScale);
            }
            Engine.RefreshTree(owner);
        }

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);

        /// <summary>
        /// Finds a descendant by a relative path ("a/b"); inactive children are found too; empty
        /// segments (a trailing '/') are skipped.
        /// </summary>
        public Transform Find(string path)
        {
            if (path == null) return null;
            var segments = new List<string>();
            foreach (var s in path.Split('/'))
                if (s.Length > 0) segments.Add(s);
            return FindPath(this, segments, 0);
        }

        static Transform FindPath(Transform t, List<string> segments, int index)
        {
            if (index == segments.Count) return t;
            foreach (var child in t.children)
            {
                if (child.owner.name != segments[index]) continue;
                var found = FindPath(child, segments, index + 1);
                if (found != null) return found;
            }
            return null;
        }

        List<GameObject> SiblingList(out List<Transform> siblings)
        {
            siblings = parentValue?.children;
            return parentValue == null ? Engine.RootList(owner) : null;
        }

        public int GetSiblingIndex()
        {
            var roots = SiblingList(out var siblings);
            return siblings != null ? siblings.IndexOf(this) : roots != null ? roots.IndexOf(owner) : 0;
        }

        public void SetSiblingIndex(int index)
        {
            var roots = SiblingList(out var siblings);
            if (siblings != null) Move(siblings, this, index);
            else if (roots != null) Move(roots, owner, index);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        static void Move<T>(List<T> list, T item, int index)
        {
            if (!list.Remove(item)) return;
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, item);
        }

        /// <summary>Enumerates the children present when the loop starts, in sibling order.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal virtual void CopyValuesFrom(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localScaleValue = source.localScaleValue;
            localEulerValue = source.localEulerValue;
            localRotationValue = source.localRotationValue;
        }
    }

    /// <summary>UI transform. Size, pivot and anchored position are plain values.</summary>
    public sealed class RectTransform : Transform
    {
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        Vector2 anchoredPositionValue;
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => sizeDeltaValue = value;
        }

        public Vector2 anchoredPosition
        {
            get => anchoredPositionValue;
            // Stored apart from localPosition, so setting one leaves the other unchanged. In Unity
            // they move together.
            set => anchoredPositionValue = value;
        }

        public Vector2 pivot
        {
            get => pivotValue;
            set => pivotValue = value;
        }

        internal override void CopyValuesFrom(Transform source)
        {
            base.CopyValuesFrom(source);
            if (source is RectTransform r)
            {
                sizeDeltaValue = r.sizeDeltaValue;
                anchoredPositionValue = r.anchoredPositionValue;
                pivotValue = r.pivotValue;
            }
        }
    }
}
