// Stand-in for UnityEngine.Object (real): name, "null once destroyed" (==, !=, implicit bool, Equals),
// Instantiate (clones a hierarchy and its components' fields), Destroy (end of frame), DestroyImmediate,
// DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string objName;
        internal bool destroyed;

        public Object() { }

        public string name
        {
            get { return this is Component c && !(c.go is null) ? c.go.name : objName; }
            set { if (this is Component c && !(c.go is null)) c.go.name = value; else objName = value; }
        }

        internal static bool Alive(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool a = Alive(x), b = Alive(y);
            return a && b ? ReferenceEquals(x, y) : a == b;
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => Alive(exists);

        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj) => PlayerLoop.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => PlayerLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => SceneManager.KeepOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Cloner.Clone(original, position, rotation);

        public static Object FindObjectOfType(Type type) => PlayerLoop.FindAll(type, false).FirstOrDefault();
        // The array is of the type asked for, as Unity's (so "as Platform[]" works).
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = PlayerLoop.FindAll(type, false).ToArray();
            var array = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, array, found.Length);
            return array;
        }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => PlayerLoop.FindAll(typeof(T), false).Cast<T>().ToArray();
    }

    // Instantiate: clones the GameObject hierarchy, copies every instance field of each component (shallow),
    // remapping references into the clone (also inside arrays and Lists), then wakes the active clones.
    internal static class Cloner
    {
        public static T Clone<T>(T original, Vector3? pos, Quaternion? rot) where T : Object
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = original.ShallowCopy();
                copy.destroyed = false;
                CopyFields(original, copy, map, typeof(Object));
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject root;
            PlayerLoop.deferWake++;
            try
            {
                root = CloneTree(src, null, map);
                root.name = src.name + "(Clone)";
                var t = root.transform;
                t.lp = pos ?? src.transform.position;
                t.lr = rot ?? src.transform.rotation;
                t.ls = src.transform.lossyScale;
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component c && !(c is Transform))
                        CopyFields(c, kv.Value, map, typeof(Component));
            }
            finally { PlayerLoop.EndDefer(); }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { active = src.active, layer = src.layer };
            go.tag = src.tag;
            if (src.transform is RectTransform srt) go.AddComponent<RectTransform>().sd = srt.sd;
            var t = go.transform;
            t.lp = src.transform.lp; t.lr = src.transform.lr; t.ls = src.transform.ls;
            if (!(parent is null)) { t.p = parent; parent.children.Add(t); }
            map[src] = go;
            map[src.transform] = t;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed)
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType());
                    go.Attach(nc);
                    map[c] = nc;
                    if (nc is MonoBehaviour mb) PlayerLoop.Wake(mb);
                }
            foreach (var ch in src.transform.children) CloneTree(ch.go, t, map);
            return go;
        }

        // Copies the fields declared below `stop` (MonoBehaviour bookkeeping is skipped; Behaviour.enabled kept).
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map, Type stop)
        {
            if (from is Behaviour b) ((Behaviour)to).m_Enabled = b.m_Enabled;
            // Every instance field of each class in the chain is copied, private and unserialized
            // ones included, except delegates. Unity's Instantiate copies only serialized fields,
            // so there the clone's other fields start from their initializers. Here they share the
            // original's values instead, so a Dictionary field, for instance, is the same object
            // in both.
            for (var t = from.GetType(); t != null && t != stop && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var me)) copy.SetValue(me, i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in list) nl.Add(x is Object xo && map.TryGetValue(xo, out var xm) ? xm : x);
                return nl;
            }
            return v;
        }
    }
}
