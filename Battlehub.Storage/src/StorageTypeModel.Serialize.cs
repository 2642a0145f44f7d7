/*
 * Turns a numeric type key into a typed write. Serialize casts the incoming object to the one type
 * its key names and passes it to the Write overload for that type, which emits the value's fields
 * into the ProtoWriter. The numbers are shared across StorageTypeModel: knownTypes maps a type to
 * its key, Deserialize reads under the same keys, and writers in the same partial class are
 * reached from here, for example 261 for Vector3 and 128 for LinkMap. The switch keeps no state;
 * each call depends only on key, value and dest.
 */
using System;
using ProtoBuf;
using ProtoBuf.Meta;
using Battlehub.Storage.Surrogates;


namespace Battlehub.Storage
{
    public sealed partial class StorageTypeModel : TypeModel
    {
        /// <summary>
        /// Writes one value whose concrete type is named by key. Each case casts value to that type
        /// and hands it to the matching Write overload. The key is the only type information used.
        /// The overload is fixed at compile time by the cast in each case, so the runtime type of
        /// value never selects a different overload, even when it derives from a listed type. Keys
        /// 0 through 342 are handled. Any other key matches no case, so the method returns without
        /// writing anything and without throwing. This method adds no tag, length or header of its
        /// own; dest receives only what the chosen Write emits.
        /// </summary>
        protected override void Serialize(int key, object value, ProtoWriter dest) 
        {
            // Each key names exactly one type, and each case body does nothing but cast and write.
            // Changing the type behind a number, or reusing a number, sends values to a different
            // Write overload, so data written under the old mapping is no longer described by the
            // same key. Adding a type without disturbing existing numbers means giving it an
            // unused key. If value does not match the key's type, the cast throws
            // InvalidCastException before anything reaches dest. For a reference type, a null
            // value passes the cast and is handed to Write as null.
            switch(key) 
            {
                // Keys 0 and 1 take the one-argument SerializableArrayField<Guid> and
                // SerializableListField<Guid>. These are distinct closed types from the
                // two-argument forms with Guid, Guid at keys 51 and 52, and each has its own key.
                case 0: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Guid>)value, dest); break;
                // Key 0 is the array and key 1 the list of the same Guid element type. A
                // SerializableArrayField<Guid> passed under key 1 therefore fails the cast with
                // InvalidCastException instead of being written as a list.
                case 1: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Guid>)value, dest); break;
                // From here to key 127 the keys come in triples per element type: a field, an
                // array field and a list field, each with Guid as the second type argument. The
                // first key of a triple is 2 + 3 × n, so within this range key mod 3 gives the
                // form: 2 for a field, 0 for an array, 1 for a list. For example, Boolean is
                // triple n = 2, giving 8 for the field, 9 for the array and 10 for the list.
                // Vector4 is n = 41, giving 125, 126 and 127.
                case 2: Write((Battlehub.Storage.Surrogates.SerializableField<Battlehub.Storage.Surrogates.SerializableObject<System.Guid>, System.Guid>)value, dest); break;
                // This is the array form of triple n = 0, whose element type is
                // SerializableObject<Guid>, and 3 mod 3 = 0 matches the array rule. The element
                // type itself is written alone under key 331.
                case 3: Write((Battlehub.Storage.Surrogates.SerializableArrayField<Battlehub.Storage.Surrogates.SerializableObject<System.Guid>, System.Guid>)value, dest); break;
                case 4: Write((Battlehub.Storage.Surrogates.SerializableListField<Battlehub.Storage.Surrogates.SerializableObject<System.Guid>, System.Guid>)value, dest); break;
                // Triple n = 1 wraps Ref<Guid> at 5, 6 and 7, where 5 mod 3 = 2 marks the field
                // form. A bare Ref<Guid> uses key 332.
                case 5: Write((Battlehub.Storage.Surrogates.SerializableField<Battlehub.Storage.Surrogates.Ref<System.Guid>, System.Guid>)value, dest); break;
                case 6: Write((Battlehub.Storage.Surrogates.SerializableArrayField<Battlehub.Storage.Surrogates.Ref<System.Guid>, System.Guid>)value, dest); break;
                case 7: Write((Battlehub.Storage.Surrogates.SerializableListField<Battlehub.Storage.Surrogates.Ref<System.Guid>, System.Guid>)value, dest); break;
                // Boolean's field form is 8, while a SerializableArray<Boolean> and a
                // SerializableList<Boolean> use 307 and 308. Each of these is a separate closed
                // type.
                case 8: Write((Battlehub.Storage.Surrogates.SerializableField<System.Boolean, System.Guid>)value, dest); break;
                case 9: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Boolean, System.Guid>)value, dest); break;
                case 10: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Boolean, System.Guid>)value, dest); break;
                case 11: Write((Battlehub.Storage.Surrogates.SerializableField<System.Byte, System.Guid>)value, dest); break;
                case 12: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Byte, System.Guid>)value, dest); break;
                case 13: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Byte, System.Guid>)value, dest); break;
                case 14: Write((Battlehub.Storage.Surrogates.SerializableField<System.SByte, System.Guid>)value, dest); break;
                case 15: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.SByte, System.Guid>)value, dest); break;
                case 16: Write((Battlehub.Storage.Surrogates.SerializableListField<System.SByte, System.Guid>)value, dest); break;
                case 17: Write((Battlehub.Storage.Surrogates.SerializableField<System.Char, System.Guid>)value, dest); break;
                case 18: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Char, System.Guid>)value, dest); break;
                case 19: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Char, System.Guid>)value, dest); break;
                // Decimal is triple n = 6, giving 2 + 18 = 20. Its SerializableArray and
                // SerializableList forms sit at 315 and 316.
                case 20: Write((Battlehub.Storage.Surrogates.SerializableField<System.Decimal, System.Guid>)value, dest); break;
                case 21: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Decimal, System.Guid>)value, dest); break;
                case 22: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Decimal, System.Guid>)value, dest); break;
                case 23: Write((Battlehub.Storage.Surrogates.SerializableField<System.Double, System.Guid>)value, dest); break;
                case 24: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Double, System.Guid>)value, dest); break;
                case 25: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Double, System.Guid>)value, dest); break;
                // Single is triple n = 8 at 26 to 28, ahead of Int32 at n = 9. Its plain array and
                // list use 291 and 292.
                case 26: Write((Battlehub.Storage.Surrogates.SerializableField<System.Single, System.Guid>)value, dest); break;
                case 27: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Single, System.Guid>)value, dest); break;
                case 28: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Single, System.Guid>)value, dest); break;
                case 29: Write((Battlehub.Storage.Surrogates.SerializableField<System.Int32, System.Guid>)value, dest); break;
                case 30: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Int32, System.Guid>)value, dest); break;
                case 31: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Int32, System.Guid>)value, dest); break;
                case 32: Write((Battlehub.Storage.Surrogates.SerializableField<System.UInt32, System.Guid>)value, dest); break;
                case 33: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.UInt32, System.Guid>)value, dest); break;
                case 34: Write((Battlehub.Storage.Surrogates.SerializableListField<System.UInt32, System.Guid>)value, dest); break;
                case 35: Write((Battlehub.Storage.Surrogates.SerializableField<System.Int64, System.Guid>)value, dest); break;
                case 36: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Int64, System.Guid>)value, dest); break;
                case 37: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Int64, System.Guid>)value, dest); break;
                case 38: Write((Battlehub.Storage.Surrogates.SerializableField<System.UInt64, System.Guid>)value, dest); break;
                case 39: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.UInt64, System.Guid>)value, dest); break;
                case 40: Write((Battlehub.Storage.Surrogates.SerializableListField<System.UInt64, System.Guid>)value, dest); break;
                case 41: Write((Battlehub.Storage.Surrogates.SerializableField<System.Int16, System.Guid>)value, dest); break;
                case 42: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Int16, System.Guid>)value, dest); break;
                case 43: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Int16, System.Guid>)value, dest); break;
                case 44: Write((Battlehub.Storage.Surrogates.SerializableField<System.UInt16, System.Guid>)value, dest); break;
                case 45: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.UInt16, System.Guid>)value, dest); break;
                case 46: Write((Battlehub.Storage.Surrogates.SerializableListField<System.UInt16, System.Guid>)value, dest); break;
                // String is the first reference element type in the primitive run, triple n = 15
                // at 47, 48 and 49. Its plain array and list are 293 and 294.
                case 47: Write((Battlehub.Storage.Surrogates.SerializableField<System.String, System.Guid>)value, dest); break;
                case 48: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.String, System.Guid>)value, dest); break;
                case 49: Write((Battlehub.Storage.Surrogates.SerializableListField<System.String, System.Guid>)value, dest); break;
                // Guid is both type arguments in triple n = 16, keys 50 to 52. These differ from
                // the one-argument forms at 0, 1 and 333.
                case 50: Write((Battlehub.Storage.Surrogates.SerializableField<System.Guid, System.Guid>)value, dest); break;
                case 51: Write((Battlehub.Storage.Surrogates.SerializableArrayField<System.Guid, System.Guid>)value, dest); break;
                case 52: Write((Battlehub.Storage.Surrogates.SerializableListField<System.Guid, System.Guid>)value, dest); break;
                // The engine structs start at triple n = 17 and follow the same order as their
                // direct keys from 139 on. BoneWeight is first, at 53 here and 139 there.
                case 53: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.BoneWeight, System.Guid>)value, dest); break;
                case 54: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.BoneWeight, System.Guid>)value, dest); break;
                case 55: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.BoneWeight, System.Guid>)value, dest); break;
                case 56: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.BoundsInt, System.Guid>)value, dest); break;
                case 57: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.BoundsInt, System.Guid>)value, dest); break;
                case 58: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.BoundsInt, System.Guid>)value, dest); break;
                case 59: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Bounds, System.Guid>)value, dest); break;
                case 60: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Bounds, System.Guid>)value, dest); break;
                case 61: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Bounds, System.Guid>)value, dest); break;
                case 62: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Color32, System.Guid>)value, dest); break;
                case 63: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Color32, System.Guid>)value, dest); break;
                case 64: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Color32, System.Guid>)value, dest); break;
                case 65: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.UI.ColorBlock, System.Guid>)value, dest); break;
                case 66: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.UI.ColorBlock, System.Guid>)value, dest); break;
                case 67: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.UI.ColorBlock, System.Guid>)value, dest); break;
                // Color is triple n = 22, so its field form is 2 + 66 = 68. A bare Color is 158
                // and a SerializableArray<Color> is 159. The three are separate types, and the key
                // must match the one being sent.
                case 68: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Color, System.Guid>)value, dest); break;
                case 69: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Color, System.Guid>)value, dest); break;
                case 70: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Color, System.Guid>)value, dest); break;
                case 71: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Hash128, System.Guid>)value, dest); break;
                case 72: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Hash128, System.Guid>)value, dest); break;
                case 73: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Hash128, System.Guid>)value, dest); break;
                // Keyframe is triple n = 24 at 74 to 76. Its bare struct, array and list are 176,
                // 177 and 290.
                case 74: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Keyframe, System.Guid>)value, dest); break;
                case 75: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Keyframe, System.Guid>)value, dest); break;
                case 76: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Keyframe, System.Guid>)value, dest); break;
                // A field wrapper around LayerMask uses 77, separate from the bare LayerMask at
                // 178, so the boxing requirement for 178 does not reach this case.
                case 77: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.LayerMask, System.Guid>)value, dest); break;
                case 78: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.LayerMask, System.Guid>)value, dest); break;
                case 79: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.LayerMask, System.Guid>)value, dest); break;
                case 80: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.LightBakingOutput, System.Guid>)value, dest); break;
                case 81: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.LightBakingOutput, System.Guid>)value, dest); break;
                case 82: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.LightBakingOutput, System.Guid>)value, dest); break;
                // Matrix4x4 is triple n = 27, keys 83 to 85. The bare struct is 187, its array 188
                // and its list 297, six keys in all.
                case 83: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Matrix4x4, System.Guid>)value, dest); break;
                case 84: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Matrix4x4, System.Guid>)value, dest); break;
                case 85: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Matrix4x4, System.Guid>)value, dest); break;
                case 86: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Plane, System.Guid>)value, dest); break;
                case 87: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Plane, System.Guid>)value, dest); break;
                case 88: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Plane, System.Guid>)value, dest); break;
                // Quaternion is triple n = 29 at 89 to 91, with the bare struct at 200 and its
                // array at 201. The table gives it no SerializableList key.
                case 89: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Quaternion, System.Guid>)value, dest); break;
                case 90: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Quaternion, System.Guid>)value, dest); break;
                case 91: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Quaternion, System.Guid>)value, dest); break;
                case 92: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Ray2D, System.Guid>)value, dest); break;
                case 93: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Ray2D, System.Guid>)value, dest); break;
                case 94: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Ray2D, System.Guid>)value, dest); break;
                case 95: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.RaycastHit2D, System.Guid>)value, dest); break;
                case 96: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.RaycastHit2D, System.Guid>)value, dest); break;
                case 97: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.RaycastHit2D, System.Guid>)value, dest); break;
                case 98: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.RaycastHit, System.Guid>)value, dest); break;
                case 99: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.RaycastHit, System.Guid>)value, dest); break;
                case 100: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.RaycastHit, System.Guid>)value, dest); break;
                case 101: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Ray, System.Guid>)value, dest); break;
                case 102: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Ray, System.Guid>)value, dest); break;
                case 103: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Ray, System.Guid>)value, dest); break;
                case 104: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.RectInt, System.Guid>)value, dest); break;
                case 105: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.RectInt, System.Guid>)value, dest); break;
                case 106: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.RectInt, System.Guid>)value, dest); break;
                case 107: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Rect, System.Guid>)value, dest); break;
                case 108: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Rect, System.Guid>)value, dest); break;
                case 109: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Rect, System.Guid>)value, dest); break;
                // TreeInstance is triple n = 36, 2 + 108 = 110. It also has 250, 251 and 306.
                case 110: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.TreeInstance, System.Guid>)value, dest); break;
                case 111: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.TreeInstance, System.Guid>)value, dest); break;
                case 112: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.TreeInstance, System.Guid>)value, dest); break;
                // Vector2Int, n = 37, is the first of five vector triples that close the range.
                // The field keys 113, 116, 119, 122 and 125 belong to Vector2Int, Vector2,
                // Vector3Int, Vector3 and Vector4.
                case 113: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector2Int, System.Guid>)value, dest); break;
                case 114: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector2Int, System.Guid>)value, dest); break;
                case 115: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector2Int, System.Guid>)value, dest); break;
                case 116: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector2, System.Guid>)value, dest); break;
                case 117: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector2, System.Guid>)value, dest); break;
                case 118: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector2, System.Guid>)value, dest); break;
                // Key 119's wrapper writes its Vector3Int as one field 1 sub-message using the
                // varint vector writer. knownTypes and Deserialize use the same 119.
                case 119: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3Int, System.Guid>)value, dest); break;
                // Key 120 writes the optional IsNull flag and then one sub-message per element. An
                // array holding one (0, 0, 0) vector and IsNull false takes 8 bytes.
                case 120: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3Int, System.Guid>)value, dest); break;
                case 121: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3Int, System.Guid>)value, dest); break;
                // Vector3 is n = 40: 2 + 120 = 122, and 122 mod 3 = 2 marks the field form.
                case 122: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector3, System.Guid>)value, dest); break;
                case 123: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector3, System.Guid>)value, dest); break;
                case 124: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector3, System.Guid>)value, dest); break;
                // Vector4, n = 41, closes the triples at 127. 128 is the next number and is taken
                // by LinkMap.
                case 125: Write((Battlehub.Storage.Surrogates.SerializableField<UnityEngine.Vector4, System.Guid>)value, dest); break;
                case 126: Write((Battlehub.Storage.Surrogates.SerializableArrayField<UnityEngine.Vector4, System.Guid>)value, dest); break;
                case 127: Write((Battlehub.Storage.Surrogates.SerializableListField<UnityEngine.Vector4, System.Guid>)value, dest); break;
                // Keys 128 to 132 are single types with no array or list companion anywhere in
                // this table.
                case 128: Write((Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>)value, dest); break;
                // Meta comes from Battlehub.Storage.Common rather than the Surrogates namespace
                // imported by the using directive, so the cast spells out the Common path.
                // Thumbnail at 130 comes from the same namespace.
                case 129: Write((Battlehub.Storage.Common.Meta<System.Guid, System.String>)value, dest); break;
                case 130: Write((Battlehub.Storage.Common.Thumbnail)value, dest); break;
                // ExternalData and DynamicSurrogate are closed over Guid only. Either type closed
                // over another argument is a different type and fails these casts.
                case 131: Write((Battlehub.Storage.Surrogates.ExternalData<System.Guid>)value, dest); break;
                case 132: Write((Battlehub.Storage.Surrogates.DynamicSurrogate<System.Guid>)value, dest); break;
                // Engine-named surrogates live in namespaces such as
                // Battlehub.Storage.Surrogates.UnityEngine, so they are written with their full
                // path. The using directive at the top imports only the types of
                // Battlehub.Storage.Surrogates, not its nested namespaces. Shortening one of these
                // to UnityEngine.X would therefore not reach the surrogate. The plain UnityEngine
                // prefix on the struct cases names the engine types themselves.
                case 133: Write((Battlehub.Storage.Surrogates.UnityEngine.AnimationCurveSurrogate<System.Guid>)value, dest); break;
                // Every surrogate case writes through the overload for exactly the type in its
                // cast. Sending a value with a different surrogate's key only works if the value
                // converts by reference to that type, and then that type's Write runs instead of
                // the one for the value's own type.
                case 134: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.AnimationTriggersSurrogate<System.Guid>)value, dest); break;
                case 135: Write((Battlehub.Storage.Surrogates.UnityEngine.AudioClipSurrogate<System.Guid>)value, dest); break;
                case 136: Write((Battlehub.Storage.Surrogates.UnityEngine.AudioListenerSurrogate<System.Guid>)value, dest); break;
                // Audio is a further namespace level under Surrogates.UnityEngine.
                // AudioMixerGroupSurrogate sits there, while the clip, listener and source
                // surrogates sit directly in Surrogates.UnityEngine.
                case 137: Write((Battlehub.Storage.Surrogates.UnityEngine.Audio.AudioMixerGroupSurrogate<System.Guid>)value, dest); break;
                case 138: Write((Battlehub.Storage.Surrogates.UnityEngine.AudioSourceSurrogate<System.Guid>)value, dest); break;
                // Casting object to a struct unboxes it, and unboxing needs the boxed value to be
                // exactly this type. A null value throws NullReferenceException. Any other boxed
                // type throws InvalidCastException, even one with a conversion operator to this
                // type. The same holds for every struct case in the table, including all the
                // engine math types and the key-value pairs.
                case 139: Write((UnityEngine.BoneWeight)value, dest); break;
                // In this range each engine struct written directly is followed by its
                // SerializableArray, and its list form sits much later. BoneWeight therefore spans
                // 139, 140 and 303.
                case 140: Write((SerializableArray<UnityEngine.BoneWeight>)value, dest); break;
                // BoundsInt has the direct key 141, the array 142 and the field triple 56 to 58.
                // The table gives it no SerializableList key.
                case 141: Write((UnityEngine.BoundsInt)value, dest); break;
                case 142: Write((SerializableArray<UnityEngine.BoundsInt>)value, dest); break;
                case 143: Write((UnityEngine.Bounds)value, dest); break;
                case 144: Write((SerializableArray<UnityEngine.Bounds>)value, dest); break;
                // From 133 to 265 the surrogates and engine structs appear roughly in order of
                // their simple names. That order plays no part in dispatch, because a switch
                // matches on the label value wherever the case is placed.
                case 145: Write((Battlehub.Storage.Surrogates.UnityEngine.BoxColliderSurrogate<System.Guid>)value, dest); break;
                case 146: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ButtonClickedEventSurrogate<System.Guid>)value, dest); break;
                case 147: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ButtonSurrogate<System.Guid>)value, dest); break;
                case 148: Write((Battlehub.Storage.Surrogates.UnityEngine.CameraSurrogate<System.Guid>)value, dest); break;
                case 149: Write((Battlehub.Storage.Surrogates.UnityEngine.CanvasGroupSurrogate<System.Guid>)value, dest); break;
                case 150: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.CanvasScalerSurrogate<System.Guid>)value, dest); break;
                case 151: Write((Battlehub.Storage.Surrogates.UnityEngine.CanvasSurrogate<System.Guid>)value, dest); break;
                case 152: Write((Battlehub.Storage.Surrogates.UnityEngine.CapsuleColliderSurrogate<System.Guid>)value, dest); break;
                // ColliderSurrogate has its own key next to BoxColliderSurrogate at 145 and
                // CapsuleColliderSurrogate at 152. Each key writes with its own type's overload.
                case 153: Write((Battlehub.Storage.Surrogates.UnityEngine.ColliderSurrogate<System.Guid>)value, dest); break;
                // Unboxing applies no user-defined conversions, so a boxed Color sent with key 154
                // throws here; a Color belongs to key 158, and a Color32 belongs here.
                case 154: Write((UnityEngine.Color32)value, dest); break;
                // A SerializableArray<Color32> is written here. The field-array form
                // SerializableArrayField<Color32, Guid> uses 63 instead.
                case 155: Write((SerializableArray<UnityEngine.Color32>)value, dest); break;
                // ColorBlock comes from the UnityEngine.UI namespace, not UnityEngine, and its
                // field triple is 65 to 67.
                case 156: Write((UnityEngine.UI.ColorBlock)value, dest); break;
                case 157: Write((SerializableArray<UnityEngine.UI.ColorBlock>)value, dest); break;
                // Key 158 runs the Color writer in this partial class: channels r, g, b and a as
                // four Fixed32 fields, 20 bytes per color. knownTypes lists Color under the same
                // 158.
                case 158: Write((UnityEngine.Color)value, dest); break;
                // A boxed Int32 is not a LayerMask for unboxing, so a layer value must be boxed as
                // a LayerMask before it is sent with key 178.
                case 159: Write((SerializableArray<UnityEngine.Color>)value, dest); break;
                case 160: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ContentSizeFitterSurrogate<System.Guid>)value, dest); break;
                case 161: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.CullStateChangedEventSurrogate<System.Guid>)value, dest); break;
                case 162: Write((Battlehub.Storage.Surrogates.UnityEngine.DetailPrototypeSurrogate<System.Guid>)value, dest); break;
                case 163: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.DropdownEventSurrogate<System.Guid>)value, dest); break;
                case 164: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.DropdownSurrogate<System.Guid>)value, dest); break;
                // The path runs through Surrogates.Battlehub.RTCommon. Inside namespace
                // Battlehub.Storage, a cast spelled Battlehub.RTCommon.ExposeToEditorSurrogate
                // would bind from the global Battlehub namespace, not this nested one, so the full
                // prefix is required. The same holds for the RTEditor, RTBuilder, RTTerrain and
                // ProBuilderIntegration paths.
                case 165: Write((Battlehub.Storage.Surrogates.Battlehub.RTCommon.ExposeToEditorSurrogate<System.Guid>)value, dest); break;
                case 166: Write((Battlehub.Storage.Surrogates.UnityEngine.FlareSurrogate<System.Guid>)value, dest); break;
                case 167: Write((Battlehub.Storage.Surrogates.UnityEngine.FontSurrogate<System.Guid>)value, dest); break;
                case 168: Write((Battlehub.Storage.Surrogates.Battlehub.RTEditor.GameViewCameraSurrogate<System.Guid>)value, dest); break;
                case 169: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.GraphicRaycasterSurrogate<System.Guid>)value, dest); break;
                case 170: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.GraphicSurrogate<System.Guid>)value, dest); break;
                case 171: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.GridLayoutGroupSurrogate<System.Guid>)value, dest); break;
                // Hash128 has 172 and 173 here and the field triple 71 to 73, but no list key in
                // the table.
                case 172: Write((UnityEngine.Hash128)value, dest); break;
                case 173: Write((SerializableArray<UnityEngine.Hash128>)value, dest); break;
                case 174: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.HorizontalLayoutGroupSurrogate<System.Guid>)value, dest); break;
                case 175: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ImageSurrogate<System.Guid>)value, dest); break;
                case 176: Write((UnityEngine.Keyframe)value, dest); break;
                case 177: Write((SerializableArray<UnityEngine.Keyframe>)value, dest); break;
                // The unboxed LayerMask goes to its own writer. A field wrapper around one needs
                // 77, and an array of them needs 179.
                case 178: Write((UnityEngine.LayerMask)value, dest); break;
                case 179: Write((SerializableArray<UnityEngine.LayerMask>)value, dest); break;
                case 180: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.LayoutElementSurrogate<System.Guid>)value, dest); break;
                // LightBakingOutput has 181 and 182 and the field triple 80 to 82. The table gives
                // it no list key.
                case 181: Write((UnityEngine.LightBakingOutput)value, dest); break;
                case 182: Write((SerializableArray<UnityEngine.LightBakingOutput>)value, dest); break;
                case 183: Write((Battlehub.Storage.Surrogates.UnityEngine.LightSurrogate<System.Guid>)value, dest); break;
                case 184: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.MaskSurrogate<System.Guid>)value, dest); break;
                case 185: Write((Battlehub.Storage.Surrogates.Battlehub.RTBuilder.MaterialPaletteSurrogate<System.Guid>)value, dest); break;
                case 186: Write((Battlehub.Storage.Surrogates.UnityEngine.MaterialSurrogate<System.Guid>)value, dest); break;
                case 187: Write((UnityEngine.Matrix4x4)value, dest); break;
                case 188: Write((SerializableArray<UnityEngine.Matrix4x4>)value, dest); break;
                case 189: Write((Battlehub.Storage.Surrogates.UnityEngine.MeshColliderSurrogate<System.Guid>)value, dest); break;
                case 190: Write((Battlehub.Storage.Surrogates.UnityEngine.MeshFilterSurrogate<System.Guid>)value, dest); break;
                case 191: Write((Battlehub.Storage.Surrogates.UnityEngine.MeshRendererSurrogate<System.Guid>)value, dest); break;
                case 192: Write((Battlehub.Storage.Surrogates.UnityEngine.MeshSurrogate<System.Guid>)value, dest); break;
                case 193: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.OptionDataSurrogate<System.Guid>)value, dest); break;
                case 194: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.OutlineSurrogate<System.Guid>)value, dest); break;
                // Mesh and poly shape surrogates from ProBuilderIntegration stand alone here. The
                // face and unwrap settings surrogates sit later, at 272 and 269, each followed by
                // an array and a list key.
                case 195: Write((Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBMeshSurrogate<System.Guid>)value, dest); break;
                case 196: Write((Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBPolyShapeSurrogate<System.Guid>)value, dest); break;
                case 197: Write((Battlehub.Storage.Surrogates.UnityEngine.PhysicMaterialSurrogate<System.Guid>)value, dest); break;
                // Plane has 198, 199 and the field triple 86 to 88, with no list key.
                case 198: Write((UnityEngine.Plane)value, dest); break;
                case 199: Write((SerializableArray<UnityEngine.Plane>)value, dest); break;
                case 200: Write((UnityEngine.Quaternion)value, dest); break;
                case 201: Write((SerializableArray<UnityEngine.Quaternion>)value, dest); break;
                case 202: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.RawImageSurrogate<System.Guid>)value, dest); break;
                // Ray2D, RaycastHit2D, RaycastHit and Ray each take a struct key and an array key
                // in turn, from 203 to 210.
                case 203: Write((UnityEngine.Ray2D)value, dest); break;
                case 204: Write((SerializableArray<UnityEngine.Ray2D>)value, dest); break;
                case 205: Write((UnityEngine.RaycastHit2D)value, dest); break;
                case 206: Write((SerializableArray<UnityEngine.RaycastHit2D>)value, dest); break;
                case 207: Write((UnityEngine.RaycastHit)value, dest); break;
                case 208: Write((SerializableArray<UnityEngine.RaycastHit>)value, dest); break;
                case 209: Write((UnityEngine.Ray)value, dest); break;
                case 210: Write((SerializableArray<UnityEngine.Ray>)value, dest); break;
                // RectInt uses 211 and 212 and Rect uses 215 and 216. The RectMask2D and
                // RectOffset surrogates sit between them at 213 and 214.
                case 211: Write((UnityEngine.RectInt)value, dest); break;
                case 212: Write((SerializableArray<UnityEngine.RectInt>)value, dest); break;
                case 213: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.RectMask2DSurrogate<System.Guid>)value, dest); break;
                case 214: Write((Battlehub.Storage.Surrogates.UnityEngine.RectOffsetSurrogate<System.Guid>)value, dest); break;
                case 215: Write((UnityEngine.Rect)value, dest); break;
                case 216: Write((SerializableArray<UnityEngine.Rect>)value, dest); break;
                case 217: Write((Battlehub.Storage.Surrogates.UnityEngine.RectTransformSurrogate<System.Guid>)value, dest); break;
                case 218: Write((Battlehub.Storage.Surrogates.UnityEngine.RenderTextureSurrogate<System.Guid>)value, dest); break;
                case 219: Write((Battlehub.Storage.Surrogates.UnityEngine.RigidbodySurrogate<System.Guid>)value, dest); break;
                case 220: Write((Battlehub.Storage.Surrogates.Battlehub.RTEditor.RuntimeAnimationClipSurrogate<System.Guid>)value, dest); break;
                case 221: Write((Battlehub.Storage.Surrogates.Battlehub.RTEditor.RuntimeAnimationPropertySurrogate<System.Guid>)value, dest); break;
                case 222: Write((Battlehub.Storage.Surrogates.Battlehub.RTEditor.RuntimeAnimationSurrogate<System.Guid>)value, dest); break;
                // SceneManagement is its own namespace level under Surrogates.UnityEngine, so the
                // scene surrogate is named through it.
                case 223: Write((Battlehub.Storage.Surrogates.UnityEngine.SceneManagement.SceneSurrogate<System.Guid>)value, dest); break;
                case 224: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ScrollbarSurrogate<System.Guid>)value, dest); break;
                case 225: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ScrollEventSurrogate<System.Guid>)value, dest); break;
                case 226: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ScrollRectEventSurrogate<System.Guid>)value, dest); break;
                case 227: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ScrollRectSurrogate<System.Guid>)value, dest); break;
                case 228: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.SelectableSurrogate<System.Guid>)value, dest); break;
                case 229: Write((Battlehub.Storage.Surrogates.UnityEngine.ShaderSurrogate<System.Guid>)value, dest); break;
                case 230: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ShadowSurrogate<System.Guid>)value, dest); break;
                case 231: Write((Battlehub.Storage.Surrogates.UnityEngine.SkinnedMeshRendererSurrogate<System.Guid>)value, dest); break;
                case 232: Write((Battlehub.Storage.Surrogates.UnityEngine.SkyboxSurrogate<System.Guid>)value, dest); break;
                case 233: Write((Battlehub.Storage.Surrogates.UnityEngine.SphereColliderSurrogate<System.Guid>)value, dest); break;
                case 234: Write((Battlehub.Storage.Surrogates.UnityEngine.SpriteSurrogate<System.Guid>)value, dest); break;
                case 235: Write((Battlehub.Storage.Surrogates.Battlehub.RTTerrain.TerrainBrushSourceSurrogate<System.Guid>)value, dest); break;
                case 236: Write((Battlehub.Storage.Surrogates.UnityEngine.TerrainColliderSurrogate<System.Guid>)value, dest); break;
                case 237: Write((Battlehub.Storage.Surrogates.UnityEngine.TerrainDataSurrogate<System.Guid>)value, dest); break;
                case 238: Write((Battlehub.Storage.Surrogates.UnityEngine.TerrainLayerSurrogate<System.Guid>)value, dest); break;
                case 239: Write((Battlehub.Storage.Surrogates.UnityEngine.TerrainSurrogate<System.Guid>)value, dest); break;
                case 240: Write((Battlehub.Storage.Surrogates.Battlehub.RTTerrain.TerrainToolStateSurrogate<System.Guid>)value, dest); break;
                // TMPro surrogates sit in Surrogates.TMPro, beside Surrogates.UnityEngine. The two
                // TMPro keys are 241 and 245.
                case 241: Write((Battlehub.Storage.Surrogates.TMPro.TextMeshProUGUISurrogate<System.Guid>)value, dest); break;
                case 242: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.TextSurrogate<System.Guid>)value, dest); break;
                case 243: Write((Battlehub.Storage.Surrogates.UnityEngine.Texture2DSurrogate<System.Guid>)value, dest); break;
                case 244: Write((Battlehub.Storage.Surrogates.UnityEngine.TextureSurrogate<System.Guid>)value, dest); break;
                case 245: Write((Battlehub.Storage.Surrogates.TMPro.TMP_FontAssetSurrogate<System.Guid>)value, dest); break;
                case 246: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ToggleEventSurrogate<System.Guid>)value, dest); break;
                case 247: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ToggleGroupSurrogate<System.Guid>)value, dest); break;
                case 248: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.ToggleSurrogate<System.Guid>)value, dest); break;
                case 249: Write((Battlehub.Storage.Surrogates.UnityEngine.TransformSurrogate<System.Guid>)value, dest); break;
                // TreeInstance keys are the field triple 110 to 112, the bare struct 250, the
                // array 251 and the list 306.
                case 250: Write((UnityEngine.TreeInstance)value, dest); break;
                case 251: Write((SerializableArray<UnityEngine.TreeInstance>)value, dest); break;
                // The arguments cache and persistent call surrogates live in
                // Surrogates.UnityExtensions, while UnityEventSurrogate at 254 lives in
                // Surrogates.UnityEngine.Events. The paths differ even though the names are alike.
                case 252: Write((Battlehub.Storage.Surrogates.UnityExtensions.UnityEventArgumentsCacheSurrogate<System.Guid>)value, dest); break;
                case 253: Write((Battlehub.Storage.Surrogates.UnityExtensions.UnityEventPersistentCallSurrogate<System.Guid>)value, dest); break;
                case 254: Write((Battlehub.Storage.Surrogates.UnityEngine.Events.UnityEventSurrogate<System.Guid>)value, dest); break;
                // Vector2Int has 255 and 256 and the field triple 113 to 115, but no list key.
                case 255: Write((UnityEngine.Vector2Int)value, dest); break;
                case 256: Write((SerializableArray<UnityEngine.Vector2Int>)value, dest); break;
                case 257: Write((UnityEngine.Vector2)value, dest); break;
                case 258: Write((SerializableArray<UnityEngine.Vector2>)value, dest); break;
                // Key 259 runs the Vector3Int writer with three varint fields. (1, 2, 3) takes 6
                // bytes, one header and one value byte each. knownTypes maps Vector3Int to the
                // same 259.
                case 259: Write((UnityEngine.Vector3Int)value, dest); break;
                case 260: Write((SerializableArray<UnityEngine.Vector3Int>)value, dest); break;
                // Key 261 runs the Vector3 writer, which puts headers 13, 21 and 29 before the x,
                // y and z floats. That is 15 bytes for any vector.
                case 261: Write((UnityEngine.Vector3)value, dest); break;
                case 262: Write((SerializableArray<UnityEngine.Vector3>)value, dest); break;
                // Key 263 runs the Vector4 writer: four Fixed32 fields, 20 bytes. The layout
                // matches key 158's Color, so the key alone records which type the bytes hold.
                case 263: Write((UnityEngine.Vector4)value, dest); break;
                case 264: Write((SerializableArray<UnityEngine.Vector4>)value, dest); break;
                // VerticalLayoutGroupSurrogate ends the name-ordered run. From 266 the grouped
                // type, array and list triples begin.
                case 265: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.VerticalLayoutGroupSurrogate<System.Guid>)value, dest); break;
                // From 266 to 289 each type is followed directly by its SerializableArray and
                // SerializableList, so all three keys sit together. For example,
                // NavigationSurrogate uses 266, its array 267 and its list 268.
                case 266: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.NavigationSurrogate<System.Guid>)value, dest); break;
                // The array and list take NavigationSurrogate<Guid> itself as the element type, so
                // each element is a surrogate value, not a SerializableField wrapper.
                case 267: Write((SerializableArray<Battlehub.Storage.Surrogates.UnityEngine.UI.NavigationSurrogate<System.Guid>>)value, dest); break;
                case 268: Write((SerializableList<Battlehub.Storage.Surrogates.UnityEngine.UI.NavigationSurrogate<System.Guid>>)value, dest); break;
                case 269: Write((Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBAutoUnwrapSettingsSurrogate<System.Guid>)value, dest); break;
                case 270: Write((SerializableArray<Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBAutoUnwrapSettingsSurrogate<System.Guid>>)value, dest); break;
                case 271: Write((SerializableList<Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBAutoUnwrapSettingsSurrogate<System.Guid>>)value, dest); break;
                case 272: Write((Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBFaceSurrogate<System.Guid>)value, dest); break;
                case 273: Write((SerializableArray<Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBFaceSurrogate<System.Guid>>)value, dest); break;
                case 274: Write((SerializableList<Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration.PBFaceSurrogate<System.Guid>>)value, dest); break;
                case 275: Write((Battlehub.Storage.Surrogates.UnityEngine.UI.SpriteStateSurrogate<System.Guid>)value, dest); break;
                case 276: Write((SerializableArray<Battlehub.Storage.Surrogates.UnityEngine.UI.SpriteStateSurrogate<System.Guid>>)value, dest); break;
                case 277: Write((SerializableList<Battlehub.Storage.Surrogates.UnityEngine.UI.SpriteStateSurrogate<System.Guid>>)value, dest); break;
                // TreePrototypeSurrogate occupies 278 to 280.
                case 278: Write((Battlehub.Storage.Surrogates.UnityEngine.TreePrototypeSurrogate<System.Guid>)value, dest); break;
                case 279: Write((SerializableArray<Battlehub.Storage.Surrogates.UnityEngine.TreePrototypeSurrogate<System.Guid>>)value, dest); break;
                case 280: Write((SerializableList<Battlehub.Storage.Surrogates.UnityEngine.TreePrototypeSurrogate<System.Guid>>)value, dest); break;
                // BlendShapeFrame, MeshIndexGroup and TextureData are cast without a Guid type
                // argument, unlike the surrogates around them, and each still gets an array and a
                // list key right after it.
                case 281: Write((Battlehub.Storage.Surrogates.UnityEngine.BlendShapeFrame)value, dest); break;
                // BlendShapeFrame is 281, its array 282 and its list 283. The same +1 and +2
                // offsets hold for MeshIndexGroup at 284 and TextureData at 287.
                case 282: Write((SerializableArray<Battlehub.Storage.Surrogates.UnityEngine.BlendShapeFrame>)value, dest); break;
                case 283: Write((SerializableList<Battlehub.Storage.Surrogates.UnityEngine.BlendShapeFrame>)value, dest); break;
                case 284: Write((Battlehub.Storage.Surrogates.UnityEngine.MeshIndexGroup)value, dest); break;
                // The array of MeshIndexGroup at 285 is a SerializableArray, not a
                // SerializableArrayField, so it takes no Guid argument.
                case 285: Write((SerializableArray<Battlehub.Storage.Surrogates.UnityEngine.MeshIndexGroup>)value, dest); break;
                case 286: Write((SerializableList<Battlehub.Storage.Surrogates.UnityEngine.MeshIndexGroup>)value, dest); break;
                // Key 287 runs the TextureData writer in this partial class. It writes field 1
                // with the bytes when Data is set and nothing when Data is null.
                case 287: Write((Battlehub.Storage.Surrogates.UnityEngine.TextureData)value, dest); break;
                case 288: Write((SerializableArray<Battlehub.Storage.Surrogates.UnityEngine.TextureData>)value, dest); break;
                // TextureData also appears as the value side of the pair at 338. That pair is a
                // different type from this list and from the bare 287.
                case 289: Write((SerializableList<Battlehub.Storage.Surrogates.UnityEngine.TextureData>)value, dest); break;
                // From 290 onward, list forms complete types whose single value and array received
                // keys earlier. For example, Keyframe at 176 and 177 gets its list at 290, and
                // Matrix4x4 at 187 and 188 gets 297. Primitives get array and list pairs here that
                // are distinct from the field forms in the 2 to 127 range. A
                // SerializableArray<Single> uses 291, while a SerializableArrayField<Single, Guid>
                // uses 27.
                case 290: Write((SerializableList<UnityEngine.Keyframe>)value, dest); break;
                // Single, String and Int32 take 291 to 296 in array-then-list order, so each array
                // key is odd and its list is the next even number.
                case 291: Write((SerializableArray<System.Single>)value, dest); break;
                case 292: Write((SerializableList<System.Single>)value, dest); break;
                // String elements are references, unlike the other members of this run, and the
                // plain String array and list use 293 and 294.
                case 293: Write((SerializableArray<System.String>)value, dest); break;
                case 294: Write((SerializableList<System.String>)value, dest); break;
                // The Int32 array is 295 and its list 296. A SerializableArrayField<Int32, Guid>
                // uses 30, a different type.
                case 295: Write((SerializableArray<System.Int32>)value, dest); break;
                case 296: Write((SerializableList<System.Int32>)value, dest); break;
                // The Matrix4x4 list at 297 joins its struct key 187 and array key 188. No array
                // key sits here.
                case 297: Write((SerializableList<UnityEngine.Matrix4x4>)value, dest); break;
                // Vector3 thereby has six keys: 122, 123 and 124 for the field forms, 261 for the
                // struct, 262 for the array and 298 for the list.
                case 298: Write((SerializableList<UnityEngine.Vector3>)value, dest); break;
                case 299: Write((SerializableList<UnityEngine.Vector4>)value, dest); break;
                // Vector2 keys are 116 to 118, 257, 258 and 300.
                case 300: Write((SerializableList<UnityEngine.Vector2>)value, dest); break;
                // Color keys are 68 to 70, 158, 159 and 301.
                case 301: Write((SerializableList<UnityEngine.Color>)value, dest); break;
                // Color32 keys are 62 to 64, 154, 155 and 302.
                case 302: Write((SerializableList<UnityEngine.Color32>)value, dest); break;
                case 303: Write((SerializableList<UnityEngine.BoneWeight>)value, dest); break;
                // Generic arguments must match exactly. A SerializableArray<Int32> holding
                // topology values fails this cast and belongs to key 295. Likewise, a
                // SerializableList<MeshTopology> needs key 305 rather than this key.
                case 304: Write((SerializableArray<UnityEngine.MeshTopology>)value, dest); break;
                // MeshTopology appears only as the element type of this array and list pair. No
                // key writes a single MeshTopology.
                case 305: Write((SerializableList<UnityEngine.MeshTopology>)value, dest); break;
                case 306: Write((SerializableList<UnityEngine.TreeInstance>)value, dest); break;
                // From 307 to 328 the remaining primitives follow the order of their field
                // triples, with Single and Int32 left out. The array key of the k-th one is 307 +
                // 2k and its list is one more. For example, Byte (k = 1) gets 309 and 310, and
                // UInt16 (k = 10) gets 327 and 328.
                case 307: Write((SerializableArray<System.Boolean>)value, dest); break;
                case 308: Write((SerializableList<System.Boolean>)value, dest); break;
                // Byte's array and list here pair with its field forms at 11 to 13.
                case 309: Write((SerializableArray<System.Byte>)value, dest); break;
                case 310: Write((SerializableList<System.Byte>)value, dest); break;
                case 311: Write((SerializableArray<System.SByte>)value, dest); break;
                case 312: Write((SerializableList<System.SByte>)value, dest); break;
                case 313: Write((SerializableArray<System.Char>)value, dest); break;
                case 314: Write((SerializableList<System.Char>)value, dest); break;
                // The Decimal array 315 and list 316 pair with the field forms 20 to 22.
                case 315: Write((SerializableArray<System.Decimal>)value, dest); break;
                case 316: Write((SerializableList<System.Decimal>)value, dest); break;
                case 317: Write((SerializableArray<System.Double>)value, dest); break;
                case 318: Write((SerializableList<System.Double>)value, dest); break;
                // UInt32 is k = 6, so its array key is 307 + 12 = 319.
                case 319: Write((SerializableArray<System.UInt32>)value, dest); break;
                case 320: Write((SerializableList<System.UInt32>)value, dest); break;
                case 321: Write((SerializableArray<System.Int64>)value, dest); break;
                case 322: Write((SerializableList<System.Int64>)value, dest); break;
                case 323: Write((SerializableArray<System.UInt64>)value, dest); break;
                case 324: Write((SerializableList<System.UInt64>)value, dest); break;
                case 325: Write((SerializableArray<System.Int16>)value, dest); break;
                case 326: Write((SerializableList<System.Int16>)value, dest); break;
                case 327: Write((SerializableArray<System.UInt16>)value, dest); break;
                // UInt16 closes the primitive run at 328 and is matched by field forms 44 to 46.
                case 328: Write((SerializableList<System.UInt16>)value, dest); break;
                // DateTime appears only in these array and list forms. No key in this table writes
                // a single DateTime or a field wrapper around one.
                case 329: Write((SerializableArray<System.DateTime>)value, dest); break;
                // DateTime continues the same odd-even numbering, with 329 for the array and 330
                // for the list.
                case 330: Write((SerializableList<System.DateTime>)value, dest); break;
                // Keys 331 to 334 are the bare Guid-parameterized forms: SerializableObject, Ref,
                // the one-argument SerializableField and SerializableObjectRoot.
                // SerializableField<Guid> at 333 is a different closed type from the two-argument
                // SerializableField<T, Guid> at the field keys between 2 and 125.
                case 331: Write((Battlehub.Storage.Surrogates.SerializableObject<System.Guid>)value, dest); break;
                // This is Ref<Guid> on its own, as opposed to its field wrappers at 5 to 7.
                case 332: Write((Battlehub.Storage.Surrogates.Ref<System.Guid>)value, dest); break;
                // This is the one-argument SerializableField<Guid>. A SerializableField<Guid,
                // Guid> from key 50 passed here fails the cast.
                case 333: Write((Battlehub.Storage.Surrogates.SerializableField<System.Guid>)value, dest); break;
                // Deserialize reads under the same 334 and supplies a new root when none is passed
                // in.
                case 334: Write((Battlehub.Storage.Surrogates.SerializableObjectRoot<System.Guid>)value, dest); break;
                // A KeyValuePair is a struct, so the boxed pair must carry exactly these key and
                // value type arguments. For example, a KeyValuePair<String, Guid> fails here and
                // belongs to key 337.
                case 335: Write((System.Collections.Generic.KeyValuePair<System.Guid, System.Guid>)value, dest); break;
                // The value side here is a whole LinkMap<Guid, Guid>, the same type that key 128
                // writes on its own.
                case 336: Write((System.Collections.Generic.KeyValuePair<System.Guid, Battlehub.Storage.Surrogates.LinkMap<System.Guid, System.Guid>>)value, dest); break;
                // The pairs from 337 to 341 all have a String key and differ only in the value
                // type, so the value type argument must match exactly. For example, a
                // KeyValuePair<String, Double> matches none of them.
                case 337: Write((System.Collections.Generic.KeyValuePair<System.String, System.Guid>)value, dest); break;
                // The value side is the TextureData struct, which has its own key 287 and stores
                // its bytes in field 1.
                case 338: Write((System.Collections.Generic.KeyValuePair<System.String, Battlehub.Storage.Surrogates.UnityEngine.TextureData>)value, dest); break;
                // The pair is unboxed as a whole, so a KeyValuePair<String, Color32> fails this
                // cast even though Color32 has keys of its own.
                case 339: Write((System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Color>)value, dest); break;
                // The Vector4 pair uses 340. A bare Vector4 is 263, and the two are never
                // interchangeable here.
                case 340: Write((System.Collections.Generic.KeyValuePair<System.String, UnityEngine.Vector4>)value, dest); break;
                // The value type is Single itself, not the SerializableArray<Single> at 291.
                case 341: Write((System.Collections.Generic.KeyValuePair<System.String, System.Single>)value, dest); break;
                // Key 342 is the highest handled. Any key from 343 upward currently writes nothing
                // and raises no error.
                case 342: Write((System.Collections.Generic.KeyValuePair<System.Int32, System.String>)value, dest); break;
            }
        }
    }
}
