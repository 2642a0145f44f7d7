/*
 * Round-trips colour, vector and quaternion values through their Newtonsoft.Json converters,
 * printing value, JSON and the value read back. It then serializes a child Transform under a
 * rotated parent. Last, it writes and reads an engine object held in a property marked with
 * UnityObjectJsonConverter.
 */
using System;
using System.Threading.Tasks;
using Elrenex.Core.Json.Converter;
using Newtonsoft.Json;
using UnityEngine;

namespace Examples;

public static class JsonExample
{
    public class Holder
    {
        /// <summary>
        /// The attribute applies the converter to this property only, so the Holder calls below
        /// pass no converter.
        /// </summary>
        [JsonConverter(typeof(UnityObjectJsonConverter))]
        public UnityEngine.Object Asset { get; set; }
    }

    public static Task Run()
    {
        RoundTrip(new Color(1f, 0.5f, 0.25f, 0.5f), new ColorJsonConverter());
        // A string that is not a colour shows what ColorJsonConverter reads for bad input.
        Console.WriteLine($"Color from \"not a colour\": {JsonConvert.DeserializeObject<Color>("\"not a colour\"", new ColorJsonConverter())}");
        RoundTrip(new Vector2(1.5f, -2f), new Vector2JsonConverter());
        RoundTrip(new Vector3(1f, 2f, 3f), new Vector3JsonConverter());
        RoundTrip(new Vector4(1f, 2f, 3f, 4f), new Vector4JsonConverter());
        // 0.70711 is about sin 45° and cos 45°, so (0, 0.70711, 0, 0.70711) is a 90° turn about Y.
        RoundTrip(new Quaternion(0f, 0.70711f, 0f, 0.70711f), new QuaternionJsonConverter());

        var parent = new GameObject("parent");
        parent.transform.localRotation = new Quaternion(0f, 0.70711f, 0f, 0.70711f);
        var child = new GameObject("child");
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = new Vector3(1f, 2f, 3f);
        child.transform.localScale = new Vector3(2f, 2f, 2f);
        // The child's local position, scale and rotation are set under a rotated parent, so local
        // and world values differ; the read-back line compares localRotation with the child's own.
        var transformJson = JsonConvert.SerializeObject(child.transform, new TransformJsonConverter());
        var read = JsonConvert.DeserializeObject<Transform>(transformJson, new TransformJsonConverter());
        Console.WriteLine($"Transform under a parent rotated 90 degrees about Y: {transformJson}");
        Console.WriteLine($"  read back: position {read.localPosition}, scale {read.localScale}, localRotation {read.localRotation} (the child's local rotation was {child.transform.localRotation})");

        // The texture is given a name and DontSave so the read-back line can show whether both
        // survive the trip.
        var holderJson = JsonConvert.SerializeObject(new Holder { Asset = new Texture2D(2, 2) { name = "icon", hideFlags = HideFlags.DontSave } });
        var holder = JsonConvert.DeserializeObject<Holder>(holderJson);
        Console.WriteLine($"Engine object through UnityObjectJsonConverter: {holderJson}");
        Console.WriteLine($"  read back as {holder.Asset.GetType().FullName} named '{holder.Asset.name}' with hideFlags {holder.Asset.hideFlags}");
        return Task.CompletedTask;
    }

    private static void RoundTrip<T>(T value, JsonConverter converter)
    {
        // The same converter instance writes and reads, so each line shows a full round trip.
        var json = JsonConvert.SerializeObject(value, converter);
        Console.WriteLine($"{typeof(T).Name} {value} -> {json} -> {JsonConvert.DeserializeObject<T>(json, converter)}");
    }
}
