// Stand-in for Unity.Rendering (preview ECS package): MeshInstanceRenderer, a data holder that no renderer draws.
using Unity.Entities;
using UnityEngine.Rendering;

namespace Unity.Rendering
{
    public struct MeshInstanceRenderer : ISharedComponentData
    {
        public UnityEngine.Mesh mesh;
        public UnityEngine.Material material;
        public ShadowCastingMode castShadows;
        public bool receiveShadows;
    }
}
