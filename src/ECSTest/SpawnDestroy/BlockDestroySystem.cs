/*
 * Each update compares every DestroyTag entity's Position with every BlockTag entity's Position,
 * so the work grows with markers times blocks. The injected groups hold the entities that have all
 * the listed components, with Length as their count. Matches are queued on PostUpdateCommands,
 * which destroys them after OnUpdate, so the arrays stay valid during the loops.
 */
using ECSTest.Parent;
using Unity.Entities;
using Unity.Transforms;

namespace ECSTest.SpawnDestroy
{
    // Destroys each BlockTag entity whose Position equals a DestroyTag entity's Position. It runs before MoveParent,
    // which destroys the DestroyTag entities themselves.
    [UpdateBefore(typeof(MoveParent))]
    public class BlockDestroySystem : ComponentSystem
    {
        [Inject]
        BlockGroup blocks;

        [Inject]
        MarkerGroup markers;

        protected override void OnUpdate()
        {
            for (int i = 0; i < markers.Length; i++)
            {
                for (int j = 0; j < blocks.Length; j++)
                {
                    // Positions must match exactly; Equals allows no tolerance.
                    if (blocks.positions[j].Value.Equals(markers.positions[i].Value))
                    {
                        PostUpdateCommands.DestroyEntity(blocks.entity[j]);
                    }
                }
            }
        }

        struct BlockGroup
        {
            public readonly int Length;

            public EntityArray entity;

            public ComponentDataArray<Position> positions;

            public ComponentDataArray<BlockTag> tags;
        }

        struct MarkerGroup
        {
            public readonly int Length;

            public ComponentDataArray<Position> positions;

            public ComponentDataArray<DestroyTag> tags;
        }
    }
}
