using UnityEngine;

namespace Elrenex.Unity.Core.Utils
{
    public static class GameObjectUtils
    {
        /// <summary>
        /// Function used to destroy all children of a Transform. 
        /// </summary>
        /// <param name="transform">The transform containing all the children objects to be destroyed.</param>
        public static void DestroyAllChildren(Transform transform)
        {
            // Iterates backwards so that indices stay valid if children leave the hierarchy during
            // the loop.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                // Destroy is not allowed in edit mode, so DestroyImmediate is used there.
                if (Application.isPlaying)
                {
                    Object.Destroy(transform.GetChild(i).gameObject);
                }
                else
                {
                    Object.DestroyImmediate(transform.GetChild(i).gameObject);
                }
            }
        }
    }
}
