/*
 * Declares a Menu class in the editor namespace, with no members yet.
 */
using UnityEngine;
using Elrenex.Unity.Addressable;
using UnityEngine.AddressableAssets;

namespace Elrenex.Unity.Addressable.Editor
{
    public class Menu
    {
    }
}
