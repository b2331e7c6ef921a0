// Stand-in for the Unity engine (not Unity's code): which fields count as serialised, how the
// serializer leaves them (no nulls), and Instantiate's deep copy with reference remapping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

// The serializable flags are read the way the engine serializer reads them, not for formatter use.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Serialization
    {
        /// <summary>
        /// Unity's serializer allows nesting to a depth of 10. This stub stops filling nested
        /// values once the depth passes 7, and copying returns null for them past that depth.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Instance fields that are public or [SerializeField], not [NonSerialized], static, const or
        /// readonly; most-derived declarations first.
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        list.Add(f);
                    }
                }
                var result = list.ToArray();
                fieldCache[type] = result;
                return result;
            }
        }

        static bool IsSystemType(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"));

        /// <summary>A [Serializable] plain class (not an engine object, delegate or framework type) stored by value.</summary>
        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsArray && (t.Attributes & TypeAttributes.Serializable) != 0
            && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(UnityEventBase).IsAssignableFrom(t) && !IsSystemType(t) && !t.IsGenericTypeDefinition;

        /// <summary>A [Serializable] struct of the game (engine structs such as Vector3 are plain values).</summary>
        internal static bool IsSerializableStruct(Type t) =>
            t.IsValueType && !t.IsPrimitive && !t.IsEnum && (t.Attributes & TypeAttributes.Serializable) != 0
            && !IsSystemType(t) && t.Assembly != typeof(Object).Assembly;

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        /// <summary>Would the serializer store a field of this type?</summary>
        internal static bool IsSerializedType(Type t, bool inCollection = false)
        {
            // decimal fields count as stored here, but Unity's serializer does not serialize
            // decimal. Such fields are filled and copied by Instantiate here, unlike Unity.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || IsSerializableStruct(t);
            if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t)) return !inCollection && IsSerializedType(ElementType(t), true);
            return IsSerializableClass(t);
        }

        /// <summary>Creates an instance with its parameterless constructor (any access), or an empty one without.</summary>
        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        /// <summary>
        /// Leaves serialised fields the way the serializer does: null strings become "", lists and
        /// arrays empty, UnityEvents and [Serializable] classes new instances (recursively, depth
        /// limited). Engine object references stay null.
        /// </summary>
        internal static void FillNullFields(object obj) => Fill(obj, 0);

        static void Fill(object obj, int depth)
        {
            if (obj == null || depth > MaxDepth) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var ft = f.FieldType;
                if (!IsSerializedType(ft)) continue;
                if (ft.IsValueType)
                {
                    if (IsSerializableStruct(ft))
                    {
                        object boxed = f.GetValue(obj);
                        Fill(boxed, depth + 1);
                        f.SetValue(obj, boxed);
                    }
                    continue;
                }
                object value = f.GetValue(obj);
                if (value == null)
                {
                    value = Empty(ft, depth);
                    if (value != null) f.SetValue(obj, value);
                }
                else
                {
                    FillInside(value, depth);
                }
            }
        }

        static void FillInside(object value, int depth)
        {
            var t = value.GetType();
            if (IsSerializableClass(t)) { Fill(value, depth + 1); return; }
            var elem = ElementType(t);
            if (elem == null || depth >= MaxDepth) return;
            if (IsSerializableClass(elem))
            {
                foreach (var item in (IEnumerable)value) if (item != null) Fill(item, depth + 1);
            }
            else if (IsSerializableStruct(elem))
            {
                var list = (IList)value;
                for (int i = 0; i < list.Count; i++)
                {
                    object boxed = list[i];
                    Fill(boxed, depth + 1);
                    list[i] = boxed;
                }
            }
        }

        static object Empty(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return t.IsAbstract ? null : New(t);
            if (IsSerializableClass(t) && depth < MaxDepth)
            {
                var value = New(t);
                Fill(value, depth + 1);
                return value;
            }
            return null;
        }

        // ---- copying ---------------------------------------------------------------------------

        /// <summary>Copies serialised fields; engine objects found in the map are replaced by their copies.</summary>
        internal static void CopyFields(object source, object target, IDictionary<object, object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                if (!IsSerializedType(f.FieldType)) continue;
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
        }

        static object CopyValue(object value, IDictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out var copy) ? copy : o;
            if (value is UnityEventBase ev) return ev.CopyPersistent(map);
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal) return value;
            if (depth > MaxDepth) return null;
            if (t.IsArray)
            {
                var source = (Array)value;
                var array = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) array.SetValue(CopyValue(source.GetValue(i), map, depth + 1), i);
                return array;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (IsSerializableStruct(t) || IsSerializableClass(t))
            {
                var copy = New(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }

    /// <summary>Instantiate: a live (or, in the asset scope, asset) deep copy of a GameObject hierarchy.</summary>
    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (Object.IsNull(parent)) parent = null;
            var sourceRoot = original as GameObject ?? (original as Component)?.owner;
            if (sourceRoot == null)
            {
                var copy = (Object)Serialization.New(original.GetType());
                Serialization.CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone;
            Engine.hold++;
            try
            {
                clone = CloneTree(sourceRoot, map, pairs, null);
                clone.name = sourceRoot.name + "(Clone)";
                foreach (var (from, to) in pairs)
                {
                    Serialization.CopyFields(from, to, map);
                    Serialization.FillNullFields(to);
                }
                var t = clone.transformValue;
                if (parent != null)
                {
                    if (parent.owner.isAsset != clone.isAsset)
                        Debug.LogError("Instantiate: parent " + parent.name + " is not in the same world as the copy; left at the root.");
                    else
                        Engine.Reparent(t, parent);
                }
                if (placed)
                {
                    t.position = position;
                    t.rotation = rotation;
                }
                else if (parent == null)
                {
                    t.position = sourceRoot.transformValue.position;
                }
            }
            finally
            {
                Engine.hold--;
            }
            if (Engine.hold == 0) Engine.RefreshTree(clone);
            if (original is GameObject) return (T)(Object)clone;
            return map.TryGetValue(original, out var c) ? (T)c : null;
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs, GameObject parentClone)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.tag = source.tag;
            go.activeSelfValue = source.activeSelfValue;
            if (source.transformValue is RectTransform) Engine.EnsureRectTransform(go);
            go.transformValue.CopyValuesFrom(source.transformValue);
            map[source.transformValue] = go.transformValue;
            if (parentClone != null) Engine.Reparent(go.transformValue, parentClone.transformValue);
            foreach (var c in source.components.ToArray())
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = Engine.CreateComponent(go, c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transformValue.children.ToArray())
                CloneTree(child.owner, map, pairs, go);
            return go;
        }
    }
}
