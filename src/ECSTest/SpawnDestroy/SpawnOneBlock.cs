/*
 * Fills a 100-unit cube with block entities and lets the mouse add or remove blocks. Raycasts can
 * only hit GameObjects, so every spawned entity is paired with an instance of the collider prefab
 * at the same position. A left click raycasts to a collider and spawns a block one face normal
 * away from it. A right click destroys the collider and creates a DestroyTag marker entity at its
 * position.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Transforms;
using Unity.Rendering;
namespace ECSTest.SpawnDestroy
{
    public class SpawnOneBlock : MonoBehaviour
    {
        public Mesh blockMesh;
        public Material blockMaterial;
        public GameObject collider;

        /// <summary>
        /// Each starting block also instantiates one collider GameObject.
        /// </summary>
        public int blockStartNum = 20000;

        private EntityArchetype blockArcheType;

        EntityManager manager;
        // Use this for initialization
        void Start()
        {
            Camera.main.transform.LookAt(Vector3.zero);
            manager = World.Active.GetOrCreateManager<EntityManager>();
            blockArcheType = manager.CreateArchetype(typeof(Position));
            for (int i = 0; i < blockStartNum; i++)
            {
                // These are integer arguments, so Range returns whole numbers from -50 to 49 and
                // blocks land on a unit grid.
                float x = UnityEngine.Random.Range(-50, 50);
                float y = UnityEngine.Random.Range(-50, 50);
                float z = UnityEngine.Random.Range(-50, 50);

                SpawnBlock(new Vector3(x, y, z));
            }

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                PlaceBlock();
            }

            if (Input.GetMouseButtonDown(1))
            {
                DestroyBlock();
            }
        }

        void DestroyBlock()
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                DestroyBlock(hit.transform);
            }
        }
        void PlaceBlock()
        {
            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
            {
                // The new block is placed one unit out from the face that was hit. A hit on the +x
                // face of a collider at (3,0,0) spawns a block at (4,0,0).
                SpawnBlock(hit.transform.position + hit.normal);
            }
        }

        void DestroyBlock(Transform hitObjectTrans)
        {
            // A marker entity is created at the block's position, and the block's own entity is
            // not looked up here.
            Entity e = manager.CreateEntity(blockArcheType);
            manager.SetComponentData(e, new Position { Value = hitObjectTrans.position });
            manager.AddComponentData(e, new DestroyTag());
            // The collider is removed so later raycasts no longer hit this spot.
            Destroy(hitObjectTrans.gameObject);
        }

        void SpawnBlock(Vector3 pos)
        {
            Entity newBlock = manager.CreateEntity(blockArcheType);

            manager.SetComponentData(newBlock, new Position { Value = pos });

            manager.AddComponentData(newBlock, new BlockTag());

            manager.AddSharedComponentData(newBlock, new MeshInstanceRenderer { mesh = blockMesh, material = blockMaterial });

            AddCollider(pos);

        }

        void AddCollider(Vector3 entityPos)
        {
            GameObject go = GameObject.Instantiate(collider);
            go.transform.position = entityPos;
        }
    }

}
