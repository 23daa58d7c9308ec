// Stand-in for the Unity engine's GameObject: joins the scene, holds components, activation runs Awake/OnEnable/OnDisable.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            AddComponentInternal(typeof(Transform));
            if (inScene) EngineHost.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity's tag setter raises an error
        /// for a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform.parent;
                return active && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            bool nowActive = activeInHierarchy;
            if (!wasActive && nowActive) ActivateTree();
            else if (wasActive && !nowActive) DeactivateTree();
        }

        /// <summary>Awake and OnEnable for every component of this active subtree not yet woken.</summary>
        internal void ActivateTree()
        {
            if (!inScene || destroyed || !activeInHierarchy) return;
            foreach (Component c in components.ToArray()) EngineHost.Wake(c);
            foreach (Transform child in transform.Children().ToArray())
                if (child.gameObject.activeSelf) child.gameObject.ActivateTree();
        }

        void DeactivateTree()
        {
            if (!inScene) return;
            foreach (Component c in components.ToArray()) EngineHost.Sleep(c);
            foreach (Transform child in transform.Children().ToArray())
                if (child.gameObject.activeSelf) child.gameObject.DeactivateTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentInternal(componentType);
            if (inScene && activeInHierarchy) EngineHost.Wake(c);
            return c;
        }

        internal Component AddComponentInternal(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeSelf) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children()) Collect(child.gameObject, includeInactive, found);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        /// <summary>
        /// Calls the method on every component whether or not the object is active or the
        /// components are enabled, and skips silently when no component has it. Unity sends nothing
        /// to inactive objects and, with the default RequireReceiver, logs an error when no
        /// receiver is found.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray()) EngineHost.Invoke(c, methodName, value, true);
        }

        /// <summary>
        /// The options are ignored, so RequireReceiver never leads to the error Unity logs for a
        /// message without a receiver.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value); }

        /// <summary>Finds an active scene object by name, or by a "a/b" path from a root.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    if (go.transform.parent != null) continue;
                    string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                    if (go.name != parts[0]) continue;
                    Transform t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
                    if (t != null) return t.gameObject;
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        /// <summary>A copy of this object, its components' fields and its children; added to the scene inactive-woken.</summary>
        internal GameObject CloneTree(Transform parent)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = CloneInto(parent, map);
            foreach (var pair in map)
                if (pair.Value is Component c) c.RemapReferences(map);
            return copy;
        }

        GameObject CloneInto(Transform parent, Dictionary<object, object> map)
        {
            // The copy keeps the source's name unchanged, whereas Unity's Instantiate appends
            // "(Clone)" to the name of the top clone.
            GameObject copy = new GameObject(name, true) { tag = tag, layer = layer };
            copy.active = active;
            map[this] = copy;
            copy.transform.CopyFrom(transform);
            map[transform] = copy.transform;
            if (parent != null) copy.transform.SetParentQuiet(parent);
            foreach (Component c in components.Skip(1))
            {
                if (c.destroyed) continue;
                Component cc = c.CloneFor(copy);
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform.Children().ToArray())
                child.gameObject.CloneInto(copy.transform, map);
            return copy;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
