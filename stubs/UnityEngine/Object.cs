// Stand-in for the Unity engine's object model: objects, game objects, components and behaviours.
// There is no scene file or renderer; game objects live in one list, and the host's frame loop
// (EngineLoop) calls the behaviours' messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object
    {
        private static int s_nextId;
        private int _id = ++s_nextId;
        internal bool _destroyed;
        private string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int GetInstanceID()
        {
            return _id;
        }

        /// A destroyed object compares equal to null and tests false, as the engine's own objects do.
        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, null, true);
        }

        /// Copies the whole hierarchy with its components. References between objects of the copied
        /// hierarchy are pointed at their copies, as the engine does; then each copy wakes.
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (instantiateInWorldSpace)
            {
                copy.transform.position = original.transform.position;
                copy.transform.rotation = original.transform.rotation;
            }
            var woken = new List<MonoBehaviour>();
            foreach (var pair in map)
            {
                if (!(pair.Value is Component c) || c is Transform)
                {
                    continue;
                }
                for (var t = c.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped))
                        {
                            f.SetValue(c, mapped);
                        }
                    }
                }
                if (c is MonoBehaviour mb)
                {
                    woken.Add(mb);
                }
            }
            foreach (var mb in woken)
            {
                MonoBehaviour.s_all.Add(mb);
                mb.Send("Awake");
            }
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            copy._active = source._active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source._components)
            {
                if (c is Transform)
                {
                    continue;
                }
                // The copy is shallow and takes every field, private ones included, so a list or
                // array ends up shared by the original and the clone; Unity instead copies
                // serialized fields deeply and leaves non-serialized ones at their defaults.
                var clone = (Component)c.MemberwiseClone();
                ((Object)clone)._id = ++s_nextId;
                copy._components.Add(clone);
                map[c] = clone;
            }
            foreach (var child in source.transform._children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// Destroys at once (the engine waits for the end of the frame): OnDestroy runs, and the
        /// object compares equal to null from then on.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var child in go.transform._children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                foreach (var c in go._components.ToArray())
                {
                    if (!(c is Transform))
                    {
                        Destroy(c);
                    }
                }
                go.transform.SetParent(null, false);
                go.transform._destroyed = true;
                GameObject.s_all.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    return;
                }
                if (c is MonoBehaviour mb)
                {
                    // Only OnDestroy is sent here; Unity sends OnDisable to an enabled behaviour
                    // on an active object before OnDestroy.
                    mb.Send("OnDestroy");
                    MonoBehaviour.s_all.Remove(mb);
                }
                c.gameObject._components.Remove(c);
            }
            obj._destroyed = true;
        }

        /// Live components of the type on active game objects.
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                // Only components are searched, so a GameObject or ScriptableObject given as T
                // finds nothing here, unlike Unity, which returns those loaded objects too.
                foreach (var c in go._components)
                {
                    if (c is T t)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;

        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { _gameObject = this };
            _components.Add(transform);
            s_all.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return _active; }
        }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also sends OnEnable or OnDisable to the behaviours
            // whose active state this changes.
            _active = value;
        }

        /// Adds the component and runs its Awake.
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c._gameObject = this;
            _components.Add(c);
            // Awake runs even on an inactive game object, and OnEnable is never sent; Unity defers
            // Awake until the object becomes active, then follows it with OnEnable.
            if (c is MonoBehaviour mb)
            {
                MonoBehaviour.s_all.Add(mb);
                mb.Send("Awake");
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        /// This object's and its descendants', depth first; inactive ones only when asked.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go._components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            foreach (var child in go.transform._children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag in this stub, while setting enabled in Unity sends OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// Calls the message method by name, as the engine does, wherever it is declared.
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!s_messages.TryGetValue(key, out var method))
            {
                for (var t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_messages[key] = method;
            }
            method?.Invoke(this, null);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // No Awake or OnEnable is sent here, unlike Unity, which calls both on a new
            // ScriptableObject.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    /// The host's part of the engine: one frame advances time, sets the keys, then calls Update on
    /// every live, enabled behaviour of an active game object, then OnGUI.
    public static class EngineLoop
    {
        public static void Step(float deltaTime, IEnumerable<KeyCode> held, IEnumerable<KeyCode> wentDown)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Input.s_held.Clear();
            Input.s_down.Clear();
            Input.s_held.UnionWith(held);
            Input.s_down.UnionWith(wentDown);
            Input.s_held.UnionWith(wentDown);
            // Only Update and OnGUI are ever sent, so Start, OnEnable, LateUpdate and FixedUpdate
            // never run under this loop, though Unity calls them.
            Send("Update");
            Send("OnGUI");
        }

        private static void Send(string message)
        {
            foreach (var mb in MonoBehaviour.s_all.ToArray())
            {
                if (mb && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.Send(message);
                }
            }
        }
    }
}
