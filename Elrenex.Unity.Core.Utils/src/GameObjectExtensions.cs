using System.Threading.Tasks;
using UnityEngine;

namespace Elrenex.Unity.Core.Utils
{
    /// <summary>
    /// Extension methods for GameObject
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Get or add component to GameObject
        /// </summary>
        public static T AddComponentIfNotExist<T>(this GameObject go)
            where T : Component
        {
            // Returns the existing component when present, so repeated calls never add duplicates.
            return go.TryGetComponent<T>(out T component) ? component : go.AddComponent<T>();
        }

        /// <summary>
        /// Check if a component exists on a GameObject
        /// </summary>
        /// <typeparam name="T">Component type to check for</typeparam>
        /// <param name="gameObject">GameObject to check</param>
        /// <param name="childrenLookup">Whether to also search in all children</param>
        /// <param name="includeInActive">Whether to include inactive children when searching</param>
        /// <returns>True if component exists, false otherwise</returns>
        public static bool HasComponent<T>(this GameObject gameObject, bool childrenLookup = false, bool includeInActive = false)
            where T : Component
        {
            if (gameObject == null)
            {
                Debug.LogError("[GameObjectExtensions] Cannot check component on null GameObject");
                return false;
            }

            if (childrenLookup)
            {
                // GetComponentInChildren also checks the object itself before its children.
                return gameObject.GetComponentInChildren<T>(includeInActive) != null;
            }
            else
            {
                return gameObject.GetComponent<T>() != null;
            }
        }

        /// <summary>
        /// Destroy a component if it exists
        /// </summary>
        public static void DestroyComponent<T>(this GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component != null)
            {
                // Destroy is deferred to the end of the frame, so the component still exists until
                // then; only the first matching component is removed.
                UnityEngine.Object.Destroy(component);
            }
        }

        /// <summary>
        /// Toggle GameObject activation with async support
        /// </summary>
        public static async Task ReactivateAsync(this GameObject go)
        {
            // Disabling and re-enabling across a yield makes OnDisable and OnEnable run again on
            // the object's components.
            go.SetActive(false);
            await Task.Yield();
            // The object may have been destroyed during the yield, for example by a scene
            // change; it is then left alone.
            if (go != null)
                go.SetActive(true);
        }
    }
}
