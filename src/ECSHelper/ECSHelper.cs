/*
 * Mirrors a GameObject into the ECS world as a rendered block entity, or marks its position for
 * removal. Awake takes the active world's EntityManager and builds a Position-only archetype, and
 * both public methods start from that archetype. CreateBlock copies position, scale, mesh,
 * material and shadow settings from the object. DestroyBlock spawns a separate marker entity
 * carrying DestroyTag and never touches an existing entity.
 */
using Unity.Entities;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
namespace ECSHelper
{
    public class ECSHelper : SingletonBase<ECSHelper>
    {
        private EntityManager entityManager;
        private EntityArchetype entityArchetype;

        protected override void Awake()
        {
            base.Awake();
            // Awake must run before CreateBlock or DestroyBlock, which use both fields.
            entityManager = World.Active.GetOrCreateManager<EntityManager>();
            entityArchetype = entityManager.CreateArchetype(typeof(Position));
        }

        public void CreateBlock(GameObject go)
        {
            Entity newBlock = entityManager.CreateEntity(entityArchetype);

            entityManager.SetComponentData(newBlock, new Position { Value = go.transform.position });
            entityManager.AddComponentData(newBlock, new Scale { Value = go.transform.localScale });
            entityManager.AddComponentData(newBlock, new BlockTag());
            Renderer r = go.GetComponent<Renderer>();
            // The MeshFilter is fetched from the renderer's GameObject, so go needs both a
            // Renderer and a MeshFilter.
            entityManager.AddSharedComponentData(newBlock, new MeshInstanceRenderer { mesh = r.GetComponent<MeshFilter>().sharedMesh, material = r.sharedMaterial,castShadows = r.shadowCastingMode,receiveShadows = r.receiveShadows});
        }

        public void DestroyBlock(GameObject go)
        {
            // A new entity is created here instead of looking one up by position.
            Entity e = entityManager.CreateEntity(entityArchetype);
            entityManager.SetComponentData(e, new Position { Value = go.transform.position});
            entityManager.AddComponentData(e, new DestroyTag());
        }
    }
}
