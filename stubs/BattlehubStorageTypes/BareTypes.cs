// Stand-in for the runtime editor's types that StorageTypeModel names only in the casts of its
// Serialize table: declared bare, since their serializers are parts of the larger program. Not the
// runtime editor itself.

namespace Battlehub.Storage.Surrogates
{
    /// <summary>
    /// Every type here has no members, whereas the runtime editor's types of these names carry the
    /// members they serialize with, so code can use only their names against these.
    /// </summary>
    public class SerializableArrayField<TID> { }
    public class SerializableListField<TID> { }
    public class Ref<TID> { }
    public class ExternalData<TID> { }
    public class DynamicSurrogate<TID> { }
    public class SerializableArray<T> { }
    public class SerializableList<T> { }
    public class SerializableField<TID> { }
}

namespace Battlehub.Storage.Common
{
    public class Meta<TID, T> { }
    public class Thumbnail { }
}

namespace Battlehub.Storage.Surrogates.UnityEngine
{
    public class AnimationCurveSurrogate<TID> { }
    public class AudioClipSurrogate<TID> { }
    public class AudioListenerSurrogate<TID> { }
    public class AudioSourceSurrogate<TID> { }
    public class BoxColliderSurrogate<TID> { }
    public class CameraSurrogate<TID> { }
    public class CanvasGroupSurrogate<TID> { }
    public class CanvasSurrogate<TID> { }
    public class CapsuleColliderSurrogate<TID> { }
    public class ColliderSurrogate<TID> { }
    public class DetailPrototypeSurrogate<TID> { }
    public class FlareSurrogate<TID> { }
    public class FontSurrogate<TID> { }
    public class LightSurrogate<TID> { }
    public class MaterialSurrogate<TID> { }
    public class MeshColliderSurrogate<TID> { }
    public class MeshFilterSurrogate<TID> { }
    public class MeshRendererSurrogate<TID> { }
    public class MeshSurrogate<TID> { }
    public class PhysicMaterialSurrogate<TID> { }
    public class RectOffsetSurrogate<TID> { }
    public class RectTransformSurrogate<TID> { }
    public class RenderTextureSurrogate<TID> { }
    public class RigidbodySurrogate<TID> { }
    public class ShaderSurrogate<TID> { }
    public class SkinnedMeshRendererSurrogate<TID> { }
    public class SkyboxSurrogate<TID> { }
    public class SphereColliderSurrogate<TID> { }
    public class SpriteSurrogate<TID> { }
    public class TerrainColliderSurrogate<TID> { }
    public class TerrainDataSurrogate<TID> { }
    public class TerrainLayerSurrogate<TID> { }
    public class TerrainSurrogate<TID> { }
    public class Texture2DSurrogate<TID> { }
    public class TextureSurrogate<TID> { }
    public class TransformSurrogate<TID> { }
    public class TreePrototypeSurrogate<TID> { }
    public class BlendShapeFrame { }
    public class MeshIndexGroup { }
}

namespace Battlehub.Storage.Surrogates.UnityEngine.UI
{
    public class AnimationTriggersSurrogate<TID> { }
    public class ButtonClickedEventSurrogate<TID> { }
    public class ButtonSurrogate<TID> { }
    public class CanvasScalerSurrogate<TID> { }
    public class ContentSizeFitterSurrogate<TID> { }
    public class CullStateChangedEventSurrogate<TID> { }
    public class DropdownEventSurrogate<TID> { }
    public class DropdownSurrogate<TID> { }
    public class GraphicRaycasterSurrogate<TID> { }
    public class GraphicSurrogate<TID> { }
    public class GridLayoutGroupSurrogate<TID> { }
    public class HorizontalLayoutGroupSurrogate<TID> { }
    public class ImageSurrogate<TID> { }
    public class LayoutElementSurrogate<TID> { }
    public class MaskSurrogate<TID> { }
    public class OptionDataSurrogate<TID> { }
    public class OutlineSurrogate<TID> { }
    public class RawImageSurrogate<TID> { }
    public class RectMask2DSurrogate<TID> { }
    public class ScrollbarSurrogate<TID> { }
    public class ScrollEventSurrogate<TID> { }
    public class ScrollRectEventSurrogate<TID> { }
    public class ScrollRectSurrogate<TID> { }
    public class SelectableSurrogate<TID> { }
    public class ShadowSurrogate<TID> { }
    public class TextSurrogate<TID> { }
    public class ToggleEventSurrogate<TID> { }
    public class ToggleGroupSurrogate<TID> { }
    public class ToggleSurrogate<TID> { }
    public class VerticalLayoutGroupSurrogate<TID> { }
    public class NavigationSurrogate<TID> { }
    public class SpriteStateSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.UnityEngine.Audio
{
    public class AudioMixerGroupSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.Battlehub.RTCommon
{
    public class ExposeToEditorSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.Battlehub.RTEditor
{
    public class GameViewCameraSurrogate<TID> { }
    public class RuntimeAnimationClipSurrogate<TID> { }
    public class RuntimeAnimationPropertySurrogate<TID> { }
    public class RuntimeAnimationSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.Battlehub.RTBuilder
{
    public class MaterialPaletteSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.Battlehub.ProBuilderIntegration
{
    public class PBMeshSurrogate<TID> { }
    public class PBPolyShapeSurrogate<TID> { }
    public class PBAutoUnwrapSettingsSurrogate<TID> { }
    public class PBFaceSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.UnityEngine.SceneManagement
{
    public class SceneSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.Battlehub.RTTerrain
{
    public class TerrainBrushSourceSurrogate<TID> { }
    public class TerrainToolStateSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.TMPro
{
    public class TextMeshProUGUISurrogate<TID> { }
    public class TMP_FontAssetSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.UnityExtensions
{
    public class UnityEventArgumentsCacheSurrogate<TID> { }
    public class UnityEventPersistentCallSurrogate<TID> { }
}

namespace Battlehub.Storage.Surrogates.UnityEngine.Events
{
    public class UnityEventSurrogate<TID> { }
}
