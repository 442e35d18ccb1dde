// Stand-in for Unity's object model: objects, game objects, components and the frame loop that calls
// Awake, Update and OnGUI. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        // Every live object, for Resources.
        internal static readonly List<Object> Live = new();

        public Object() => Live.Add(this);
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        /// <summary>
        /// This is only a null check, because nothing here is ever destroyed; Unity also reports
        /// destroyed objects as false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new();
        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = Attach(new Transform());
        }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        private T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Behaviours.Add(behaviour);
                // Awake runs at once, even on an inactive object, and OnEnable and Start are never
                // called. Unity delays Awake until the object is active and also calls OnEnable
                // and Start.
                behaviour.Call("Awake");
            }
            return component;
        }
        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public void SetParent(Transform newParent)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Behaviours = new();

        // Unity calls these messages by name, whatever their access.
        internal void Call(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    /// <summary>The engine's frame: Update on every live behaviour, then one IMGUI pass of OnGUI.</summary>
    public static class PlayerLoop
    {
        /// <summary>
        /// OnGUI runs once a frame here, with Event.current always Repaint; Unity calls it for
        /// several events each frame, Layout included.
        /// </summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour b in MonoBehaviour.Behaviours.ToArray())
                if (b.isActiveAndEnabled) b.Call("Update");
            GUI.BeginPass();
            foreach (MonoBehaviour b in MonoBehaviour.Behaviours.ToArray())
                if (b.isActiveAndEnabled) b.Call("OnGUI");
            GUI.EndPass();
            Input.EndFrame();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
        // Everything the game has loaded is live here, so a load finds the same objects.
        public static T[] LoadAll<T>(string path) where T : Object => FindObjectsOfTypeAll<T>();
    }
}
