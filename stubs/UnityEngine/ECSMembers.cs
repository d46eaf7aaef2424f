// Stand-in for the UnityEngine members the ECS scenes call: Material copy, Renderer shadow settings, Transform.LookAt.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public partial class Material
    {
        /// <summary>
        /// Copies only shader, name, color and mainTexture, while Unity's copy constructor copies
        /// every property of the source.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public partial class Renderer
    {
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
    }

    public partial class Transform
    {
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 f = (worldPosition - position).normalized;
            rotation = Quaternion.Euler(-(float)System.Math.Asin(f.y) * Mathf.Rad2Deg, Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
        }
    }
}
