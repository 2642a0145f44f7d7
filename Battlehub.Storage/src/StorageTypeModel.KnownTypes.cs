/*
 * Holds a protobuf-net type model's key table, its Deserialize dispatch and the Write and Read
 * pairs for engine vectors, colors, link maps, texture bytes and a few Guid-based wrappers. The
 * numbers in knownTypes are the same ones used by the case labels in Deserialize and in Serialize,
 * so one number must name one type in all three places. Writers emit a protobuf field header
 * before each value, and nested values are framed with StartSubItem and EndSubItem. Readers loop
 * over field headers until the current message ends, keep whatever the stream leaves out, and skip
 * fields they do not know.
 */
using System;
using System.Collections.Generic;
using ProtoBuf.Meta;
using Battlehub.Storage.Surrogates;

namespace Battlehub.Storage
{
    public sealed partial class StorageTypeModel : TypeModel
    {
        /// <summary>
        /// Every type with a writer of its own, under its key in the Serialize table.
        /// </summary>
        static StorageTypeModel()
        {
            // Assigned once by the static constructor, before any static member or instance of the
            // class is first used. Lookups compare Type objects exactly, so a class derived from
            // LinkMap<Guid, Guid> has no entry, and neither does a LinkMap with other type
            // arguments. Each number here must equal the case label for the same type in Serialize
            // and Deserialize. For example, Vector3 is 261 in all three.
            knownTypes = new System.Collections.Generic.Dictionary<System.Type, int>
            {
                { typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, System.Guid>), 119 },
                { typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, System.Guid>), 120 },
                { typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, System.Guid>), 121 },
                { typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, System.Guid>), 122 },
                { typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, System.Guid>), 123 },
                { typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, System.Guid>), 124 },
                { typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, System.Guid>), 125 },
                { typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, System.Guid>), 126 },
                { typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, System.Guid>), 127 },
                { typeof(Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>), 128 },
                { typeof(UnityEngine.Color), 158 },
                { typeof(UnityEngine.Vector3Int), 259 },
                { typeof(UnityEngine.Vector3), 261 },
                { typeof(UnityEngine.Vector4), 263 },
                { typeof(Battlehub.Storage.Surrogates.UnityEngine.TextureData), 287 },
                { typeof(Battlehub.Storage.Surrogates.SerializableObject<System.Guid>), 331 },
                { typeof(Battlehub.Storage.Surrogates.SerializableObjectRoot<System.Guid>), 334 },
                { typeof(System.Collections.Generic.KeyValuePair<System.Guid, System.Guid>), 335 },
                { typeof(System.Collections.Generic.KeyValuePair<System.Guid, Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>>), 336 },
                { typeof(System.Collections.Generic.KeyValuePair<System.String, System.Guid>), 337 },
                { typeof(System.Collections.Generic.KeyValuePair<System.String, Battlehub.Storage.Surrogates.UnityEngine.TextureData>), 338 },
                { typeof(System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Color>), 339 },
                { typeof(System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Vector4>), 340 },
                { typeof(System.Collections.Generic.KeyValuePair<System.String, System.Single>), 341 },
                { typeof(System.Collections.Generic.KeyValuePair<System.Int32, System.String>), 342 },
            };
        }

        /// <summary>
        /// Reads one value whose type is named by key, merging into value when one is given. A
        /// struct starts from its default when value is null, and so does the root, which its
        /// reader needs. Keys without a reader return null.
        /// </summary>
        protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source)
        {
            // Only the key decides which Read runs. value is cast to that key's type, so a
            // non-null value of any other type throws InvalidCastException before anything is read
            // from source.
            switch (key)
            {
                // For a reference type a null value passes the cast unchanged. The field reader
                // for key 119 then creates the wrapper itself and registers it when it meets the
                // first field or the end of the message.
                case 119: return Read((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, System.Guid>)value, source);
                case 120: return Read((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, System.Guid>)value, source);
                case 121: return Read((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, System.Guid>)value, source);
                case 122: return Read((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, System.Guid>)value, source);
                case 123: return Read((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, System.Guid>)value, source);
                case 124: return Read((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, System.Guid>)value, source);
                case 125: return Read((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, System.Guid>)value, source);
                case 126: return Read((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, System.Guid>)value, source);
                case 127: return Read((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, System.Guid>)value, source);
                case 128: return Read((Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>)value, source);
                // Struct cases unbox value into a copy, and the Read result is boxed again on
                // return, so the caller's boxed value is never modified. For example, a boxed
                // Color (1, 0, 0, 1) with a stream holding only field 2 = 0.5 comes back as a new
                // box holding (1, 0.5, 0, 1).
                case 158: return Read(value == null ? default(UnityEngine.Color) : (UnityEngine.Color)value, source);
                case 259: return Read(value == null ? default(UnityEngine.Vector3Int) : (UnityEngine.Vector3Int)value, source);
                case 261: return Read(value == null ? default(UnityEngine.Vector3) : (UnityEngine.Vector3)value, source);
                case 263: return Read(value == null ? default(UnityEngine.Vector4) : (UnityEngine.Vector4)value, source);
                case 287: return Read(value == null ? default(Battlehub.Storage.Surrogates.UnityEngine.TextureData) : (Battlehub.Storage.Surrogates.UnityEngine.TextureData)value, source);
                case 331: return Read((Battlehub.Storage.Surrogates.SerializableObject<System.Guid>)value, source);
                // The explicit cast runs before the ?? operator, so a non-null value of another
                // type still throws InvalidCastException instead of being replaced by a fresh
                // root.
                case 334: return Read((Battlehub.Storage.Surrogates.SerializableObjectRoot<System.Guid>)value ?? new Battlehub.Storage.Surrogates.SerializableObjectRoot<System.Guid>(), source);
                // For the Guid pair, a null value reads into a default pair. The LinkMap reader
                // calls this same overload for each link, also starting from a default pair.
                case 335: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.Guid, System.Guid>) : (System.Collections.Generic.KeyValuePair<System.Guid, System.Guid>)value, source);
                case 336: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.Guid, Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>>) : (System.Collections.Generic.KeyValuePair<System.Guid, Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>>)value, source);
                case 337: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.String, System.Guid>) : (System.Collections.Generic.KeyValuePair<System.String, System.Guid>)value, source);
                case 338: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.String, Battlehub.Storage.Surrogates.UnityEngine.TextureData>) : (System.Collections.Generic.KeyValuePair<System.String, Battlehub.Storage.Surrogates.UnityEngine.TextureData>)value, source);
                case 339: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Color>) : (System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Color>)value, source);
                case 340: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Vector4>) : (System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Vector4>)value, source);
                case 341: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.String, System.Single>) : (System.Collections.Generic.KeyValuePair<System.String, System.Single>)value, source);
                case 342: return Read(value == null ? default(System.Collections.Generic.KeyValuePair<System.Int32, System.String>) : (System.Collections.Generic.KeyValuePair<System.Int32, System.String>)value, source);
            }
            // Nothing is consumed from source on this path. That includes keys that Serialize does
            // handle, such as 0 or 139.
            return null;
        }

        /// <summary>
        /// Taken by the Serialize cases whose types have no writer here; their serializers belong
        /// to the larger program. Refuses the value as protobuf-net refuses a type it does not know.
        /// </summary>
        private static void Write(object obj, global::ProtoBuf.ProtoWriter writer)
        {
            // The null-conditional call keeps a null obj from throwing here, and null is passed on
            // as the type. C# picks the most specific applicable overload, so this object overload
            // is bound only when a cast type has no Write overload of its own, and the mismatch
            // then shows up at run time rather than at compile time.
            TypeModel.ThrowUnexpectedType(obj?.GetType());
        }

        /// <summary>
        /// Components x, y and z are fields 1, 2 and 3, each always written as a Fixed32 float.
        /// </summary>
        private static void Write(UnityEngine.Vector3 obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Each field is a header followed by its value. For field 1 with wire type Fixed32 the
            // header is the single byte (1 << 3) | 5 = 13, followed by the four bytes of x. No
            // component is skipped when it is zero, so every Vector3, including (0, 0, 0), takes
            // 15 bytes.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.x, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.y, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.z, writer);
        }
        /// <summary>
        /// The incoming vector seeds the result, so a component missing from the stream keeps its
        /// value.
        /// </summary>
        private static UnityEngine.Vector3 Read(UnityEngine.Vector3 obj, global::ProtoBuf.ProtoReader reader)
        {
            // ReadFieldHeader returns the next field number, or zero at the end of the current
            // message or sub-item, which ends the loop. Fields may arrive in any order, and a
            // number seen twice keeps its last value.
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        // ReadSingle consumes the Fixed32 value the writer emits. With an incoming
                        // (1, 2, 3) and a stream holding only field 2 = 5, the result is (1, 5,
                        // 3).
                        obj.x = reader.ReadSingle();
                        continue;
                    case 2:
                        obj.y = reader.ReadSingle();
                        continue;
                    case 3:
                        obj.z = reader.ReadSingle();
                        continue;
                    default:
                        // The payload of an unknown field number must be consumed with SkipField.
                        // Otherwise its bytes would be taken as the next header and the rest of
                        // the message would be misread.
                        reader.SkipField();
                        continue;
                }
            // obj is the method's own copy of the caller's struct, so the result exists only in
            // this return value and the caller must store it.
            return obj;
        }
        /// <summary>
        /// Components x, y and z are fields 1, 2 and 3, each always written as a varint.
        /// </summary>
        private static void Write(UnityEngine.Vector3Int obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Int32 is varint-encoded. A small non-negative value takes one byte after its header,
            // while a negative one such as -1 takes ten. So (1, -1, 0) needs 3 header bytes plus 1
            // + 10 + 1 value bytes, 15 bytes in all.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
            global::ProtoBuf.ProtoWriter.WriteInt32(obj.x, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
            global::ProtoBuf.ProtoWriter.WriteInt32(obj.y, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
            global::ProtoBuf.ProtoWriter.WriteInt32(obj.z, writer);
        }
        /// <summary>
        /// Mirrors the Vector3Int writer: fields 1 to 3 are read as varint Int32, any other field
        /// is skipped, and components absent from the stream keep their incoming values.
        /// </summary>
        private static UnityEngine.Vector3Int Read(UnityEngine.Vector3Int obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        obj.x = reader.ReadInt32();
                        continue;
                    case 2:
                        obj.y = reader.ReadInt32();
                        continue;
                    case 3:
                        obj.z = reader.ReadInt32();
                        continue;
                    default:
                        reader.SkipField();
                        continue;
                }
            return obj;
        }
        /// <summary>
        /// Components x, y, z and w are fields 1 to 4, each always written as a Fixed32 float.
        /// </summary>
        private static void Write(UnityEngine.Vector4 obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Same framing as Vector3 with a fourth Fixed32 field for w, so every Vector4 takes
            // exactly 20 bytes.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.x, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.y, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.z, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.w, writer);
        }
        /// <summary>
        /// Like the Vector3 reader, it starts from the vector passed in. Deserializing into (0, 0,
        /// 0, 1) from a stream with only fields 1 to 3 keeps w at 1.
        /// </summary>
        private static UnityEngine.Vector4 Read(UnityEngine.Vector4 obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        obj.x = reader.ReadSingle();
                        continue;
                    case 2:
                        obj.y = reader.ReadSingle();
                        continue;
                    case 3:
                        obj.z = reader.ReadSingle();
                        continue;
                    case 4:
                        obj.w = reader.ReadSingle();
                        continue;
                    default:
                        reader.SkipField();
                        continue;
                }
            return obj;
        }
        /// <summary>
        /// Channels r, g, b and a are fields 1 to 4, each always written as a Fixed32 float.
        /// </summary>
        private static void Write(UnityEngine.Color obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Uses the same field numbers and wire types as the Vector4 writer, so the bytes of a
            // Color and of a Vector4 cannot be told apart. Only the key the caller uses, 158 or
            // 263, records which type was written.
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.r, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.g, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.b, writer);
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Fixed32, writer);
            global::ProtoBuf.ProtoWriter.WriteSingle(obj.a, writer);
        }
        /// <summary>
        /// Channels missing from the stream keep the incoming color's values. When Deserialize gets
        /// a null value it passes default(Color), so every missing channel is zero.
        /// </summary>
        private static UnityEngine.Color Read(UnityEngine.Color obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        obj.r = reader.ReadSingle();
                        continue;
                    case 2:
                        obj.g = reader.ReadSingle();
                        continue;
                    case 3:
                        obj.b = reader.ReadSingle();
                        continue;
                    case 4:
                        obj.a = reader.ReadSingle();
                        continue;
                    default:
                        reader.SkipField();
                        continue;
                }
            return obj;
        }
        /// <summary>
        /// Each link is one field 1 sub-message, written by the Guid pair writer, in the map's
        /// enumeration order.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.LinkMap<Guid, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Only the exact LinkMap<Guid, Guid> type is accepted. A derived instance is reported
            // through ThrowUnexpectedSubtype before any link is written.
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.LinkMap<Guid, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.LinkMap<Guid, Guid>), obj.GetType());
            // Each link becomes its own field 1 entry. A map of three links writes three
            // length-prefixed sub-messages, and an empty map writes no bytes at all.
            foreach (var link in obj)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
                // StartSubItem opens the length-prefixed frame for the nested pair and returns a
                // token. EndSubItem with that same token closes it, so the pair must be written
                // between the two calls, and nested frames close in the reverse order of opening.
                var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                Write(link, writer);
                global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }
        }
        /// <summary>
        /// Links are added to the map passed in, and a key already there takes the new value.
        /// </summary>
        private static Battlehub.Storage.Surrogates.LinkMap<Guid, Guid> Read(Battlehub.Storage.Surrogates.LinkMap<Guid, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            // The map is created on the first field and registered with NoteObject
                            // before anything is read into it. A map supplied by the caller is
                            // filled in place and never replaced.
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.LinkMap<Guid, Guid>(), reader);
                            var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                            // Each link is read into a fresh default pair. A pair message missing
                            // its key or value therefore gets the default for that side, never a
                            // value left over from an earlier link.
                            var link = Read(new System.Collections.Generic.KeyValuePair<Guid, Guid>(), reader);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            obj[link.Key] = link.Value;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.LinkMap<Guid, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            // The result is never null. A null input with an empty stream still returns a new,
            // registered, empty LinkMap.
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.LinkMap<Guid, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// The texture's bytes are field 1, written only when present.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.UnityEngine.TextureData obj, global::ProtoBuf.ProtoWriter writer)
        {
            // A null Data writes nothing, so that TextureData produces an empty message. An empty
            // but non-null array still writes the field 1 header byte and a zero length, two bytes
            // in all.
            var data = obj.Data;
            if (data != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
                global::ProtoBuf.ProtoWriter.WriteBytes(data, writer);
            }
        }
        private static Battlehub.Storage.Surrogates.UnityEngine.TextureData Read(Battlehub.Storage.Surrogates.UnityEngine.TextureData obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        // Passing null to AppendBytes reads the field into a new array rather than
                        // extending the current Data. If field 1 appears twice, the second
                        // occurrence replaces the first.
                        obj.Data = global::ProtoBuf.ProtoReader.AppendBytes(null, reader);
                        continue;
                    default:
                        reader.SkipField();
                        continue;
                }
            return obj;
        }
        /// <summary>
        /// The base object has no members of its own, so only its type is checked.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableObject<Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            // No fields are written for the exact type, so a SerializableObject<Guid> serializes
            // to zero bytes. A derived instance is refused rather than written as an empty base.
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableObject<Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableObject<Guid>), obj.GetType());
        }
        private static Battlehub.Storage.Surrogates.SerializableObject<Guid> Read(Battlehub.Storage.Surrogates.SerializableObject<Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            // Every field is skipped because the type reads none. The instance is created on the
            // first field or after the loop, so a null input always comes back as a new registered
            // object.
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableObject<Guid>(), reader);
                reader.SkipField();
            }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableObject<Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Same layout as the other array writers: optional IsNull in field 1, then one field 2
        /// sub-message per element.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid>), obj.GetType());
            // IsNull is written only when true, and false produces no bytes. A wrapper with IsNull
            // false and a null or empty Array therefore writes nothing at all.
            bool isNull = obj.IsNull;
            if (isNull)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                global::ProtoBuf.ProtoWriter.WriteBoolean(isNull, writer);
            }

            // Elements are not packed. Each Vector3Int gets its own field 2 header and length
            // prefix, so two (0, 0, 0) elements take 2 × (1 header + 1 length + 6 body) = 16
            // bytes.
            if (obj.Array != null)
                foreach (var item in obj.Array)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                    Write(item, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
        }
        /// <summary>
        /// Field 1 is written unconditionally, as for the other field wrappers.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid>), obj.GetType());
            // Zero components are still written, so a (0, 0, 0) value costs 1 header + 1 length +
            // 6 body = 8 bytes.
            UnityEngine.Vector3Int value = obj.value;
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(value, writer);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        private static Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid> Read(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            // The wrapper is created only when the first field arrives and is
                            // registered with NoteObject before its value is read. An instance
                            // supplied by the caller is reused.
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid>(), reader);
                            // The current value seeds the nested read, so components missing from
                            // the sub-message keep what obj.value held.
                            UnityEngine.Vector3Int current = obj.value;
                            var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                            UnityEngine.Vector3Int value = Read(current, reader);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            // Vector3Int is a struct and Read returned a modified copy. This
                            // assignment is what stores the result; without it obj.value would
                            // stay as it was.
                            obj.value = value;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, Guid>(), reader);
            return obj;
        }
    }
}
