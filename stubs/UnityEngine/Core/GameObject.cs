// Stand-in for UnityEngine.GameObject (real): components, active self / in hierarchy (Awake/OnEnable/OnDisable
// as Unity sends them), tag, layer, scene, AddComponent (RequireComponent honoured; RectTransform replaces the
// Transform), GetComponent(s)(InChildren/InParent), Find by name or "/"-path, FindGameObjectWithTag(s), SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool active = true;
        internal SceneData sceneData;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            sceneData = SceneManager.ForNewObject;
            PlayerLoop.objects.Add(this);
            tr = new Transform();
            Attach(tr);
        }

        public GameObject gameObject => this;
        public Transform transform => tr;
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which logs an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string tag) => this.tag == tag;
        public Scene scene => new Scene(RootGo.sceneData);
        internal GameObject RootGo { get { var t = tr; while (!(t.p is null)) t = t.p; return t.go; } }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.p is null || tr.p.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            if (value) PlayerLoop.Activate(this); else PlayerLoop.Deactivate(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.behaviours.Add(mb);
            if (c is Rigidbody2D rb) PlayerLoop.bodies.Add(rb);
            if (c is Collider2D col) PlayerLoop.colliders.Add(col);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.type) == null) AddComponent(rc.type);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(tr is RectTransform)) ReplaceTransform(new RectTransform());
                return tr;
            }
            var c = (Component)Activator.CreateInstance(componentType);
            Attach(c);
            if (c is MonoBehaviour mb) PlayerLoop.Wake(mb);
            return c;
        }

        void ReplaceTransform(Transform nt)
        {
            var old = tr;
            nt.lp = old.lp; nt.lr = old.lr; nt.ls = old.ls; nt.p = old.p;
            nt.children.AddRange(old.children);
            foreach (var ch in old.children) ch.p = nt;
            if (!(old.p is null)) old.p.children[old.p.children.FindIndex(x => ReferenceEquals(x, old))] = nt;
            nt.go = this;
            components[0] = nt;
            tr = nt;
            old.destroyed = true;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default(T); }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();   // host-side helper
        public T GetComponentInChildren<T>() { var l = new List<T>(); Collect(l, false, true); return l.FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        /// <summary>
        /// This includeInactive overload is internal here, where Unity's GameObject offers it
        /// publicly; code outside this assembly reaches it through
        /// Component.GetComponentsInChildren(bool).
        /// </summary>
        internal T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive, false); return l.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; !(t is null); t = t.p)
                if (t.go.activeInHierarchy)
                    foreach (var c in t.go.components) if (c is T r && !c.destroyed) return r;
            return default(T);
        }

        // Depth-first, self first; inactive objects (and their children) only when includeInactive.
        void Collect<T>(List<T> into, bool inactive, bool first)
        {
            if (!inactive && !activeInHierarchy) return;
            foreach (var c in components)
                if (c is T t && !c.destroyed) { into.Add(t); if (first) return; }
            foreach (var ch in tr.children)
            {
                ch.go.Collect(into, inactive, first);
                if (first && into.Count > 0) return;
            }
        }

        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split('/');
            foreach (var go in PlayerLoop.objects)
            {
                if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                var t = go.tr;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.p; ok = !(t is null) && t.go.name == parts[i]; }
                if (ok && (!rooted || t.p is null)) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that was never defined just matches nothing here, giving an empty array (and null
        /// from FindGameObjectWithTag), unlike Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => PlayerLoop.objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();

        // Calls the named method (any access) on every MonoBehaviour of this object, as Unity's SendMessage.
        public void SendMessage(string methodName) => Send(methodName, null, false);
        public void SendMessage(string methodName, object value) => Send(methodName, value, true);
        void Send(string methodName, object value, bool hasValue)
        {
            bool any = false;
            foreach (var c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                var mi = hasValue
                    ? PlayerLoop.FindMethod(mb.GetType(), methodName, 1) ?? PlayerLoop.FindMethod(mb.GetType(), methodName, 0)
                    : PlayerLoop.FindMethod(mb.GetType(), methodName, 0) ?? PlayerLoop.FindMethod(mb.GetType(), methodName, 1);
                if (mi == null) continue;
                any = true;
                PlayerLoop.Call(mb, mi, mi.GetParameters().Length == 1 ? new[] { value } : null, out _);
            }
            if (!any) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
