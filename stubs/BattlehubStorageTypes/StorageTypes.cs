// Stand-in for the runtime editor's storage types that StorageTypeModel reads and writes: the
// members the model reads (IsNull, Array, List, value, Object, IDToType), LinkMap as pairs of ids
// and TextureData as the texture's bytes. Not the runtime editor itself.
using System.Collections.Generic;

namespace Battlehub.Storage.Surrogates
{
    public class SerializableObject<TID>
    {
    }

    public class SerializableObjectRoot<TID>
    {
        public SerializableObject<TID> Object { get; set; }

        public Dictionary<int, string> IDToType { get; set; }
    }

    public class SerializableField<T, TID>
    {
        public T value;
    }

    public class SerializableArrayField<T, TID>
    {
        public bool IsNull { get; set; }

        public T[] Array { get; set; }
    }

    public class SerializableListField<T, TID>
    {
        public bool IsNull { get; set; }

        public List<T> List { get; set; }
    }

    /// <summary>
    /// Links one id to another.
    /// </summary>
    public class LinkMap<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull
    {
    }
}

namespace Battlehub.Storage.Surrogates.UnityEngine
{
    public struct TextureData
    {
        public byte[] Data;
    }
}
