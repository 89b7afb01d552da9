// Stand-in for the Unity engine (UnityEngine): Object (destroyed compares == null), GameObject,
// Component, Instantiate (clones the object tree and re-points references inside it), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool dead;
        [NonSerialized] internal readonly int id = ++count;
        [NonSerialized] string nm = "";
        static int count;
        public virtual string name { get => nm; set => nm = value; }

        static bool Null(Object o) => o is null || o.dead;
        public static bool operator ==(Object a, Object b) => Null(a) || Null(b) ? Null(a) && Null(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && dead;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0) { if (!(obj is null)) UnityStandIn.destroyQueue.Add((obj, UnityStandIn.now + t)); }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            T c = Clone(original, parent, false, false, true);
            var t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (!(t is null)) { t.position = position; t.rotation = rotation; }
            return Live(c);
        }

        // Clone: build the tree (not live), copy fields re-pointing inner references, place it, then go live (Awake).
        static T Clone<T>(T original, Transform parent, bool stays, bool keepWorld, bool defer = false) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            // Objects that are neither GameObjects nor Components get a shallow copy. The clone
            // shares arrays, lists and nested objects with the original. Unity copies their
            // serialized data into the clone.
            if (src is null) { var o = (T)original.MemberwiseClone(); o.dead = false; o.name = original.name + "(Clone)"; return o; }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc) foreach (var f in Fields(sc.GetType())) f.SetValue(kv.Value, Copy(f.GetValue(sc), map));
            root.name = src.name + "(Clone)";
            if (keepWorld) { root.transform.position = src.transform.position; root.transform.rotation = src.transform.rotation; }
            if (!(parent is null)) root.transform.SetParent(parent, stays);
            var res = (T)map[original];
            return defer ? res : Live(res);
        }

        static T Live<T>(T res) where T : Object
        {
            var root = res as GameObject ?? (res as Component)?.gameObject;
            if (root is null || UnityStandIn.building > 0) return res;
            var tree = root.Tree().ToList();
            foreach (var g in tree) { g.live = true; UnityStandIn.gos.Add(g); g.comps.ForEach(UnityStandIn.Track); }
            foreach (var g in tree) g.RefreshSelf();
            return res;
        }

        static GameObject CloneTree(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name, false) { self = s.self, layer = s.layer };
            map[s] = g;
            if (s.transform is RectTransform) g.ReplaceTransform(new RectTransform());
            map[s.transform] = g.transform;
            foreach (var c in s.comps.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g; g.comps.Add(n); map[c] = n;
            }
            foreach (var k in s.transform.kids)
            {
                var cg = CloneTree(k.gameObject, map);
                cg.transform.p = g.transform; g.transform.kids.Add(cg.transform);
            }
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();
        static readonly Assembly stubs = typeof(Object).Assembly;
        // Stand-in types keep all their state; game types follow Unity's rule (public or [SerializeField], serializable type).
        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var l = new List<FieldInfo>();
            for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (b.Assembly == stubs || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Ser(f.FieldType)))
                        l.Add(f);
            return fieldCache[t] = l.ToArray();
        }

        static bool Ser(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t.IsArray && Ser(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Ser(t.GetGenericArguments()[0])
            || !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
               && (t.Assembly == stubs && t.IsValueType || Deep(t));

        static bool Deep(Type t) => t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace?.StartsWith("UnityEngine") == true;

        static object Copy(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Delegate d:
                    return Delegate.Combine(d.GetInvocationList().Select(x => x.Target is Object t && map.TryGetValue(t, out var nt)
                        ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x).ToArray());
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(Copy(e, map));
                return nl;
            }
            if (t.IsValueType || !Deep(t)) return v;
            // Nested serializable objects keep shared references and cycles here, and every field
            // is copied, including private ones. Unity's serializer copies only the fields it
            // serializes and gives each reference its own copy.
            if (map.TryGetValue(v, out var done)) return done;
            var c = RuntimeHelpers.GetUninitializedObject(t);
            map[v] = c;
            for (var b = t; b != typeof(object); b = b.BaseType)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(c, Copy(f.GetValue(v), map));
            return c;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> comps = new();
        [NonSerialized] internal bool live, self = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, UnityStandIn.building == 0)
        {
            if (live) UnityStandIn.gos.Add(this);
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool live)
        {
            this.name = name; this.live = live;
            comps.Add(new Transform { go = this });
        }
        internal void ReplaceTransform(Transform t)
        {
            var o = transform;
            t.go = this; t.lp = o.lp; t.lr = o.lr; t.ls = o.ls; t.p = o.p; t.kids = o.kids;
            foreach (var k in t.kids) k.p = t;
            if (!(t.p is null)) t.p.kids[t.p.kids.IndexOf(o)] = t;
            comps[0] = t; o.dead = true;
        }

        public static GameObject Find(string name) => UnityStandIn.gos.FirstOrDefault(g => !g.dead && g.activeInHierarchy && g.name == name);

        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.p is null || transform.p.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            foreach (var g in Tree().ToList()) g.RefreshSelf();
        }
        internal void RefreshSelf() { foreach (var c in comps.ToArray()) (c as MonoBehaviour)?.Refresh(); }
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var k in transform.kids.ToArray()) foreach (var g in k.gameObject.Tree()) yield return g;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) { ReplaceTransform(new RectTransform()); return transform; }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this; comps.Add(c);
            if (live) { UnityStandIn.Track(c); (c as MonoBehaviour)?.Refresh(); }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.dead && type.IsInstanceOfType(c));
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.comps).Where(c => !c.dead).OfType<T>().ToArray();
        IEnumerable<GameObject> Walk(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var k in transform.kids.ToArray()) foreach (var g in k.gameObject.Walk(inactive)) yield return g;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }
}
