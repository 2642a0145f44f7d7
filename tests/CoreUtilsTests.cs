/*
 * Defines the "engine" collection, which runs its tests one at a time, and tests the engine
 * helpers: adaptive text colour from a texture, the first-run flag, component lookup and removal,
 * clearing children, unique sibling names, a self-creating singleton, and awaiting async
 * instantiation. The small MonoBehaviours count lifecycle calls so the tests can assert exactly
 * how often the engine invoked them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Unity.Core.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests;

/// <summary>
/// Every class marked "engine" shares this collection and runs serially, since they all touch the
/// same scene and global engine state.
/// </summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}

[Collection("engine")]
public class CoreUtilsTests
{
    public class Marker : MonoBehaviour
    {
    }

    public class Toggled : MonoBehaviour
    {
        /// <summary>
        /// These count OnEnable and OnDisable calls so reactivation can be measured.
        /// </summary>
        public int Enabled, Disabled;

        private void OnEnable() => Enabled++;

        private void OnDisable() => Disabled++;
    }

    public class Counted : SingletonMonoBehaviour<Counted>
    {
        public int Awakened;

        protected override void OnSingletonAwake() => Awakened++;
    }

    public class Quitting : SingletonMonoBehaviour<Quitting>
    {
    }

    /// <summary>
    /// Its Awake reads Counted.Instance, which lets a test ask for the singleton while a placed
    /// Counted sits on the same object.
    /// </summary>
    public class ReadsCounted : MonoBehaviour
    {
        private void Awake() => _ = Counted.Instance;
    }

    /// <summary>
    /// Builds a texture one pixel high, with one column per colour given.
    /// </summary>
    private static Texture2D Texture(params Color[] pixels)
    {
        var texture = new Texture2D(pixels.Length, 1);
        texture.SetPixels(pixels);
        return texture;
    }

    /// <summary>
    /// Compares only red, green and blue to three decimals. Alpha is ignored.
    /// </summary>
    private static void AssertColor(float r, float g, float b, Color actual)
    {
        Assert.Equal(r, actual.r, 3);
        Assert.Equal(g, actual.g, 3);
        Assert.Equal(b, actual.b, 3);
    }

    [Fact]
    public async Task AdaptiveColourContrastsWithTheTexture()
    {
        var bright = Texture(new Color(0.8f, 0.8f, 0.8f));
        // The expected values fit the average colour being moved 70% toward black when bright, or
        // toward white when dark. For example, 0.8 × 0.3 = 0.24, and 0.2 + 0.8 × 0.7 = 0.76.
        AssertColor(0.24f, 0.24f, 0.24f, ColorUtils.GetAdaptiveColor(bright));
        AssertColor(0.24f, 0.24f, 0.24f, await ColorUtils.GetAdaptiveColorAsync(bright));
        AssertColor(0.76f, 0.76f, 0.76f, ColorUtils.GetAdaptiveColor(Texture(new Color(0.2f, 0.2f, 0.2f))));
    }

    [Fact]
    public void AdaptiveColourRules()
    {
        // Alpha weighting: the opaque black pixel counts three times the half-visible white one
        // is ignored below the alpha threshold.
        var mixed = Texture(new Color(1f, 1f, 1f, 0.25f), new Color(0f, 0f, 0f, 0.75f), new Color(1f, 0f, 0f, 0.005f));
        // The alpha-weighted mean is (1 × 0.25 + 0 × 0.75) / (0.25 + 0.75) = 0.25, which is dark,
        // so the result is 0.25 + 0.75 × 0.7 = 0.775.
        AssertColor(0.25f + 0.75f * 0.7f, 0.25f + 0.75f * 0.7f, 0.25f + 0.75f * 0.7f, ColorUtils.GetAdaptiveColor(mixed));
        // Threshold: mid grey (brightness 0.5) is not above 0.5, so it counts as dark; above a
        // lower threshold it counts as bright.
        var grey = Texture(new Color(0.5f, 0.5f, 0.5f));
        // 0.5 + 0.5 × 0.7 = 0.85, and under the 0.4 threshold 0.5 × 0.3 = 0.15.
        AssertColor(0.85f, 0.85f, 0.85f, ColorUtils.GetAdaptiveColor(grey));
        AssertColor(0.15f, 0.15f, 0.15f, ColorUtils.GetAdaptiveColor(grey, brightnessThreshold: 0.4f));
        // Base colours and tint strength (clamped to 1) when the dominant colour is not used.
        var red = new Color(1f, 0f, 0f);
        AssertColor(1f, 0f, 0f, ColorUtils.GetAdaptiveColor(grey, lightColor: red, useDominantColor: false, tintStrength: 5f));
        // A tint strength of 0 returns the dominant grey unchanged.
        AssertColor(0.5f, 0.5f, 0.5f, ColorUtils.GetAdaptiveColor(grey, tintStrength: 0f));
        // Fallbacks: null, unreadable and fully transparent textures give white.
        Assert.Equal(Color.white, ColorUtils.GetAdaptiveColor(null));
        var locked = Texture(new Color(0f, 0f, 0f));
        // After this call the pixels can no longer be read, which takes the white fallback.
        locked.Apply(false, makeNoLongerReadable: true);
        Assert.Equal(Color.white, ColorUtils.GetAdaptiveColor(locked));
        Assert.Equal(Color.white, ColorUtils.GetAdaptiveColor(Texture(Color.clear)));
    }

    [Fact]
    public void FirstRunIsRecordedInPlayerPrefs()
    {
        // PlayerPrefs survives between runs, so the expected value depends on whether the key
        // already existed.
        var seenBefore = PlayerPrefs.HasKey("HasRunBefore");
        Assert.Equal(!seenBefore, FirstRunChecker.IsFirstRun);
        Assert.True(PlayerPrefs.HasKey("HasRunBefore"));
        // A second read gives the same answer, even though the first read has already written the
        // key.
        Assert.Equal(!seenBefore, FirstRunChecker.IsFirstRun);
    }

    [Fact]
    public async Task ComponentHelpersFindAddAndRemove()
    {
        var root = new GameObject("helpers");
        var child = new GameObject("child");
        child.transform.SetParent(root.transform);
        var marker = child.AddComponentIfNotExist<Marker>();
        Assert.Same(marker, child.AddComponentIfNotExist<Marker>());
        Assert.False(root.HasComponent<Marker>());
        // HasComponent checks only the object itself unless children are included. Inactive
        // children count only when includeInActive is set.
        Assert.True(root.HasComponent<Marker>(childrenLookup: true));
        child.SetActive(false);
        Assert.False(root.HasComponent<Marker>(true));
        Assert.True(root.HasComponent<Marker>(true, includeInActive: true));
        Assert.False(((GameObject)null).HasComponent<Marker>());

        child.SetActive(true);
        var toggled = child.AddComponent<Toggled>();
        await child.ReactivateAsync();
        // Adding the component to an active object gives one OnEnable. ReactivateAsync then adds
        // one disable and one enable.
        Assert.Equal((1, 2), (toggled.Disabled, toggled.Enabled));

        child.DestroyComponent<Marker>();
        Assert.False(child.HasComponent<Marker>());
        // The destroyed marker compares equal to null through the engine's overloaded equality.
        Assert.True(marker == null);
        Object.Destroy(root);
    }

    [Fact]
    public void DestroyAllChildrenEmptiesTheTransform()
    {
        var root = new GameObject("parent of three");
        var children = Enumerable.Range(0, 3).Select(i => new GameObject("c" + i)).ToList();
        children.ForEach(c => c.transform.SetParent(root.transform));
        GameObjectUtils.DestroyAllChildren(root.transform);
        Assert.Equal(0, root.transform.childCount);
        Assert.All(children, c => Assert.True(c == null));
        Object.Destroy(root);
    }

    [Fact]
    public void UniqueNamesTakeTheLowestFreeNumberAmongSiblings()
    {
        var parent = new GameObject("names parent");
        new GameObject("item").transform.SetParent(parent.transform);
        new GameObject("item (1)").transform.SetParent(parent.transform);
        // "item" and "item (1)" are taken among the siblings, so the lowest free number is 2.
        Assert.Equal("item (2)", ObjectNames.GetUniqueName("item", parent.transform));
        // With no parent, only scene root objects are checked: "names parent" is a root, but
        // "item" is not.
        Assert.Equal("names parent (1)", ObjectNames.GetUniqueName("names parent"));
        Assert.Equal("item", ObjectNames.GetUniqueName("item"));
        Object.Destroy(parent);
    }

    [Fact]
    public void SingletonKeepsOneInstanceAndDestroysDuplicates()
    {
        var instance = Counted.Instance;
        Assert.Same(instance, Counted.Instance);
        // CreateEarly returns the existing instance and ignores its name argument.
        // OnSingletonAwake ran only once.
        Assert.Same(instance, Counted.CreateEarly("ignored"));
        Assert.Equal(1, instance.Awakened);

        var duplicateObject = new GameObject("duplicate");
        duplicateObject.AddComponent<Counted>();
        // A second Counted added anywhere is destroyed along with its object, and the first
        // instance stays.
        Assert.True(duplicateObject == null);
        Assert.True(Counted.HasInstance);

        Object.Destroy(instance.gameObject);
        Assert.False(Counted.HasInstance);
        // Once the instance is gone, CreateEarly makes a new object named by its argument.
        Assert.Equal("early", Counted.CreateEarly("early").name);

        Object.Destroy(Counted.Instance.gameObject);
        var scene = new GameObject("scene-placed");
        scene.SetActive(false);
        scene.AddComponent<ReadsCounted>();
        var placed = scene.AddComponent<Counted>();
        scene.SetActive(true);
        // Reading Instance during another component's Awake must yield the placed component and
        // not create a second one; Awakened 1 confirms a single awake.
        Assert.Same(placed, Counted.Instance);
        Assert.Equal(1, placed.Awakened);
        Object.Destroy(scene);
    }

    [Fact]
    public void InstanceIsNullOnceQuitting()
    {
        Assert.NotNull(Quitting.Instance);
        Application.Quit();
        // Once quitting has begun, Instance and CreateEarly return null rather than creating an
        // object.
        Assert.Null(Quitting.Instance);
        Assert.Null(Quitting.CreateEarly());
        Assert.False(Quitting.HasInstance);
    }

    [Fact]
    public async Task InstantiateOperationAwaitsTheClone()
    {
        var prefab = new GameObject("prefab");
        prefab.AddComponent<Marker>();
        var clone = await Object.InstantiateAsync(prefab).AsTask();
        Assert.Equal("prefab(Clone)", clone.name);
        Assert.True(clone.HasComponent<Marker>());
        Object.Destroy(prefab);
        Object.Destroy(clone);
    }
}
