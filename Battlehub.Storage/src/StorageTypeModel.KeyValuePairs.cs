/*
 * Serializes and deserializes several KeyValuePair shapes for a protobuf-net type model. Each pair
 * is encoded as a small message, with the key in field 1 and the value in field 2. Each Write
 * overload emits the key and then the value, leaving out a string or LinkMap part that is null,
 * and passes nested values to other Write overloads inside a length-delimited sub-item. Each Read
 * overload starts from the parts of the pair it is given, overwrites them with the fields it
 * finds, skips other field numbers and builds a new pair. GetKeyImpl maps a runtime Type to an
 * integer key through the shared knownTypes table.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using Battlehub.Storage.Surrogates;

namespace Battlehub.Storage
{
    public sealed partial class StorageTypeModel : global::ProtoBuf.Meta.TypeModel
    {
        /// <summary>
        /// Table that GetKeyImpl reads to turn a Type into its integer key; a Type not present here
        /// makes GetKeyImpl return -1.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Type, int> knownTypes;

        /// <summary>
        /// Writes a Guid-to-LinkMap pair; the Guid key has no null case, so field 1 is written
        /// every time.
        /// </summary>
        private static void Write(KeyValuePair<System.Guid, LinkMap<System.Guid, System.Guid>> pair, ProtoBuf.ProtoWriter writer)
        {
            System.Guid key = pair.Key;
            // BclHelpers writes a Guid as a nested message, which is why the header uses the
            // length-delimited String wire type rather than a fixed-width one.
            ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
            BclHelpers.WriteGuid(key, writer);
            LinkMap<System.Guid, System.Guid> value = pair.Value;
            // A null map writes no field 2, so a reader of this pair keeps whatever value it
            // started with.
            if (value != null)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                // The token from StartSubItem must reach EndSubItem after the nested Write, which
                // closes the length-delimited block for field 2; dropping either call leaves the
                // stream unreadable from here on.
                SubItemToken token = ProtoWriter.StartSubItem(value, writer);
                Write(value, writer);
                ProtoWriter.EndSubItem(token, writer);
            }
        }
        /// <summary>
        /// Rebuilds a Guid-to-LinkMap pair from the current message; a field that is absent keeps
        /// the matching part of the incoming pair, so passing a default pair yields a default key
        /// and a null map for missing fields.
        /// </summary>
        private static KeyValuePair<System.Guid, LinkMap<System.Guid, System.Guid>> Read(KeyValuePair<System.Guid, LinkMap<System.Guid, System.Guid>> pair, ProtoBuf.ProtoReader reader)
        {
            System.Guid key = pair.Key;
            LinkMap<System.Guid, System.Guid> value = pair.Value;
            int field;
            // ReadFieldHeader returns zero or less at the end of the current message or sub-item,
            // which ends the loop; if field 1 occurs twice, the last Guid read wins.
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        key = BclHelpers.ReadGuid(reader);
                        continue;
                    case 2:
                        {
                            // The current map is handed to the nested Read while the reader is
                            // inside the sub-item; StartSubItem and EndSubItem must bracket that
                            // call so the reader stops exactly at the end of field 2.
                            LinkMap<System.Guid, System.Guid> current = value;
                            SubItemToken token = ProtoReader.StartSubItem(reader);
                            LinkMap<System.Guid, System.Guid> result = Read(current, reader);
                            ProtoReader.EndSubItem(token, reader);
                            // A null result leaves the previous value in place; the break only
                            // leaves the switch, so the while loop still goes on to the next field
                            // header.
                            if (result != null)
                            {
                                value = result;
                                continue;
                            }
                            break;
                        }
                    default:
                        // Unknown field numbers are skipped according to their wire type, so a
                        // message with extra fields still reads its key and value.
                        reader.SkipField();
                        continue;
                }
            }
            // KeyValuePair has no setters, so the collected key and value are combined into a new
            // pair that replaces the parameter and is returned.
            pair = new System.Collections.Generic.KeyValuePair<System.Guid, LinkMap<System.Guid, System.Guid>>(key, value);
            return pair;
        }
        /// <summary>
        /// Writes a string-to-Guid pair; a null key is left out, while the Guid value is written as
        /// field 2 in every case.
        /// </summary>
        private static void Write(KeyValuePair<string, System.Guid> pair, ProtoBuf.ProtoWriter writer)
        {
            string key = pair.Key;
            if (key != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                ProtoWriter.WriteString(key, writer);
            }
            System.Guid value = pair.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            BclHelpers.WriteGuid(value, writer);
        }
        private static KeyValuePair<string, System.Guid> Read(KeyValuePair<string, System.Guid> pair, ProtoBuf.ProtoReader reader)
        {
            string key = pair.Key;
            System.Guid value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        {
                            string text = reader.ReadString();
                            // A null string keeps the earlier key; as in the other string cases,
                            // break exits only the switch and reading continues with the next
                            // field.
                            if (text != null)
                            {
                                key = text;
                                continue;
                            }

                            break;
                        }
                    case 2:
                        value = BclHelpers.ReadGuid(reader);
                        continue;
                    default:
                        reader.SkipField();
                        continue;
                }
            }
            pair = new System.Collections.Generic.KeyValuePair<string, System.Guid>(key, value);
            return pair;
        }
        /// <summary>
        /// Writes a string-to-TextureData pair; unlike the LinkMap overload, field 2 is written
        /// without a null check on the value.
        /// </summary>
        private static void Write(KeyValuePair<string, Battlehub.Storage.Surrogates.UnityEngine.TextureData> pair, ProtoBuf.ProtoWriter writer)
        {
            string key = pair.Key;
            if (key != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                ProtoWriter.WriteString(key, writer);
            }
            Battlehub.Storage.Surrogates.UnityEngine.TextureData value = pair.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            // The sub-item is opened with a null instance instead of the value, and the nested
            // Write fills in its contents before EndSubItem closes it.
            SubItemToken token = ProtoWriter.StartSubItem(null, writer);
            Write(value, writer);
            ProtoWriter.EndSubItem(token, writer);
        }
        /// <summary>
        /// Reads a string-to-TextureData pair; field 2 is read as a sub-item with the same
        /// bracketing rule as the LinkMap case.
        /// </summary>
        private static KeyValuePair<string, Battlehub.Storage.Surrogates.UnityEngine.TextureData> Read(KeyValuePair<string, Battlehub.Storage.Surrogates.UnityEngine.TextureData> pair, ProtoBuf.ProtoReader reader)
        {
            string key = pair.Key;
            Battlehub.Storage.Surrogates.UnityEngine.TextureData value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        {
                            string text = reader.ReadString();
                            if (text != null)
                            {
                                key = text;
                                continue;
                            }

                            break;
                        }
                    case 2:
                        {
                            Battlehub.Storage.Surrogates.UnityEngine.TextureData current = value;
                            SubItemToken token = ProtoReader.StartSubItem(reader);
                            Battlehub.Storage.Surrogates.UnityEngine.TextureData result = Read(current, reader);
                            ProtoReader.EndSubItem(token, reader);
                            // The nested result replaces the value whatever it is, unlike the
                            // LinkMap case, which ignores a null result.
                            value = result;
                            continue;
                        }
                    default:
                        reader.SkipField();
                        continue;
                }
            }
            pair = new System.Collections.Generic.KeyValuePair<string, Battlehub.Storage.Surrogates.UnityEngine.TextureData>(key, value);
            return pair;
        }
        /// <summary>
        /// Writes a string-to-Color pair; the Color goes through its own Write overload inside the
        /// sub-item, so the bytes inside field 2 are defined by that overload.
        /// </summary>
        private static void Write(KeyValuePair<string, UnityEngine.Color> pair, ProtoBuf.ProtoWriter writer)
        {
            string key = pair.Key;
            if (key != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                ProtoWriter.WriteString(key, writer);
            }
            UnityEngine.Color value = pair.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            SubItemToken token = ProtoWriter.StartSubItem(null, writer);
            Write(value, writer);
            ProtoWriter.EndSubItem(token, writer);
        }
        /// <summary>
        /// Reads a string-to-Color pair; missing fields keep the parts of the incoming pair.
        /// </summary>
        private static KeyValuePair<string, UnityEngine.Color> Read(KeyValuePair<string, UnityEngine.Color> pair, ProtoBuf.ProtoReader reader)
        {
            string key = pair.Key;
            UnityEngine.Color value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        {
                            string text = reader.ReadString();
                            if (text != null)
                            {
                                key = text;
                                continue;
                            }

                            break;
                        }
                    case 2:
                        {
                            UnityEngine.Color current = value;
                            SubItemToken token = ProtoReader.StartSubItem(reader);
                            UnityEngine.Color result = Read(current, reader);
                            ProtoReader.EndSubItem(token, reader);
                            // Color is a struct, so the value returned by the nested Read has to
                            // be assigned back; current only supplies the starting components.
                            value = result;
                            continue;
                        }
                    default:
                        reader.SkipField();
                        continue;
                }
            }
            pair = new System.Collections.Generic.KeyValuePair<string, UnityEngine.Color>(key, value);
            return pair;
        }
        /// <summary>
        /// Writes a string-to-Vector4 pair with the same layout as the Color overload: optional
        /// string key in field 1, nested Vector4 sub-item in field 2.
        /// </summary>
        private static void Write(KeyValuePair<string, UnityEngine.Vector4> pair, ProtoBuf.ProtoWriter writer)
        {
            string key = pair.Key;
            if (key != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                ProtoWriter.WriteString(key, writer);
            }
            UnityEngine.Vector4 value = pair.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
            SubItemToken token = ProtoWriter.StartSubItem(null, writer);
            Write(value, writer);
            ProtoWriter.EndSubItem(token, writer);
        }
        /// <summary>
        /// Reads a string-to-Vector4 pair; as with Color, the struct returned by the nested Read is
        /// assigned back to value.
        /// </summary>
        private static KeyValuePair<string, UnityEngine.Vector4> Read(KeyValuePair<string, UnityEngine.Vector4> pair, ProtoBuf.ProtoReader reader)
        {
            string key = pair.Key;
            UnityEngine.Vector4 value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        {
                            string text = reader.ReadString();
                            if (text != null)
                            {
                                key = text;
                                continue;
                            }

                            break;
                        }
                    case 2:
                        {
                            UnityEngine.Vector4 current = value;
                            SubItemToken token = ProtoReader.StartSubItem(reader);
                            UnityEngine.Vector4 result = Read(current, reader);
                            ProtoReader.EndSubItem(token, reader);
                            value = result;
                            continue;
                        }
                    default:
                        reader.SkipField();
                        continue;
                }
            }
            pair = new System.Collections.Generic.KeyValuePair<string, UnityEngine.Vector4>(key, value);
            return pair;
        }
        /// <summary>
        /// Writes a string-to-float pair; the float is stored inline rather than in a sub-item.
        /// </summary>
        private static void Write(KeyValuePair<string, float> pair, ProtoBuf.ProtoWriter writer)
        {
            string key = pair.Key;
            if (key != null)
            {
                ProtoWriter.WriteFieldHeader(1, WireType.String, writer);
                ProtoWriter.WriteString(key, writer);
            }
            float value = pair.Value;
            // Fixed32 stores the float as four little-endian bytes after the tag; for ("a", 1.5f)
            // the output is 0x0A 0x01 'a' for the key, then tag 0x15, which is (2 << 3) | 5,
            // followed by the four bytes of 1.5f.
            ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, writer);
            ProtoWriter.WriteSingle(value, writer);
        }
        private static KeyValuePair<string, float> Read(KeyValuePair<string, float> pair, ProtoBuf.ProtoReader reader)
        {
            string key = pair.Key;
            float value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        {
                            string text = reader.ReadString();
                            if (text != null)
                            {
                                key = text;
                                continue;
                            }

                            break;
                        }
                    case 2:
                        // ReadSingle matches the Fixed32 wire type that the Write overload uses
                        // for field 2, reading exactly four bytes.
                        value = reader.ReadSingle();
                        continue;
                    default:
                        reader.SkipField();
                        continue;
                }
            }
            pair = new System.Collections.Generic.KeyValuePair<string, float>(key, value);
            return pair;
        }
        /// <summary>
        /// Writes an int-to-string pair; the key is written in every case, and a null value is left
        /// out.
        /// </summary>
        private static void Write(KeyValuePair<int, string> pair, ProtoBuf.ProtoWriter writer)
        {
            int key = pair.Key;
            // The Variant wire type stores the key as a varint: key 5 becomes tag 0x08, which is
            // (1 << 3) | 0, then the byte 0x05, while a negative key is sign-extended and takes
            // ten bytes.
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, writer);
            ProtoWriter.WriteInt32(key, writer);
            string value = pair.Value;
            if (value != null)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, writer);
                ProtoWriter.WriteString(value, writer);
            }
        }
        /// <summary>
        /// Reads an int-to-string pair; a missing field 2 leaves the value of the incoming pair,
        /// which is null for a default pair.
        /// </summary>
        private static KeyValuePair<int, string> Read(KeyValuePair<int, string> pair, ProtoBuf.ProtoReader reader)
        {
            int key = pair.Key;
            string value = pair.Value;
            int field;
            while ((field = reader.ReadFieldHeader()) > 0)
            {
                switch (field)
                {
                    case 1:
                        // ReadInt32 reads the varint written for field 1; a second field 1
                        // overwrites the first.
                        key = reader.ReadInt32();
                        continue;
                    case 2:
                        {
                            string text = reader.ReadString();
                            // A null string keeps the previous value, and the break exits only the
                            // switch, so the loop reads on.
                            if (text != null)
                            {
                                value = text;
                                continue;
                            }

                            break;
                        }
                    default:
                        reader.SkipField();
                        continue;
                }
            }
            pair = new System.Collections.Generic.KeyValuePair<int, string>(key, value);
            return pair;
        }
        /// <summary>
        /// Looks up the exact runtime type, so a base or derived type of a registered type does not
        /// match; a null type makes Dictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        protected override int GetKeyImpl(System.Type type)
        {
            int key;
            if (knownTypes.TryGetValue(type, out key))
            {
                return key;
            }

            // -1 is the result for any type that has no entry in knownTypes.
            return -1;
        }
    }
}
