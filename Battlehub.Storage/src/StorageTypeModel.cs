/*
 * Encodes and decodes Battlehub storage surrogate wrappers in protobuf wire format through static
 * Write and Read overloads that TypeModel dispatches to. The wrappers cover single Vector3 and
 * Vector4 values, arrays and lists of Vector3Int, Vector3 and Vector4, an object root with an
 * int-to-string type map, and Guid key/value pairs. Each writer emits numbered fields and hands
 * nested values to the matching overload for their type. Each reader loops over field headers
 * until the message ends, creates its target lazily when none is passed in, merges repeated data
 * into what the target already holds, and skips unknown field numbers. Every nested value sits
 * between a StartSubItem and EndSubItem call whose token must be passed back in pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ProtoBuf.Meta;

namespace Battlehub.Storage
{
    public sealed partial class StorageTypeModel : TypeModel
    {

        /// <summary>
        /// Reads a SerializableArrayField of Vector3Int from the current message. It merges into
        /// obj when one is passed in, creates a fresh instance otherwise, and returns the instance
        /// even when the message has no fields.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid> Read(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            // ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends
            // the loop. Each case uses continue to go back for the next header.
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            // The instance is created lazily on the first field seen, so a caller
                            // passing null gets a new object and a caller passing one keeps it.
                            // NoteObject gives the new instance to the reader before its contents
                            // are filled in.
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid>(), reader);
                            // The writer emits field 1 only when IsNull is true. When the field is
                            // absent, IsNull keeps whatever the instance already held.
                            bool isNull = reader.ReadBoolean();
                            obj.IsNull = isNull;
                            continue;
                        }
                    case 2:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid>(), reader);
                            UnityEngine.Vector3Int[] array = obj.Array;
                            System.Collections.Generic.List<UnityEngine.Vector3Int> items = new System.Collections.Generic.List<UnityEngine.Vector3Int>();
                            // Keeps the field number so TryReadFieldHeader can consume consecutive
                            // field-2 entries in one pass. It stops at the first header of any
                            // other field and leaves that header for the outer loop.
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                // Each element is a length-delimited sub-message. The token from
                                // StartSubItem must be passed to EndSubItem after the element is
                                // read, so that the reader returns to the bounds of the enclosing
                                // message.
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                // Every element is decoded from a default Vector3Int, so nothing
                                // carries over from the element before it.
                                items.Add(Read(new UnityEngine.Vector3Int(), reader));
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            // New elements are appended after existing ones instead of replacing
                            // them. Example: with an array of 2 already present and 3 elements
                            // read, offset is 2 and the result has length 5, with the old items at
                            // indexes 0–1 and the new ones at 2–4. If field 2 appears in two
                            // separate runs, the second run appends to the first.
                            int offset = array == null ? 0 : array.Length;
                            UnityEngine.Vector3Int[] result = new UnityEngine.Vector3Int[offset + items.Count];
                            if (offset != 0) array.CopyTo(result, 0);
                            items.CopyTo(result, offset);
                            obj.Array = result;
                            continue;
                        }
                    // Unknown field numbers are skipped, so data carrying extra fields still
                    // reads. The instance is still created here.
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            // Covers an empty message, where no case ran, so the caller still receives a non-null
            // instance.
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a SerializableListField of Vector3Int. Field 1 carries the IsNull flag, and field
        /// 2 repeats once per element, each as a nested message. The layout matches the Read
        /// overload for the same type.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            // Only the exact generic type is accepted. An instance of a subclass goes to
            // ThrowUnexpectedSubtype instead of being written with this layout.
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid>), obj.GetType());
            bool isNull = obj.IsNull;
            // The flag is written only when true. A reader that sees no field 1 leaves IsNull as
            // its instance had it.
            if (isNull)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                global::ProtoBuf.ProtoWriter.WriteBoolean(isNull, writer);
            }

            // A null list writes no elements, and neither does an empty one, so on the wire the
            // two differ only by the IsNull flag.
            if (obj.List != null)
                foreach (var item in obj.List)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
                    // Passing null to StartSubItem opens a nested message that is closed by the
                    // EndSubItem below. Between the two calls, the Vector3Int overload of Write
                    // encodes the element.
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                    Write(item, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
        }
        /// <summary>
        /// Reads a SerializableListField of Vector3Int, creating the instance lazily and skipping
        /// unknown fields as the array reader does.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid> Read(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid>(), reader);
                            bool isNull = reader.ReadBoolean();
                            obj.IsNull = isNull;
                            continue;
                        }
                    case 2:
                        {

                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid>(), reader);
                            // When a list already exists, elements are added to it, so reading
                            // into a populated instance appends rather than replaces. A new list
                            // is created only when List was null.
                            var existing = obj.List;
                            var list = existing == null ? new System.Collections.Generic.List<UnityEngine.Vector3Int>() : existing;
                            // Consecutive field-2 headers are consumed by TryReadFieldHeader
                            // inside the do loop. The loop always reads at least one element,
                            // because the outer switch has already matched field 2.
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                list.Add(Read(new UnityEngine.Vector3Int(), reader));
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            // Only a newly created list needs to be assigned back, because an
                            // existing list was filled in place.
                            if (existing != list) obj.List = list;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a single Vector3 wrapper. Field 1 is always written as a nested message,
        /// including for a zero vector, since no default check is made.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid>), obj.GetType());
            // obj.value is a struct copy, and the Vector3 overload of Write encodes it between the
            // sub-item tokens.
            UnityEngine.Vector3 value = obj.value;
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(value, writer);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        /// <summary>
        /// Reads a single Vector3 wrapper, creating it lazily when obj is null and skipping any
        /// field other than 1.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid> Read(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid>(), reader);
                            // The current value is the starting point for the nested read. Because
                            // Vector3 is a struct, the result has to be assigned back to obj.value
                            // before the change is visible.
                            UnityEngine.Vector3 current = obj.value;
                            var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                            UnityEngine.Vector3 value = Read(current, reader);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            obj.value = value;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a SerializableArrayField of Vector3 with the same layout as the list writers: an
        /// optional IsNull flag in field 1, then one nested field 2 per array element.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid>), obj.GetType());
            bool isNull = obj.IsNull;
            if (isNull)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                global::ProtoBuf.ProtoWriter.WriteBoolean(isNull, writer);
            }

            // A null Array writes no field-2 entries, and an empty array writes none either.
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
        /// Reads a SerializableArrayField of Vector3 by collecting each run of field-2 elements
        /// into a temporary list and then building one new array. The old array is never changed in
        /// place.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid> Read(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid>(), reader);
                            bool isNull = reader.ReadBoolean();
                            obj.IsNull = isNull;
                            continue;
                        }
                    case 2:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid>(), reader);
                            UnityEngine.Vector3[] array = obj.Array;
                            System.Collections.Generic.List<UnityEngine.Vector3> items = new System.Collections.Generic.List<UnityEngine.Vector3>();
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                // Each element starts from a default Vector3 and is decoded by the
                                // Vector3 overload of Read.
                                items.Add(Read(new UnityEngine.Vector3(), reader));
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            // With Array null, offset is 0 and the copy is skipped, so result
                            // holds only the newly read elements. An empty existing array also
                            // gives offset 0. Example: Array null and 4 elements read gives a
                            // result of length 4.
                            int offset = array == null ? 0 : array.Length;
                            UnityEngine.Vector3[] result = new UnityEngine.Vector3[offset + items.Count];
                            if (offset != 0) array.CopyTo(result, 0);
                            items.CopyTo(result, offset);
                            // A fresh array replaces the old reference, so another holder of the
                            // previous array does not see the new elements.
                            obj.Array = result;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a SerializableListField of Vector3 with field 1 for the IsNull flag and field 2
        /// once per list element.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid>), obj.GetType());
            bool isNull = obj.IsNull;
            if (isNull)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                global::ProtoBuf.ProtoWriter.WriteBoolean(isNull, writer);
            }

            // Elements are enumerated directly from the list, so the list must not be changed
            // while it is being written.
            if (obj.List != null)
                foreach (var item in obj.List)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                    Write(item, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
        }
        /// <summary>
        /// Reads a SerializableListField of Vector3, appending to an existing List or creating one
        /// when it is null.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid> Read(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid>(), reader);
                            bool isNull = reader.ReadBoolean();
                            obj.IsNull = isNull;
                            continue;
                        }
                    case 2:
                        {

                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid>(), reader);
                            var existing = obj.List;
                            // Reusing the existing list means elements read earlier through the
                            // same instance stay at the front.
                            var list = existing == null ? new System.Collections.Generic.List<UnityEngine.Vector3>() : existing;
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                list.Add(Read(new UnityEngine.Vector3(), reader));
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            // Reference comparison tells whether a new list was made. Only then is
                            // obj.List assigned.
                            if (existing != list) obj.List = list;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a single Vector4 wrapper, always emitting field 1 as a nested message encoded by
        /// the Vector4 overload of Write.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid>), obj.GetType());
            UnityEngine.Vector4 value = obj.value;
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
            Write(value, writer);
            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
        }
        /// <summary>
        /// Reads a single Vector4 wrapper into obj, or into a new instance when obj is null.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid> Read(Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid>(), reader);
                            // The existing value seeds the nested read. If field 1 appears twice,
                            // the second read starts from the result of the first, and the last
                            // assignment stands.
                            UnityEngine.Vector4 current = obj.value;
                            var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                            UnityEngine.Vector4 value = Read(current, reader);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            obj.value = value;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a SerializableArrayField of Vector4, with the IsNull flag in field 1 and one
        /// nested field 2 per element.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid>), obj.GetType());
            bool isNull = obj.IsNull;
            if (isNull)
            {
                // Field 1 uses the Variant wire type because it carries a boolean. Field 2 uses
                // String because each element is length-delimited.
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                global::ProtoBuf.ProtoWriter.WriteBoolean(isNull, writer);
            }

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
        /// Reads a SerializableArrayField of Vector4, appending each run of elements to whatever
        /// array the instance already holds.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid> Read(Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid>(), reader);
                            bool isNull = reader.ReadBoolean();
                            obj.IsNull = isNull;
                            continue;
                        }
                    case 2:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid>(), reader);
                            UnityEngine.Vector4[] array = obj.Array;
                            System.Collections.Generic.List<UnityEngine.Vector4> items = new System.Collections.Generic.List<UnityEngine.Vector4>();
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                items.Add(Read(new UnityEngine.Vector4(), reader));
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            // Example: an existing array of 4 and 1 element read gives offset 4
                            // and a result of length 5, with the new element at index 4.
                            int offset = array == null ? 0 : array.Length;
                            UnityEngine.Vector4[] result = new UnityEngine.Vector4[offset + items.Count];
                            if (offset != 0) array.CopyTo(result, 0);
                            items.CopyTo(result, offset);
                            obj.Array = result;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes a SerializableListField of Vector4 with the same two-field layout as the other
        /// list writers.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            if (obj.GetType() != typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid>)) TypeModel.ThrowUnexpectedSubtype(typeof(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid>), obj.GetType());
            bool isNull = obj.IsNull;
            if (isNull)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                global::ProtoBuf.ProtoWriter.WriteBoolean(isNull, writer);
            }

            if (obj.List != null)
                foreach (var item in obj.List)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                    Write(item, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
        }
        /// <summary>
        /// Reads a SerializableListField of Vector4, appending to the existing List when present.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid> Read(Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid>(), reader);
                            bool isNull = reader.ReadBoolean();
                            obj.IsNull = isNull;
                            continue;
                        }
                    case 2:
                        {

                            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid>(), reader);
                            var existing = obj.List;
                            // A null List is replaced by a new list only when at least one field-2
                            // entry is present. Otherwise List is left untouched.
                            var list = existing == null ? new System.Collections.Generic.List<UnityEngine.Vector4>() : existing;
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                list.Add(Read(new UnityEngine.Vector4(), reader));
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            if (existing != list) obj.List = list;
                            continue;
                        }
                    default:
                        if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid>(), reader);
                        reader.SkipField();
                        continue;
                }
            if ((object)obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, Guid>(), reader);
            return obj;
        }
        /// <summary>
        /// Writes the object root. Field 1 holds the root object as one nested message when it is
        /// non-null, and field 2 repeats once per IDToType entry.
        /// </summary>
        private static void Write(Battlehub.Storage.Surrogates.SerializableObjectRoot<Guid> obj, global::ProtoBuf.ProtoWriter writer)
        {
            var root = obj.Object;
            if (root != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
                // Unlike the element writers, this call passes the root instance to StartSubItem
                // rather than null.
                var token = global::ProtoBuf.ProtoWriter.StartSubItem(root, writer);
                Write(root, writer);
                global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
            }

            // A null map writes nothing for field 2. Each entry becomes its own nested key/value
            // message, written by the KeyValuePair<int, string> overload.
            if (obj.IDToType != null)
                foreach (var entry in obj.IDToType)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(null, writer);
                    Write(entry, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
        }
        /// <summary>
        /// Reads an object root into the instance passed in. This reader never constructs the root,
        /// so obj must be non-null: both cases dereference it at once. Unknown fields are skipped.
        /// </summary>
        private static Battlehub.Storage.Surrogates.SerializableObjectRoot<Guid> Read(Battlehub.Storage.Surrogates.SerializableObjectRoot<Guid> obj, global::ProtoBuf.ProtoReader reader)
        {
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        {
                            global::ProtoBuf.SubItemToken token;
                            var current = obj.Object;
                            token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                            // The existing Object is passed to the nested reader as its starting
                            // point. A null result leaves obj.Object unchanged rather than
                            // clearing it.
                            Battlehub.Storage.Surrogates.SerializableObject<Guid> root = Read(current, reader);
                            global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                            if (root != null) obj.Object = root;
                            continue;
                        }
                    case 2:
                        {

                            var existing = obj.IDToType;
                            // Entries are added to an existing map when there is one, so a read
                            // merges into earlier content. A new dictionary is made only when
                            // IDToType is null.
                            var map = existing == null ? new System.Collections.Generic.Dictionary<System.Int32, System.String>() : existing;
                            int fieldNumber = reader.FieldNumber;
                            do
                            {
                                global::ProtoBuf.SubItemToken token;
                                token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                // Each entry is decoded from a default pair and then added through
                                // ICollection.Add, which on a Dictionary throws for a key already
                                // present. A key repeated in the data, or one already in an
                                // existing map, therefore ends the read with an exception.
                                var entry = Read(new System.Collections.Generic.KeyValuePair<System.Int32, System.String>(), reader);
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<System.Int32, System.String>>)map).Add(entry);
                            } while (reader.TryReadFieldHeader(fieldNumber));
                            // Only a newly created dictionary is assigned back, because an
                            // existing one was filled in place.
                            if (existing != map) obj.IDToType = map;
                            continue;
                        }
                    default:
                        reader.SkipField();
                        continue;
                }
            return obj;
        }
        /// <summary>
        /// Writes a Guid pair as two length-delimited fields, with the key as field 1 and the value
        /// as field 2. Both are always written, in BclHelpers' Guid encoding.
        /// </summary>
        private static void Write(System.Collections.Generic.KeyValuePair<Guid, Guid> pair, global::ProtoBuf.ProtoWriter writer)
        {
            var key = pair.Key;
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.String, writer);
            global::ProtoBuf.BclHelpers.WriteGuid(key, writer);
            var value = pair.Value;
            global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
            global::ProtoBuf.BclHelpers.WriteGuid(value, writer);
        }
        /// <summary>
        /// Reads a Guid pair. Key and value start from the incoming pair, so a field missing from
        /// the message keeps the value passed in. If a field repeats, the last occurrence wins.
        /// </summary>
        private static System.Collections.Generic.KeyValuePair<Guid, Guid> Read(System.Collections.Generic.KeyValuePair<Guid, Guid> pair, global::ProtoBuf.ProtoReader reader)
        {
            Guid key = pair.Key;
            Guid value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)

                switch (field)
                {
                    // break leaves only the switch, not the while loop, so reading continues with
                    // the next header.
                    case 1:
                        key = global::ProtoBuf.BclHelpers.ReadGuid(reader);
                        break;
                    case 2:
                        value = global::ProtoBuf.BclHelpers.ReadGuid(reader);
                        break;
                    default:
                        reader.SkipField();
                        break;
                }

            // KeyValuePair is immutable, so a new pair is built from the decoded parts. The caller
            // has to use the return value.
            pair = new System.Collections.Generic.KeyValuePair<Guid, Guid>(key, value);
            return pair;
        }
    }

}
