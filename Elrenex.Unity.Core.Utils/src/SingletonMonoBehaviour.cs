using UnityEngine;

namespace Elrenex.Unity.Core.Utils
{
    /// <summary>
    /// Abstract singleton MonoBehaviour with Instance access
    /// </summary>
    /// <typeparam name="TMonoBehaviour">The type of the MonoBehaviour to make singleton</typeparam>
    public abstract class SingletonMonoBehaviour<TMonoBehaviour> : MonoBehaviour
        where TMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Static fields are per closed generic type, so each TMonoBehaviour gets its own instance,
        /// lock and quitting flag.
        /// </summary>
        private static TMonoBehaviour _instance;
        private static readonly object _lock = new object();
        private static bool _applicationIsQuitting = false;

        /// <summary>
        /// Accesses the singleton instance. Creates a new instance if none exists.
        /// </summary>
        public static TMonoBehaviour Instance
        {
            get
            {
                // After quit starts, creating a new object would leave it behind in the scene, so
                // null is returned and callers must handle it.
                if (_applicationIsQuitting)
                {
                    Debug.LogWarning(
                        $"[Singleton] Instance '{typeof(TMonoBehaviour)}' already destroyed. Returning null.");
                    return null;
                }

                // The lock only guards the field; the Unity calls inside still must happen on the
                // main thread.
                lock (_lock)
                {
                    // Unity's overloaded null check also treats a destroyed instance as missing,
                    // so it is replaced.
                    if (_instance == null)
                    {
                        // Search for existing instance in the scene
                        _instance = FindObjectOfType<TMonoBehaviour>();

                        // If no instance exists, create one
                        if (_instance == null)
                        {
                            GameObject singletonObject = new GameObject();
                            // AddComponent runs Awake at once, which sees _instance still null and
                            // registers itself; the assignment then stores the same object.
                            _instance = singletonObject.AddComponent<TMonoBehaviour>();
                            singletonObject.name = $"[Singleton] {typeof(TMonoBehaviour)}";

                            // Make sure it persists between scenes
                            DontDestroyOnLoad(singletonObject);

                            Debug.Log(
                                $"[Singleton] An instance of {typeof(TMonoBehaviour)} is needed in the scene, so '{singletonObject}' was created with DontDestroyOnLoad.");
                        }
                        else
                        {
                            Debug.Log($"[Singleton] Using instance already created: {_instance.gameObject.name}");
                        }
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Create singleton instance before any Start() calls
        /// Note: Don't use Instance if Singleton make use it on Awake
        /// </summary>
        public static TMonoBehaviour CreateEarly(string gameObjectName = null, HideFlags hideFlags = HideFlags.None)
        {
            if (_applicationIsQuitting)
            {
                Debug.LogWarning(
                    $"[Singleton] Application is quitting, cannot create instance '{typeof(TMonoBehaviour)}'.");
                return null;
            }

            lock (_lock)
            {
                // Returns an existing instance without applying the given name or hide flags.
                if (_instance != null)
                {
                    return _instance;
                }

                GameObject singletonObject = new GameObject();

                if (!string.IsNullOrEmpty(gameObjectName))
                {
                    singletonObject.name = gameObjectName;
                }
                else
                {
                    singletonObject.name = $"[Singleton] {typeof(TMonoBehaviour)}";
                }

                if (hideFlags != HideFlags.None)
                {
                    singletonObject.hideFlags = hideFlags;
                }

                _instance = singletonObject.AddComponent<TMonoBehaviour>();
                DontDestroyOnLoad(singletonObject);

                Debug.Log(
                    $"[Singleton] Early instance of {typeof(TMonoBehaviour)} created: '{singletonObject.name}'");

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            // Covers objects placed in a scene, including one that Instance found before its
            // Awake ran.
            if (_instance == null || _instance == this)
            {
                _instance = this as TMonoBehaviour;
                // A scene-placed instance is moved to the persistent scene too, taking its whole
                // GameObject with it.
                DontDestroyOnLoad(gameObject);
                OnSingletonAwake();
            }
            else if (_instance != this)
            {
                Debug.LogWarning(
                    $"[Singleton] There is already an instance of {typeof(TMonoBehaviour)} in the scene. Destroying duplicate.");
                // The whole GameObject is destroyed, including any other components on it.
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            // Only the registered instance clears the field, so destroying a duplicate keeps the
            // real one.
            if (_instance == this)
            {
                _instance = null;
                OnSingletonDestroy();
            }
        }

        protected virtual void OnApplicationQuit()
        {
            // Never reset, so later Instance and CreateEarly calls return null in this session.
            _applicationIsQuitting = true;
        }

        /// <summary>
        /// Called when the singleton is ready (Awake called)
        /// </summary>
        protected virtual void OnSingletonAwake()
        {
        }

        /// <summary>
        /// Called when the singleton is being destroyed
        /// </summary>
        protected virtual void OnSingletonDestroy()
        {
        }

        /// <summary>
        /// Whether the singleton instance exists and is valid
        /// </summary>
        public static bool HasInstance => _instance != null && !_applicationIsQuitting;
    }
}
