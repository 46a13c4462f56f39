// Stand-in for the Unity engine (not Unity's code): the object model. Unity's null (a destroyed
// object equals null and is false in `if (obj)`), Destroy at the end of the frame, Instantiate
// copying a hierarchy with references inside the copy pointing into the copy, Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored here, so any live object, asset or not, is
            // destroyed at once. Unity refuses to destroy an asset unless that argument is true.
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the hierarchy is marked even when target sits under a parent. Unity only
            // logs a warning for an object that is not itself a root or on one.
            if (go) go.transform.root.gameObject.sceneHandle = Scene.DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Engine.FindAll(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Engine.FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll(type, false).ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
            => Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
            => Cloner.Clone(original, parent, false, position, rotation);
    }

    /// <summary>Instantiate: copies a GameObject hierarchy (or a ScriptableObject) as Unity does.</summary>
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (!(original is GameObject) && !(original is Component))
            {
                // An asset (a ScriptableObject, a material...): its fields copied.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                (copy as ScriptableObject)?.Init();
                return copy;
            }
            var srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var dstRoot = CopyHierarchy(srcRoot, map);
            dstRoot.name = srcRoot.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            var t = dstRoot.transform;
            if (parent == null || worldStays)
            {
                t.localPosition = srcRoot.transform.position;
                t.localRotation = srcRoot.transform.rotation;
                t.localScale = srcRoot.transform.lossyScale;
            }
            if (parent != null) t.SetParent(parent, worldStays);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            Engine.Activate(dstRoot);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, false);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.activeSelfField = src.activeSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            ((RectTransform)dst.transform).CopyFrom((RectTransform)src.transform);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabledField = b.enabledField;
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
                CopyHierarchy(child.gameObject, map).transform.SetParent(dst.transform, false);
            return dst;
        }

        static readonly Assembly stubs = typeof(Object).Assembly;

        // Unity copies the serialized fields of the game's scripts (public or [SerializeField],
        // not [NonSerialized]); the stand-in's own components keep all their state.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var type = src.GetType(); type != null && type != typeof(Object) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                bool own = type.Assembly == stubs;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!own && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!own && !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, own));
                }
            }
        }

        /// <summary>Like Unity's serializer, a new script has no null serialized field: arrays and
        /// lists start empty, strings "", serializable classes as new objects.</summary>
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            // A call at depth 8 returns at once, so nested field levels 0 to 7 get values and
            // deeper ones stay null. Unity's serializer allows ten levels.
            if (depth > 7) return;
            for (var type = target.GetType(); type != null && type.Assembly != stubs && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null || !(f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)) continue;
                    var t = f.FieldType;
                    if (!Serializable(t) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t) && t.IsAbstract) continue;
                    object value = null;
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        value = Activator.CreateInstance(t, true);
                        if (!(value is IList) && !(value is Events.UnityEventBase)) InitSerializedFields(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            // Nested collections pass because the element type is checked again, so a List of
            // Lists or an array of arrays is treated as serializable and copied. Unity's
            // serializer skips such fields.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            // Any value type from a System namespace counts as serializable here, DateTime
            // included, though Unity does not serialize DateTime.
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return t.IsValueType;
            return t.IsSerializable || t.IsValueType && t.Namespace == "UnityEngine";
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool shallow)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                // A UnityEvent field gets a new, empty event of the same type, so listeners set up
                // on the original are not carried over. Unity copies the persistent listeners
                // along with the other serialized data.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, shallow), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) nl.Add(CopyValue(item, map, shallow));
                return nl;
            }
            if (shallow || t.IsValueType || !t.IsSerializable || typeof(Delegate).IsAssignableFrom(t)) return v;
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
