// Stand-in for the engine types that StorageTypeModel names only in the casts of its Serialize
// table: declared bare. Not the engine itself.

namespace UnityEngine
{
    public struct BoneWeight { }
    public struct BoundsInt { }
    public struct Bounds { }
    public struct Color32 { }
    public struct Hash128 { }
    public struct Keyframe { }
    public struct LayerMask { }
    public struct LightBakingOutput { }
    public struct Matrix4x4 { }
    public struct Plane { }
    public struct Ray2D { }
    public struct RaycastHit2D { }
    public struct RaycastHit { }
    public struct Ray { }
    public struct RectInt { }
    public struct Rect { }
    public struct TreeInstance { }
    public struct Vector2Int { }
    public enum MeshTopology { }
}

namespace UnityEngine.UI
{
    public struct ColorBlock { }
}
