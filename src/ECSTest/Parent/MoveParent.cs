/*
 * Each frame, moves every entity that has Position and ParentTag by the input stored in
 * ECSParentTest, and destroys every entity that has DestroyTag. The framework fills the injected
 * groups before OnUpdate. Destruction is queued on PostUpdateCommands, so the injected arrays stay
 * valid while the loop runs.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Transforms;
using UnityEngine;
namespace ECSTest.Parent
{
    public class MoveParent : ComponentSystem
    {
        [Inject]
        ParentGroup targetBlocks;

        [Inject]
        DestroyGroup destroyBlocks;

        protected override void OnUpdate()
        {
            for (int i = 0; i < targetBlocks.Length; i++)
            {
                Position curPos = targetBlocks.positions[i];

                float l = ECSParentTest.l;
                float f = ECSParentTest.f;

                Vector3 newPos = new Vector3(curPos.Value.x, curPos.Value.y, curPos.Value.z);
                // The step is per frame and not scaled by deltaTime. For example, l = 1 and f =
                // 0.5 moves a block by (1, 0, 0.5) every frame.
                newPos += l * Vector3.right + f * Vector3.forward;

                // Position is a struct, so the changed copy must be written back into the array.
                targetBlocks.positions[i] = new Position { Value = newPos };

            }

            for (int i = 0; i < destroyBlocks.Length; i++)
            {
                // The entity is destroyed only after OnUpdate returns, when the command buffer is
                // played back.
                PostUpdateCommands.DestroyEntity(destroyBlocks.entity[i]);
            }
        }

        struct ParentGroup
        {
            [ReadOnly]
            public readonly int Length;

            [ReadOnly]
            public EntityArray entity;

            public ComponentDataArray<Position> positions;

            [ReadOnly]
            public ComponentDataArray<ParentTag> tags;
        }

        struct DestroyGroup
        {
            [ReadOnly]
            public readonly int Length;

            [ReadOnly]
            public EntityArray entity;

            /// <summary>
            /// Because this field is declared, an entity also needs Position to be in DestroyGroup.
            /// </summary>
            public ComponentDataArray<Position> positions;

            [ReadOnly]
            public ComponentDataArray<DestroyTag> tags;

        }
    }
}
