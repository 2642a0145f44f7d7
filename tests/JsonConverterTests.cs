/*
 * Round-trips engine value types and objects through Newtonsoft.Json with the custom converters,
 * pinning down both the exact text written and how malformed input reads. RoundTrip writes and
 * reads with the same converter and returns the JSON through out so tests can compare it. The
 * engine collection makes these tests run one after another with others in that collection.
 */
using System;
using Elrenex.Core.Json.Converter;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests;

[Collection("engine")]
public class JsonConverterTests
{
    private static T RoundTrip<T>(T value, JsonConverter converter, out string json)
    {
        json = JsonConvert.SerializeObject(value, converter);
        return JsonConvert.DeserializeObject<T>(json, converter);
    }

    [Fact]
    public void ColorsTravelAsHexWithAlphaAndBadStringsReadAsClear()
    {
        var color = RoundTrip(new Color(1f, 0f, 0.2f, 0.4f), new ColorJsonConverter(), out var json);
        // Hex RRGGBBAA: 0.2 × 255 = 51 = 0x33 and 0.4 × 255 = 102 = 0x66.
        Assert.Equal("\"#FF003366\"", json);
        Assert.Equal((1f, 0f, 0.2f, 0.4f), (color.r, color.g, color.b, color.a));
        Assert.Equal(0.4f, JsonConvert.DeserializeObject<Color>("\"#00000066\"", new ColorJsonConverter()).a);
        // An unparseable string reads as Color.clear instead of throwing.
        Assert.Equal(Color.clear, JsonConvert.DeserializeObject<Color>("\"red-ish\"", new ColorJsonConverter()));
    }

    [Fact]
    public void VectorsAndQuaternionsTravelAsArraysAndShortArraysThrow()
    {
        Assert.Equal(new Vector2(1, 2), RoundTrip(new Vector2(1, 2), new Vector2JsonConverter(), out _));
        Assert.Equal(new Vector3(1, 2, 3), RoundTrip(new Vector3(1, 2, 3), new Vector3JsonConverter(), out var json3));
        Assert.Equal("[1.0,2.0,3.0]", json3);
        Assert.Equal(new Vector4(1, 2, 3, 4), RoundTrip(new Vector4(1, 2, 3, 4), new Vector4JsonConverter(), out _));
        Assert.Equal(new Quaternion(0, 1, 0, 0), RoundTrip(new Quaternion(0, 1, 0, 0), new QuaternionJsonConverter(), out _));
        // Arrays with too few elements surface as IndexOutOfRangeException, not a JSON error.
        Assert.Throws<IndexOutOfRangeException>(() => JsonConvert.DeserializeObject<Vector3>("[1,2]", new Vector3JsonConverter()));
        Assert.Throws<IndexOutOfRangeException>(() => JsonConvert.DeserializeObject<Quaternion>("[1,2,3]", new QuaternionJsonConverter()));
    }

    [Fact]
    public void TransformRoundTripsItsLocalValuesIntoALiveTransform()
    {
        var parent = new GameObject("rotated parent");
        // The rotated parent makes world and local values differ, so JSON matching the child's
        // local values shows local ones are written.
        parent.transform.localRotation = new Quaternion(0f, 1f, 0f, 0f);
        var child = new GameObject("child");
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = new Vector3(1, 2, 3);
        child.transform.localScale = new Vector3(4, 5, 6);
        child.transform.localRotation = new Quaternion(1f, 0f, 0f, 0f);

        var read = RoundTrip(child.transform, new TransformJsonConverter(), out var json);
        Assert.Equal("{\"position\":[1.0,2.0,3.0],\"scale\":[4.0,5.0,6.0],\"rotation\":[1.0,0.0,0.0,0.0]}", json);
        // The engine bool conversion is true only for a live object, so reading yields a usable
        // transform.
        Assert.True(read);
        Assert.Equal(new Vector3(1, 2, 3), read.localPosition);
        Assert.Equal(new Vector4(1, 0, 0, 0), new Vector4(read.localRotation.x, read.localRotation.y, read.localRotation.z, read.localRotation.w));
        // The read transform sits on its own GameObject, so it is destroyed besides the parent.
        Object.Destroy(parent);
        Object.Destroy(read.gameObject);
    }

    private class Holder
    {
        /// <summary>
        /// The attribute applies the converter to this property only.
        /// </summary>
        [JsonConverter(typeof(UnityObjectJsonConverter))]
        public Object Asset { get; set; }
    }

    [Fact]
    public void EngineObjectsInAConvertedPropertyReadBackAsObjects()
    {
        var json = JsonConvert.SerializeObject(new Holder { Asset = new Texture2D(1, 1) { name = "icon" } });
        Assert.Contains("\"name\":\"icon\"", json);
        Assert.Equal("icon", JsonConvert.DeserializeObject<Holder>(json).Asset.name);
        // A non-object token such as a number reads as null.
        Assert.Null(JsonConvert.DeserializeObject<Holder>("{\"Asset\":42}").Asset);
        Assert.Contains("\"name\":\"icon\"", JsonConvert.SerializeObject(new Texture2D(1, 1) { name = "icon" }, new UnityObjectJsonConverter()));
    }
}
