/*
 * Walks through the core Unity helpers in order: adaptive colour picked from small solid textures,
 * the first-run flag, and the component add, find and destroy extensions. It goes on to
 * reactivation, unique object names, destroying children, the SingletonMonoBehaviour lifecycle and
 * awaiting Object.InstantiateAsync with progress. The early steps share one root with a child, so
 * each step sees the state the previous one left: the child reactivated here is the one later
 * destroyed with the root's children.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Unity.Core.Utils;
using UnityEngine;

namespace Examples;

public static class CoreUtilsExample
{
    /// <summary>
    /// Empty component used only as something to add, look up and destroy.
    /// </summary>
    public class Marker : MonoBehaviour
    {
    }

    /// <summary>
    /// The overridden hooks log when the singleton wakes and when it is destroyed, making those
    /// moments visible in the output.
    /// </summary>
    public class GameServices : SingletonMonoBehaviour<GameServices>
    {
        protected override void OnSingletonAwake() => Debug.Log("GameServices awake");

        protected override void OnSingletonDestroy() => Debug.Log("GameServices destroyed");
    }

    public static async Task Run()
    {
        Console.WriteLine("-- Adaptive colour");
        // Two 2x2 solid textures, one light and one dark, give GetAdaptiveColor clearly opposite
        // inputs.
        var light = Texture(new Color(0.9f, 0.9f, 0.8f));
        var dark = Texture(new Color(0.1f, 0.1f, 0.2f));
        Console.WriteLine($"light texture: {ColorUtils.GetAdaptiveColor(light)}, async: {await ColorUtils.GetAdaptiveColorAsync(light)}");
        Console.WriteLine($"dark texture: {ColorUtils.GetAdaptiveColor(dark)}, async: {await ColorUtils.GetAdaptiveColorAsync(dark)}");
        Console.WriteLine($"dark texture with white/black base colours: {ColorUtils.GetAdaptiveColor(dark, useDominantColor: false)}");
        Console.WriteLine($"null texture: {ColorUtils.GetAdaptiveColor(null)}");

        Console.WriteLine("-- First run (run the example twice to see it change)");
        Console.WriteLine($"IsFirstRun: {FirstRunChecker.IsFirstRun}");

        Console.WriteLine("-- Component helpers");
        var root = new GameObject("root");
        var child = new GameObject("child");
        child.transform.SetParent(root.transform);
        var marker = child.AddComponentIfNotExist<Marker>();
        Console.WriteLine($"AddComponentIfNotExist twice gives the same component: {ReferenceEquals(marker, child.AddComponentIfNotExist<Marker>())}");
        Console.WriteLine($"root has Marker: {root.HasComponent<Marker>()}, in children: {root.HasComponent<Marker>(childrenLookup: true)}");
        child.SetActive(false);
        // With the child inactive, the first call looks only in active children and the second
        // also in inactive ones.
        Console.WriteLine($"child inactive - in active children: {root.HasComponent<Marker>(true)}, including inactive: {root.HasComponent<Marker>(true, true)}");
        // Reactivated so the following steps start from an active child.
        child.SetActive(true);
        child.DestroyComponent<Marker>();
        Console.WriteLine($"after DestroyComponent: {child.HasComponent<Marker>()}");

        Console.WriteLine("-- Reactivation");
        // Not awaited yet, so the next line reads activeSelf while ReactivateAsync is still under
        // way.
        var reactivation = child.ReactivateAsync();
        Console.WriteLine($"during ReactivateAsync active: {child.activeSelf}");
        await reactivation;
        Console.WriteLine($"after ReactivateAsync active: {child.activeSelf}");

        Console.WriteLine("-- Unique names");
        Console.WriteLine($"under root, 'child': {ObjectNames.GetUniqueName("child", root.transform)}, 'other': {ObjectNames.GetUniqueName("other", root.transform)}");
        // An object already named "root (1)" at scene root, beside "root", gives GetUniqueName two
        // names to avoid.
        new GameObject("root (1)");
        Console.WriteLine($"at scene root, 'root': {ObjectNames.GetUniqueName("root")}");

        Console.WriteLine("-- Destroy all children");
        new GameObject("second child").transform.SetParent(root.transform);
        Console.WriteLine($"children before: {root.transform.childCount}");
        GameObjectUtils.DestroyAllChildren(root.transform);
        // child == null uses Unity's overloaded equality, which treats a destroyed object as null.
        Console.WriteLine($"children after: {root.transform.childCount}, destroyed child == null: {child == null}");

        Console.WriteLine("-- Singleton");
        var instance = GameServices.Instance;
        Console.WriteLine($"Instance: {instance.name}; again the same: {ReferenceEquals(instance, GameServices.Instance)}; CreateEarly gives it too: {ReferenceEquals(instance, GameServices.CreateEarly("other name"))}");
        // A second GameServices component added while the singleton exists; the next line checks
        // whether it was destroyed.
        var duplicate = new GameObject("duplicate").AddComponent<GameServices>();
        Console.WriteLine($"duplicate destroyed: {duplicate == null}; HasInstance: {GameServices.HasInstance}");
        // Quitting before reading Instance again shows how the singleton answers once the
        // application is quitting.
        Application.Quit();
        Console.WriteLine($"after quit - Instance: {(GameServices.Instance == null ? "null" : "set")}, HasInstance: {GameServices.HasInstance}");

        Console.WriteLine("-- Instantiate operation");
        var prefab = new GameObject("prefab");
        prefab.AddComponent<Marker>();
        var reports = 0;
        // The counter only records whether progress was reported at all; its value is not printed.
        var clone = await UnityEngine.Object.InstantiateAsync(prefab).AsTask(new Progress<float>(p => reports++));
        Console.WriteLine($"instantiated '{clone.name}' with Marker: {clone.HasComponent<Marker>()} after {(reports > 0 ? "some" : "no")} progress reports");
    }

    private static Texture2D Texture(Color color)
    {
        // SetPixels takes width times height colours, so 2x2 needs four; Apply then uploads the
        // changed pixels.
        var texture = new Texture2D(2, 2);
        texture.SetPixels(Enumerable.Repeat(color, 4).ToArray());
        texture.Apply();
        return texture;
    }
}
