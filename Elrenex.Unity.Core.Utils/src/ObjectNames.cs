/*
 * Builds a name that does not clash with its future siblings, collecting either the parent's child
 * names or the active scene's root object names and handing them to NameUtils.GetUniqueName.
 */
using System.Linq;
using UnityEngine.SceneManagement;

namespace Elrenex.Unity.Core.Utils
{
    using UnityEngine;

    public class ObjectNames
    {
        public static string GetUniqueName(string desiredName, Transform parent = null)
        {
            string[] existingNames;
            // Only direct children are compared, not deeper descendants.
            if (parent != null)
            {
                // Check unique name in parent's children.
                existingNames = Enumerable.Range(0, parent.childCount)
                    .Select(i => parent.GetChild(i).name)
                    .ToArray();
            }
            else
            {
                // Check the unique name in the Root Scene.
                existingNames = SceneManager.GetActiveScene().GetRootGameObjects()
                    .Select(go => go.name)
                    .ToArray();
            }

            return NameUtils.GetUniqueName(existingNames, desiredName);
        }
    }
}
