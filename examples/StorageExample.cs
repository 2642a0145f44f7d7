using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Battlehub.Storage;
using Battlehub.Storage.Surrogates;
using Battlehub.Storage.Surrogates.UnityEngine;
using UnityEngine;

namespace Examples;

public static class StorageExample
{
    private static readonly StorageTypeModel Model = new StorageTypeModel();

    public static Task Run()
    {
        var a = new Guid("11111111-1111-1111-1111-111111111111");
        var b = new Guid("22222222-2222-2222-2222-222222222222");
        var links = new LinkMap<Guid, Guid> { [a] = b, [b] = a };

        RoundTrip(new SerializableObjectRoot<Guid> { Object = new SerializableObject<Guid>(), IDToType = new Dictionary<int, string> { [1] = "Cube", [2] = "Light" } });
        RoundTrip(new SerializableField<Vector3, Guid> { value = new Vector3(1, 2, 3) });
        RoundTrip(new SerializableField<Vector3Int, Guid> { value = new Vector3Int(4, 5, 6) });
        RoundTrip(new SerializableField<Vector4, Guid> { value = new Vector4(1, 2, 3, 4) });
        RoundTrip(new SerializableArrayField<Vector3, Guid> { Array = new[] { new Vector3(1, 0, 0), new Vector3(0, 1, 0) } });
        RoundTrip(new SerializableArrayField<Vector3Int, Guid> { Array = new[] { new Vector3Int(1, 2, 3), new Vector3Int(-1, -2, -3) } });
        RoundTrip(new SerializableArrayField<Vector4, Guid> { IsNull = true });
        RoundTrip(new SerializableListField<Vector3, Guid> { List = new List<Vector3> { new Vector3(7, 8, 9) } });
        RoundTrip(new SerializableListField<Vector3Int, Guid> { List = new List<Vector3Int> { new Vector3Int(7, 8, 9), new Vector3Int(0, 0, 1) } });
        RoundTrip(new SerializableListField<Vector4, Guid> { List = new List<Vector4> { new Vector4(0.5f, 0.25f, 0, 1) } });
        RoundTrip(new KeyValuePair<Guid, Guid>(a, b));
        RoundTrip(new KeyValuePair<string, Guid>("owner", a));
        RoundTrip(new KeyValuePair<string, Color>("tint", new Color(1f, 0.5f, 0f, 0.75f)));
        RoundTrip(new KeyValuePair<string, Vector4>("offset", new Vector4(1, 2, 3, 4)));
        RoundTrip(new KeyValuePair<string, float>("weight", 0.125f));
        RoundTrip(new KeyValuePair<int, string>(7, "Mesh"));
        RoundTrip(new KeyValuePair<Guid, LinkMap<Guid, Guid>>(a, links));
        RoundTrip(new KeyValuePair<string, TextureData>("albedo", new TextureData { Data = new byte[] { 0x89, 0x50, 0x4E, 0x47 } }));

        foreach (var unknown in new object[] { new Rect(), new MeshSurrogate<Guid>() })
        {
            try
            {
                Model.Serialize(new MemoryStream(), unknown);
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine($"{Name(unknown.GetType())} refused: {ex.Message}");
            }
        }
        return Task.CompletedTask;
    }

    private static void RoundTrip(object value)
    {
        var stream = new MemoryStream();
        Model.Serialize(stream, value);
        stream.Position = 0;
        var read = Model.Deserialize(stream, null, value.GetType());
        Console.WriteLine($"{Name(value.GetType())}: {Describe(value)} -> {stream.Length} bytes -> {Describe(read)}");
    }

    private static string Name(Type type) => type.IsGenericType
        ? type.Name.Split('`')[0] + "<" + string.Join(", ", type.GetGenericArguments().Select(Name)) + ">"
        : type.Name;

    private static string Describe(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case TextureData texture:
                return "bytes " + Convert.ToHexString(texture.Data);
            case SerializableObjectRoot<Guid> root:
                return $"{{Object: {(root.Object == null ? "null" : "set")}, IDToType: {Describe(root.IDToType)}}}";
            case IDictionary map:
                return "{" + string.Join(", ", map.Keys.Cast<object>().Select(k => $"{Describe(k)}: {Describe(map[k])}")) + "}";
            case IEnumerable items and not string:
                return "[" + string.Join(", ", items.Cast<object>().Select(Describe)) + "]";
        }
        var type = value.GetType();
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
            return $"({Describe(type.GetProperty("Key")!.GetValue(value))}, {Describe(type.GetProperty("Value")!.GetValue(value))})";
        if (type.Namespace == "Battlehub.Storage.Surrogates")
            return "{" + string.Join(", ", type.GetFields().Cast<System.Reflection.MemberInfo>().Concat(type.GetProperties())
                .Select(m => $"{m.Name}: {Describe(m is System.Reflection.FieldInfo f ? f.GetValue(value) : ((System.Reflection.PropertyInfo)m).GetValue(value))}")) + "}";
        return value.ToString();
    }
}
