// Stand-in for the engine's GameObject, Component, Transform and MonoBehaviour: the object
// hierarchy, component lookup, activation and the behaviour messages the parts rely on (Awake, OnEnable
// then Start when an active object gets the behaviour or is activated, OnDisable when it is
// deactivated, OnDestroy, OnApplicationQuit).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();
        private readonly List<Component> _components = new();
        internal bool DontDestroy;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            _components.Add(transform);
            lock (Live) Live.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;

        internal Component[] GetComponents() => _components.ToArray();

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true)!;
            return (T)Add(component);
        }

        private Component Add(Component component)
        {
            component.Attach(this);
            _components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
                behaviour.Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in _components)
            {
                if (component is T found)
                    return found;
            }
            return default!;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// Looks at this object, then depth-first at its children; inactive objects only when asked.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                var own = GetComponent<T>();
                if (own != null)
                    return own;
            }
            for (var i = 0; i < transform.childCount; i++)
            {
                var found = transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default!;
        }

        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy)
                SendActivation(activeInHierarchy);
        }

        private void SendActivation(bool active)
        {
            foreach (var behaviour in _components.OfType<MonoBehaviour>().ToList())
            {
                if (active)
                    behaviour.Wake();
                else
                    behaviour.SendEngineMessage("OnDisable");
            }
            foreach (var child in transform.Children.Where(c => c.gameObject.activeSelf).ToList())
                child.gameObject.SendActivation(active);
        }

        /// <summary>
        /// Only the top clone is named "(Clone)", as the engine does.
        /// </summary>
        internal GameObject Clone(Transform? parent, string suffix = "(Clone)")
        {
            var clone = new GameObject(name + suffix) { activeSelf = activeSelf, hideFlags = hideFlags };
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            clone.transform.SetParent(parent);
            foreach (var component in _components.Skip(1))
            {
                var copy = (Component)component.ShallowCopy();
                if (copy is MonoBehaviour behaviour)
                    behaviour.Awoken = false;
                clone.Add(copy);
            }
            foreach (var child in transform.Children.ToList())
                child.gameObject.Clone(clone.transform, "");
            return clone;
        }

        internal override void DestroyNow()
        {
            foreach (var child in transform.Children.ToList())
                child.gameObject.DestroyNow();
            foreach (var component in _components.AsEnumerable().Reverse().ToList())
                component.DestroyNow();
            transform.SetParent(null);
            lock (Live) Live.Remove(this);
            base.DestroyNow();
        }

        internal void RemoveComponent(Component component) => _components.Remove(component);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; private set; } = null!;

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name ?? base.name;
            set
            {
                if (gameObject != null) gameObject.name = value;
                else base.name = value;
            }
        }

        internal void Attach(GameObject owner) => gameObject = owner;

        internal override void DestroyNow()
        {
            gameObject?.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Transform : Component
    {
        private Transform? _parent;
        private readonly List<Transform> _children = new();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// The world rotation: the parents' rotations applied before the local one.
        /// </summary>
        public Quaternion rotation => _parent == null ? localRotation : _parent.rotation * localRotation;

        public Transform? parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => _children.Count;

        internal IEnumerable<Transform> Children => _children;

        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// Only the parent link changes. Local position, rotation and scale stay as they are, and
        /// no OnEnable or OnDisable is sent when the move changes activeInHierarchy. Unity's
        /// SetParent keeps the world pose by default and does send those messages.
        /// </summary>
        public void SetParent(Transform? newParent)
        {
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
        }
    }

    /// <summary>
    /// Behaviours here have no enabled flag, so every behaviour on an object that becomes active
    /// gets OnEnable; in Unity a disabled behaviour does not.
    /// </summary>
    public class MonoBehaviour : Component
    {
        internal bool Awoken;

        /// <summary>
        /// Awake and Start run once; OnEnable runs on every activation.
        /// </summary>
        internal void Wake()
        {
            // Start runs right after OnEnable in this same call, while Unity puts it off until
            // just before the behaviour's first Update.
            var first = !Awoken;
            Awoken = true;
            if (first)
                SendEngineMessage("Awake");
            if (this)
                SendEngineMessage("OnEnable");
            if (first && this)
                SendEngineMessage("Start");
        }

        internal override void DestroyNow()
        {
            // Only OnDestroy is sent. Unity sends OnDisable first when an enabled behaviour on an
            // active object is destroyed.
            if (Awoken)
                SendEngineMessage("OnDestroy");
            base.DestroyNow();
        }

        /// <summary>
        /// Calls the message method the most derived class declares, public or not, as the engine does.
        /// </summary>
        internal void SendEngineMessage(string message)
        {
            for (var type = GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }
}
