// Stand-in for the engine's Object: names, hide flags, destroy with the engine's rule that a
// destroyed object, or one the engine did not make (a bare Object, a component outside any
// GameObject), compares equal to null, object lookup and instantiation. Not the engine itself.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        private string _name = "";
        private bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public HideFlags hideFlags { get; set; }

        private bool Missing => _destroyed || GetType() == typeof(Object) || this is Component { gameObject: null };

        public static bool operator ==(Object? a, Object? b)
        {
            bool aMissing = a is null || a.Missing, bMissing = b is null || b.Missing;
            return aMissing || bMissing ? aMissing && bMissing : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        public static implicit operator bool(Object? obj) => obj is not null && !obj.Missing;

        public override bool Equals(object? other) => other is Object obj ? this == obj : other is null && Missing;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// The stand-in destroys at once rather than at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
                obj.DestroyNow();
        }

        internal virtual void DestroyNow() => _destroyed = true;

        /// <summary>
        /// The first active object of type T: a GameObject or a component on one.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in GameObject.Live.ToList().Where(g => g.activeInHierarchy))
            {
                if (go is T found)
                    return found;
                var component = go.GetComponent<T>();
                if (component != null)
                    return component;
            }
            return null!;
        }

        /// <summary>
        /// Moves the object's root out of the active scene, so it no longer counts among its root objects.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
                go!.Root.DontDestroy = true;
        }

        /// <summary>
        /// Clones original; the operation finishes a little later, as the engine's spreads the work
        /// over frames.
        /// </summary>
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original) where T : Object
        {
            var clone = Instantiate(original);
            return new AsyncInstantiateOperation<T>(Task.Delay(20).ContinueWith(_ => new[] { clone }));
        }

        public static T Instantiate<T>(T original, Transform? parent = null) where T : Object
        {
            switch (original)
            {
                case GameObject go:
                    return (T)(Object)go.Clone(parent);
                case Component component:
                    var owner = component.gameObject.Clone(parent);
                    return (T)(Object)owner.GetComponents()[Array.IndexOf(component.gameObject.GetComponents(), component)];
                default:
                    var copy = (Object)original.MemberwiseClone();
                    copy.name = original.name + "(Clone)";
                    return (T)copy;
            }
        }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy._destroyed = false;
            return copy;
        }
    }

    /// <summary>
    /// The result of InstantiateAsync: done once the clones exist.
    /// </summary>
    public class AsyncInstantiateOperation<T> where T : Object
    {
        private readonly Task<T[]> _task;

        internal AsyncInstantiateOperation(Task<T[]> task) => _task = task;

        public bool isDone => _task.IsCompleted;

        public float progress => isDone ? 1f : 0.5f;

        public T[] Result => isDone ? _task.Result : null!;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }

    /// <summary>
    /// A data asset outside any scene.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true)!;
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
