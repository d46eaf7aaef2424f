/*
 * Builds a red parent block at the origin and a green child at (1,0,0), and passes keyboard input
 * to MoveParent through static fields. Start spawns the parent with ParentTag, then spawns the
 * child together with a separate Attach entity that names the pair. Update refreshes the axis
 * values every frame, and Delete adds DestroyTag to the parent, so MoveParent's destroy loop picks
 * it up.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Mathematics;

namespace ECSTest.Parent
{
    public class ECSParentTest : MonoBehaviour
    {

        public UnityEngine.Mesh blockMesh;
        public UnityEngine.Material blockMatPrototype;

        private EntityArchetype blockArcheType;

        EntityManager manager;
        Entity parent;

        /// <summary>
        /// These fields are static so MoveParent can read them without a reference to this
        /// component. l holds the horizontal axis and f the vertical axis, both as returned by
        /// Input.GetAxis.
        /// </summary>
        public static float l, f;
        // Use this for initialization
        void Start()
        {
            manager = World.Active.GetOrCreateManager<EntityManager>();
            blockArcheType = manager.CreateArchetype(typeof(Position));


            // Each block gets a copy of the prototype, so setting the colour leaves the shared
            // material asset unchanged.
            Material parentMat = new Material(blockMatPrototype);
            parentMat.color = Color.red;

            parent = SpawnBlock(Vector3.zero, parentMat);

            Material childMat = new Material(blockMatPrototype);
            childMat.color = Color.green;
            SpawnBlock(Vector3.right, childMat, parent);

        }

        // Update is called once per frame
        void Update()
        {
            l = 0;
            f = 0;
            // These values are rewritten every frame, so MoveParent always reads the current
            // frame's input.
            l = Input.GetAxis("Horizontal");
            f = Input.GetAxis("Vertical");

            if (Input.GetKeyDown(KeyCode.Delete))
            {
                manager.AddComponentData(parent, new DestroyTag());
            }
        }

        /// <summary>
        /// This child overload gives the block no ParentTag, so MoveParent's input loop never moves
        /// it directly.
        /// </summary>
        Entity SpawnBlock(UnityEngine.Vector3 pos, UnityEngine.Material mat, Entity parent)
        {
            Entity newBlock = manager.CreateEntity(blockArcheType);

            manager.SetComponentData(newBlock, new Position { Value = pos });
            manager.AddSharedComponentData(newBlock, new MeshInstanceRenderer { mesh = blockMesh, material = mat });

            // The link lives on its own entity, with Parent and Child fields, rather than as a
            // component on the child.
            Entity attach = manager.CreateEntity(blockArcheType);

            manager.SetComponentData(attach, new Position { Value = new Unity.Mathematics.float3(-1, 0, 0) });
            manager.AddComponentData(attach, new Attach { Parent = parent, Child = newBlock });

            return newBlock;
        }


        /// <summary>
        /// This root overload adds ParentTag and no Attach, which puts the block in MoveParent's
        /// ParentGroup.
        /// </summary>
        Entity SpawnBlock(UnityEngine.Vector3 pos, UnityEngine.Material mat)
        {
            Entity newBlock = manager.CreateEntity(blockArcheType);

            manager.SetComponentData(newBlock, new Position { Value = pos });
            manager.AddComponentData(newBlock, new ParentTag());
            manager.AddSharedComponentData(newBlock, new MeshInstanceRenderer { mesh = blockMesh, material = mat });

            return newBlock;
        }

    }
}
