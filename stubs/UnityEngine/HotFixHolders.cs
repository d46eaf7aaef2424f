// Stands in for the Unity and TMPro types that HotFixILRunTime names only as type arguments: empty holders.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
    }

    public partial class WWWForm
    {
    }

    public partial class Sprite : Object
    {
    }

    public partial class AudioClip : Object
    {
    }

    public partial class AnimationClip : Object
    {
    }

    public partial class RuntimeAnimatorController : Object
    {
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
    }
}

namespace TMPro
{
    public partial class TMP_FontAsset : UnityEngine.Object
    {
    }
}
