// Stand-in for the Unity engine's object model (UnityEngine.CoreModule): objects that can be
// destroyed and then compare equal to null, copying of whole hierarchies, and the lookups
// the plug-in calls. Written from its callers; no engine code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        // Every object that lives: scene objects, assets and inactive ones.
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;
        string objectName = "";

        public Object() { live.Add(this); }

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags;

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }

        // There are no scene loads in this stand-in, so every object already survives them.
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return Copy(original, null, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Copy(original, parent, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return Copy(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return Copy(original, parent, true, position, rotation); }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) { Engine.doomed.Add(obj); }

        /// <summary>
        /// No OnDisable or OnDestroy message reaches destroyed scripts here, unlike Unity, which
        /// calls them; a Transform passed on its own is also removed, where Unity refuses and logs
        /// an error.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.components.ToArray()) Gone(c);
                go.components.Clear();
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            }
            var comp = obj as Component;
            if (comp != null) comp.gameObject.components.Remove(comp);
            Gone(obj);
        }

        static void Gone(Object o) { o.destroyed = true; live.Remove(o); }

        /// <summary>Active objects in the scene only: no assets, nothing inactive.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().Where(o => (o as Component)?.gameObject.activeInHierarchy ?? (o as GameObject)?.activeInHierarchy ?? false).ToArray();
        }

        static T Copy<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = (original as GameObject) ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An asset such as an Item: a copy of its fields.
                var flat = (T)original.MemberwiseClone();
                flat.destroyed = false;
                live.Add(flat);
                flat.name = original.name + "(Clone)";
                return flat;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(srcGo, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            root.name = srcGo.name + "(Clone)";
            root.transform.SetParent(parent, false);
            if (placed) { root.transform.position = position; root.transform.rotation = rotation; }
            Engine.AwakeTree(root);
            return (T)map[original];
        }

        // Attaching wakes nothing: Copy wakes the whole copy once it is wired.
        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            map[src] = go;
            Transform s = src.transform, t = go.transform;
            map[s] = t;
            t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in s.children) CopyTree(child.gameObject, map).transform.SetParent(t, false);
            go.activeSelf = src.activeSelf;
            return go;
        }

        // Every field below Component, but those the engine keeps ([NonSerialized]) and those
        // the constructor sets once (readonly). References into the copied hierarchy, arrays
        // and lists included, point at the copies.
        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            // Private fields without SerializeField are copied too, and dictionaries or plain
            // class objects are shared with the source, unlike Unity, which copies only serialized
            // fields.
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if (o != null) return map.TryGetValue(o, out Object c) ? c : o;
            var array = v as Array;
            if (array != null)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            var list = v as IList;
            if (list != null && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(Remap(e, map));
                return copy;
            }
            return v;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new asset here, unlike Unity, which calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.live.OfType<T>().ToArray(); }
    }
}
