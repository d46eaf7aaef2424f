// Stand-in for Unity.Transforms (preview ECS package): Position, Scale and Attach, with a plain attach that keeps offsets.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct Position : IComponentData
    {
        public float3 Value;
    }

    public struct Scale : IComponentData
    {
        public float3 Value;
    }

    public struct Attach : IComponentData
    {
        public Entity Parent;
        public Entity Child;
    }

    struct AttachOffset : IComponentData
    {
        public float3 Value;
    }

    static class AttachFollower
    {
        static readonly ComponentType[] attachTypes = { typeof(Attach) };

        /// <summary>
        /// Records each attached child's offset from its parent once; FollowParents then applies
        /// only that positional offset, ignoring the parent rotation and scale that Unity's attach
        /// applies.
        /// </summary>
        internal static void RecordNewOffsets(EntityManager manager)
        {
            foreach (Entity e in manager.Query(attachTypes))
            {
                Attach attach = manager.GetComponentData<Attach>(e);
                if (!manager.HasComponent<AttachOffset>(e) && manager.HasComponent<Position>(attach.Parent) && manager.HasComponent<Position>(attach.Child))
                {
                    float3 offset = manager.GetComponentData<Position>(attach.Child).Value - manager.GetComponentData<Position>(attach.Parent).Value;
                    manager.AddComponentData(e, new AttachOffset { Value = offset });
                }
            }
        }

        internal static void FollowParents(EntityManager manager)
        {
            foreach (Entity e in manager.Query(attachTypes))
            {
                Attach attach = manager.GetComponentData<Attach>(e);
                if (manager.HasComponent<AttachOffset>(e) && manager.HasComponent<Position>(attach.Parent) && manager.HasComponent<Position>(attach.Child))
                {
                    float3 parentPos = manager.GetComponentData<Position>(attach.Parent).Value;
                    manager.SetComponentData(attach.Child, new Position { Value = parentPos + manager.GetComponentData<AttachOffset>(e).Value });
                }
            }
        }
    }
}
