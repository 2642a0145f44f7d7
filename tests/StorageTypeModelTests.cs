/*
 * Checks that StorageTypeModel turns storage surrogates, key-value pairs and engine value types
 * into bytes and reads them back. Bytes writes one value to a fresh stream, Read deserializes into
 * an optional seed of the requested type, and RoundTrip chains the two. A seed shows the merge
 * rules: arrays are appended to, lists are filled in place and fields absent from the bytes keep
 * the seed's value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Battlehub.Storage;
using Battlehub.Storage.Surrogates;
using Battlehub.Storage.Surrogates.UnityEngine;
using UnityEngine;
using Xunit;

namespace Tests;

public class StorageTypeModelTests
{
    private static readonly StorageTypeModel Model = new StorageTypeModel();

    private static byte[] Bytes(object value)
    {
        var stream = new MemoryStream();
        Model.Serialize(stream, value);
        return stream.ToArray();
    }

    /// <summary>
    /// With seed left at default the model builds a new instance; a given seed is filled instead.
    /// </summary>
    private static T Read<T>(byte[] bytes, T seed = default) => (T)Model.Deserialize(new MemoryStream(bytes), seed, typeof(T));

    private static T RoundTrip<T>(T value) => Read<T>(Bytes(value));

    [Fact]
    public void FieldsRoundTrip()
    {
        Assert.Equal(new Vector3Int(4, -5, 6), RoundTrip(new SerializableField<Vector3Int, Guid> { value = new Vector3Int(4, -5, 6) }).value);
        Assert.Equal(new Vector3(1, 2, 3), RoundTrip(new SerializableField<Vector3, Guid> { value = new Vector3(1, 2, 3) }).value);
        Assert.Equal(new Vector4(1, 2, 3, 4), RoundTrip(new SerializableField<Vector4, Guid> { value = new Vector4(1, 2, 3, 4) }).value);
        // A default field comes back as the zero vector.
        Assert.Equal(new Vector3Int(0, 0, 0), RoundTrip(new SerializableField<Vector3Int, Guid>()).value);
    }

    [Fact]
    public void ArraysRoundTripAndAppendToAnExistingArray()
    {
        var field = new SerializableArrayField<Vector3Int, Guid> { Array = new[] { new Vector3Int(1, 2, 3), new Vector3Int(4, 5, 6) } };
        var bytes = Bytes(field);
        Assert.Equal(field.Array, Read<SerializableArrayField<Vector3Int, Guid>>(bytes).Array);

        var existing = new SerializableArrayField<Vector3Int, Guid> { Array = new[] { new Vector3Int(9, 9, 9) } };
        // Reading into a seed appends: one seeded item plus two decoded gives three, seed first.
        Assert.Equal(new[] { new Vector3Int(9, 9, 9), new Vector3Int(1, 2, 3), new Vector3Int(4, 5, 6) }, Read(bytes, existing).Array);
        Assert.Equal(new[] { new Vector4(1, 2, 3, 4) }, RoundTrip(new SerializableArrayField<Vector4, Guid> { Array = new[] { new Vector4(1, 2, 3, 4) } }).Array);
    }

    [Fact]
    public void ListsRoundTripAndAreFilledInPlace()
    {
        var bytes = Bytes(new SerializableListField<Vector3, Guid> { List = new List<Vector3> { new Vector3(1, 2, 3) } });
        Assert.Equal(new[] { new Vector3(1, 2, 3) }, Read<SerializableListField<Vector3, Guid>>(bytes).List);

        var list = new List<Vector3> { new Vector3(0, 0, 1) };
        var existing = new SerializableListField<Vector3, Guid> { List = list };
        // The seed's own List instance is kept and extended, not replaced.
        Assert.Same(list, Read(bytes, existing).List);
        Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(1, 2, 3) }, list);
        Assert.Equal(new[] { new Vector3Int(7, 8, 9) }, RoundTrip(new SerializableListField<Vector3Int, Guid> { List = new List<Vector3Int> { new Vector3Int(7, 8, 9) } }).List);
    }

    [Fact]
    public void IsNullIsWrittenOnlyWhenTrue()
    {
        // An unset array field or an empty list writes no bytes at all.
        Assert.Empty(Bytes(new SerializableArrayField<Vector3, Guid>()));
        Assert.Empty(Bytes(new SerializableListField<Vector4, Guid> { List = new List<Vector4>() }));
        var isNull = new SerializableArrayField<Vector3, Guid> { IsNull = true };
        // IsNull true is the only thing written, two bytes in all, and it reads back as true.
        Assert.Equal(2, Bytes(isNull).Length);
        Assert.True(RoundTrip(isNull).IsNull);
    }

    [Fact]
    public void RootRoundTripsItsObjectAndTypeMap()
    {
        // The null entry for key 2 must survive the round trip as a null value.
        var root = RoundTrip(new SerializableObjectRoot<Guid> { Object = new SerializableObject<Guid>(), IDToType = new Dictionary<int, string> { [1] = "Cube", [2] = null } });
        Assert.NotNull(root.Object);
        Assert.Equal(new Dictionary<int, string> { [1] = "Cube", [2] = null }, root.IDToType);
        // A root without an Object reads back with Object still null.
        Assert.Null(RoundTrip(new SerializableObjectRoot<Guid>()).Object);
    }

    [Fact]
    public void PairsRoundTrip()
    {
        var a = Guid.NewGuid();
        var b = Guid.NewGuid();
        Assert.Equal(new KeyValuePair<Guid, Guid>(a, b), RoundTrip(new KeyValuePair<Guid, Guid>(a, b)));
        Assert.Equal(new KeyValuePair<string, Guid>("k", a), RoundTrip(new KeyValuePair<string, Guid>("k", a)));
        Assert.Equal(new KeyValuePair<string, Color>("c", new Color(1, 0.5f, 0, 0.25f)), RoundTrip(new KeyValuePair<string, Color>("c", new Color(1, 0.5f, 0, 0.25f))));
        Assert.Equal(new KeyValuePair<string, Vector4>("v", new Vector4(1, 2, 3, 4)), RoundTrip(new KeyValuePair<string, Vector4>("v", new Vector4(1, 2, 3, 4))));
        Assert.Equal(new KeyValuePair<string, float>("f", 0.5f), RoundTrip(new KeyValuePair<string, float>("f", 0.5f)));
        Assert.Equal(new KeyValuePair<int, string>(-1, "s"), RoundTrip(new KeyValuePair<int, string>(-1, "s")));

        // Both links in the map must come back, with the pair's key intact.
        var links = RoundTrip(new KeyValuePair<Guid, LinkMap<Guid, Guid>>(a, new LinkMap<Guid, Guid> { [a] = b, [b] = a }));
        Assert.Equal(a, links.Key);
        Assert.Equal(new Dictionary<Guid, Guid> { [a] = b, [b] = a }, links.Value);
        Assert.Equal(new byte[] { 1, 2, 3 }, RoundTrip(new KeyValuePair<string, TextureData>("t", new TextureData { Data = new byte[] { 1, 2, 3 } })).Value.Data);
    }

    [Fact]
    public void UnknownFieldsAreSkippedAndAbsentOnesKeepTheSeed()
    {
        // Field 9 (varint 5) ahead of the value, then field 1 holding only the vector's y.
        var y = BitConverter.GetBytes(7f);
        // Only y is present, so x and z come from the seed: (1, 2, 3) becomes (1, 7, 3).
        var bytes = new byte[] { 0x48, 0x05, 0x0A, 0x05, 0x15 }.Concat(y).ToArray();
        var seeded = new SerializableField<Vector3, Guid> { value = new Vector3(1, 2, 3) };
        Assert.Equal(new Vector3(1, 7, 3), Read(bytes, seeded).value);

        // The same leading bytes as above; only the value follows, so the key 3 comes from the
        // seed and the value becomes "v".
        var pair = Read(new byte[] { 0x48, 0x05, 0x12, 0x01, (byte)'v' }, new KeyValuePair<int, string>(3, "old"));
        Assert.Equal(new KeyValuePair<int, string>(3, "v"), pair);
    }

    [Fact]
    public void TypesTheModelDoesNotKnowAreRefused()
    {
        // Writing each of these three types must throw InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Bytes(new Rect()));
        Assert.Throws<InvalidOperationException>(() => Bytes(new MeshSurrogate<Guid>()));
        Assert.Throws<InvalidOperationException>(() => Bytes(new SerializableField<Guid>()));
    }
}
