// Stand-in for the Unity engine API: Object, GameObject, Component, Behaviour, MonoBehaviour, the message calls and UnityException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly object Registry = new object();
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<Object> ToDestroy = new List<Object>();
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return a ? ReferenceEquals(a, b) : !b; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : o == null && !this; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object o) { lock (Registry) ToDestroy.Add(o); }

        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            var go = o as GameObject;
            if (go == null) { if (o is Component component) component.Kill(); else o.destroyed = true; return; }
            foreach (var c in go.Components()) c.Kill();
            foreach (Transform child in go.transform) DestroyImmediate(child.gameObject);
            go.destroyed = go.transform.destroyed = true;
            go.transform.SetParent(null);
            lock (Registry) All.Remove(go);
        }

        // As in Unity: finding or creating objects off the main thread (the one the host runs on) throws.
        internal static void MainThreadOnly(string what)
        {
            var main = Host.mainThread;
            if (main != null && main != Thread.CurrentThread)
                throw new UnityException(what + " can only be called from the main thread.");
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            MainThreadOnly("FindObjectsOfType");
            lock (Registry)
                return All.Where(g => g.activeInHierarchy).SelectMany(g => new Object[] { g }.Concat(g.components)).OfType<T>().ToArray();
        }

        // Copies the GameObject tree of original (a GameObject or a Component) under parent, then wakes the copies.
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Clone(root, map);
            copy.name = root.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform))
                    Serialization.CopyFields(c, pair.Value, map);
            copy.transform.SetParent(parent);
            if (copy.activeInHierarchy) copy.Wake();
            return (T)map[original];
        }

        static GameObject Clone(GameObject go, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.name) { tag = go.tag };
            copy.active = go.active;
            map[go] = copy;
            map[go.transform] = copy.transform;
            copy.transform.localPosition = go.transform.localPosition;
            copy.transform.localRotation = go.transform.localRotation;
            foreach (var c in go.components.Where(c => !(c is Transform)))
            {
                // The shallow clone also carries over private fields that are not serialized, and
                // Instantiate then overwrites only the serialized ones; in a Unity copy, such
                // fields start from their initial values, as on a new instance.
                var cc = (Component)c.MemberwiseClone();
                cc.gameObject = copy;
                cc.awoken = cc.started = false;
                lock (Registry) copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in go.transform) Clone(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name = "New Game Object")
        {
            MainThreadOnly("new GameObject");
            this.name = name;
            transform = new Transform { gameObject = this, awoken = true };
            components.Add(transform);
            lock (Registry) All.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == active) return;
            var was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            if (value) Wake();
            else Disable();
        }

        // Awake (once) and OnEnable on every component of the active part of this tree.
        internal void Wake()
        {
            foreach (var c in Components())
            {
                if (!c.awoken) { c.awoken = true; c.Send("Awake"); }
                if (c is Behaviour b && b.enabled && c) c.Send("OnEnable");
            }
            foreach (Transform child in transform) if (child.gameObject.active) child.gameObject.Wake();
        }

        internal void Disable()
        {
            foreach (var c in Components()) if (c is Behaviour b && b.enabled && c.awoken) c.Send("OnDisable");
            foreach (Transform child in transform) if (child.gameObject.active) child.gameObject.Disable();
        }

        internal Component[] Components() { lock (Registry) return components.ToArray(); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            MainThreadOnly("AddComponent");
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serialization.Init(c, 0);
            lock (Registry) components.Add(c);
            if (activeInHierarchy)
            {
                c.awoken = true;
                c.Send("Awake");
                if (c && c is Behaviour b && b.enabled) c.Send("OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() { return Components().OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // Only a whole-name match counts here, and the thread is not checked, whereas Unity
            // reads a name containing '/' as a path down the hierarchy and throws when called off
            // the main thread.
            lock (Registry) return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that was never defined gives an empty array in this stub, unlike Unity, which
            // throws a UnityException for a tag missing from the Tag Manager.
            lock (Registry) return All.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        internal new object MemberwiseClone() { return base.MemberwiseClone(); }

        internal void Kill()
        {
            // A Transform is skipped silently here, whereas Unity refuses to destroy one and logs
            // an error.
            if (destroyed || this is Transform) return;
            if (awoken && this is Behaviour b && b.enabled && gameObject.activeInHierarchy) Send("OnDisable");
            if (awoken) Send("OnDestroy");
            destroyed = true;
            lock (Registry) gameObject.components.Remove(this);
        }

        static readonly Dictionary<string, MethodInfo> Messages = new Dictionary<string, MethodInfo>();

        // Calls a message (Awake, Start, Update, ...) found by name on the class or its bases, public or not.
        internal void Send(string message)
        {
            MethodInfo m;
            var key = GetType().FullName + "." + message;
            lock (Messages)
                if (!Messages.TryGetValue(key, out m))
                {
                    for (var t = GetType(); m == null && t != typeof(Component); t = t.BaseType)
                        m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    Messages[key] = m;
                }
            if (m == null) return;
            // A message that returns IEnumerator, such as a Start written as a coroutine, is only
            // called here, so its body never runs, whereas Unity starts it as a coroutine.
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even on an inactive object, whereas Unity logs an error and
            // does not start it when the GameObject is inactive.
            var c = new Coroutine { owner = this, routine = routine };
            c.Step();
            if (!c.done) lock (Coroutine.Running) Coroutine.Running.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine c)
        {
            if (c == null) return;
            c.done = true;
            lock (Coroutine.Running) Coroutine.Running.Remove(c);
        }
    }

    // The serialized fields as Unity takes them: public or [SerializeField], not [NonSerialized], not static.
    static class Serialization
    {
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
                        yield return f;
        }

        // A class that Unity serializes inline (not an engine object, not a .NET library type).
        static bool Inline(Type t)
        {
            return t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !t.FullName.StartsWith("System.");
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
        }

        // As after Unity's deserialization: serialized classes, lists and arrays are never null.
        internal static void Init(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (IsList(t)) f.SetValue(o, New(t));
                else if (Inline(t)) { var v = New(t); Init(v, depth + 1); f.SetValue(o, v); }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        // A copy as Instantiate makes it: references into the copied tree remapped, lists, arrays and inline classes copied.
        static object Copy(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            var o = v as Object;
            if (!ReferenceEquals(o, null)) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (var i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map), i);
                return r;
            }
            if (IsList(t))
            {
                var l = (IList)New(t);
                foreach (var e in (IList)v) l.Add(Copy(e, map));
                return l;
            }
            if (!Inline(t)) return v;
            var c = New(t);
            CopyFields(v, c, map);
            return c;
        }
    }
}
