// Plain stand-in for Unity's GameObject and component model: components, activation and the
// lifecycle messages the engine sends to them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        [SerializeField] bool m_IsActive = true;
        internal bool isAsset;
        internal SceneData sceneData;

        /// <summary>
        /// Any int is kept as the layer, while Unity accepts only 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as a tag here, while Unity throws when the tag is not defined in its
        /// tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = EngineHost.AssetMode;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            Attach((Component)Activator.CreateInstance(transformType, true));
            EngineHost.AddRoot(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return m_IsActive; } }

        public bool activeInHierarchy
        {
            get
            {
                var p = transform.parent;
                return m_IsActive && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        /// <summary>Not an asset (prefab) and not destroyed: the engine sends it messages.</summary>
        internal bool IsLive
        {
            get
            {
                if (destroyed) return false;
                var p = transform.parent;
                return p == null ? !isAsset : p.gameObject.IsLive;
            }
        }

        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(transform.root.gameObject.sceneData); } }

        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_IsActive == value) return;
            bool was = activeInHierarchy;
            m_IsActive = value;
            if (was != activeInHierarchy) EngineHost.ActiveChanged(this, !was);
        }

        internal void SetActiveQuietly(bool value) { m_IsActive = value; }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return EngineHost.ReplaceTransform(this, type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, result);
        }

        /// <summary>
        /// Inactive objects on the way up are searched too, while Unity's GetComponentInParent
        /// skips components on inactive game objects unless told to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// Only the name is compared, so a string with slashes matches just an object named exactly
        /// that, while Unity's Find reads slashes as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return EngineHost.Live<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool awoken, started;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        /// <summary>Enabled and on an active, live object: the engine sends it messages.</summary>
        internal bool Receiving
        {
            get
            {
                var b = this as Behaviour;
                return !destroyed && (b == null || b.enabled) && m_GameObject.activeInHierarchy && m_GameObject.IsLive;
            }
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (awoken && gameObject.activeInHierarchy && gameObject.IsLive)
                    EngineHost.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
