using System.IO;
using System.Linq;
using ECSTest.Parent;
using ECSTest.SpawnDestroy;
using Unity.Entities;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// Jobs 12 and 13: the ECS scenes, run by the player loop through the active World.
public class ECSTests : EngineTest
{
    /// <summary>
    /// Fetched again on every access instead of cached, so it always uses whichever World is active
    /// at that moment.
    /// </summary>
    static EntityManager Manager => World.Active.GetOrCreateManager<EntityManager>();

    static Entity[] With<T>()
    {
        // The result keeps the order of GetAllEntities; the spawn test relies on that order when
        // it takes element [0] as the first block.
        return Manager.GetAllEntities().Where(e => Manager.HasComponent<T>(e)).ToArray();
    }

    static Vector3 PositionOf(Entity e)
    {
        return Manager.GetComponentData<Position>(e).Value;
    }

    /// <summary>
    /// Builds an entity that has only a Position plus a default T, so a tag can be placed without
    /// any scene system creating it.
    /// </summary>
    static Entity MakeEntity<T>(Vector3 pos) where T : struct, IComponentData
    {
        Entity e = Manager.CreateEntity(Manager.CreateArchetype(typeof(Position)));
        Manager.SetComponentData(e, new Position { Value = pos });
        Manager.AddComponentData(e, new T());
        return e;
    }

    /// <summary>
    /// The mesh and material are assigned between Add and the first frame, and Run(1) lets that
    /// frame build the entities the tests then query.
    /// </summary>
    static ECSParentTest AddParentScene()
    {
        var scene = Add<ECSParentTest>();
        scene.blockMesh = new Mesh();
        scene.blockMatPrototype = new Material((Shader)null);
        Run(1);
        return scene;
    }

    [Fact]
    public void ParentMovesByAxisChildFollowsAndDeleteDestroysParent()
    {
        AddParentScene();
        Attach attach = Manager.GetComponentData<Attach>(With<Attach>().Single());
        Assert.Equal(Color.red, Manager.GetSharedComponentData<MeshInstanceRenderer>(attach.Parent).material.color);
        Assert.Equal(Color.green, Manager.GetSharedComponentData<MeshInstanceRenderer>(attach.Child).material.color);
        Vector3 offset = PositionOf(attach.Child) - PositionOf(attach.Parent);
        Assert.Equal(Vector3.right, offset);

        // Two frames at Horizontal 1 and Vertical -0.5 move the parent from the origin to (2, 0,
        // -1): one unit of x and -0.5 of z per frame, and the child keeps its one-unit offset.
        Input.SetAxis("Horizontal", 1f);
        Input.SetAxis("Vertical", -0.5f);
        Run(2);
        Assert.Equal(new Vector3(2, 0, -1), PositionOf(attach.Parent));
        Assert.Equal(new Vector3(2, 0, -1) + offset, PositionOf(attach.Child));

        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
        // The axes are zeroed first, so the one Delete frame removes the parent's Position without
        // moving anything; the child stays at its last place.
        Input.SetKey(KeyCode.Delete, true);
        Run(1);
        Assert.False(Manager.HasComponent<Position>(attach.Parent));
        Assert.Equal(new Vector3(2, 0, -1) + offset, PositionOf(attach.Child));
    }

    [Fact]
    public void MoveParentLeavesUntaggedBlocksAndAMarkerAwayFromBlocksRemovesNothing()
    {
        AddParentScene();
        // A block without ParentTag at x 5, and a DestroyTag marker one unit above it.
        Entity block = MakeEntity<BlockTag>(new Vector3(5, 0, 0));
        Entity marker = MakeEntity<DestroyTag>(new Vector3(5, 1, 0));
        Input.SetAxis("Horizontal", 1f);
        // After one frame only the ParentTag entity moves, to (1, 0, 0); the block keeps its place
        // and the marker has lost its Position.
        Run(1);
        Assert.Equal(new Vector3(5, 0, 0), PositionOf(block));
        Assert.False(Manager.HasComponent<Position>(marker));
        Assert.Single(With<ParentTag>(), e => PositionOf(e) == new Vector3(1, 0, 0));
    }

    [Fact]
    public void SpawnOneBlockPlacesOnClickedFaceAndRightClickRemovesBlockAndCollider()
    {
        // Written into the temp folder so that Resources.Load("Block") returns an object carrying
        // a BoxCollider; the scene is expected to place one copy of it for each block.
        File.WriteAllText(Path.Combine(TempFolder, "Block.prefab"), ".: BoxCollider\n");
        Engine.ResourcesPath = TempFolder;
        // The MainCamera tag lets the scene find this camera to cast its mouse ray.
        Camera camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var scene = Add<SpawnOneBlock>();
        scene.blockMesh = new Mesh();
        scene.blockMaterial = new Material((Shader)null);
        scene.collider = Resources.Load<GameObject>("Block");
        scene.blockStartNum = 3;
        Run(1);
        Assert.Equal(3, With<BlockTag>().Length);
        Assert.Equal(3, Object.FindObjectsOfType<BoxCollider>().Length);

        // Straight above the first block, looking down: the screen centre hits its top face.
        Vector3 first = PositionOf(With<BlockTag>()[0]);
        // Whole-number coordinates make first + Vector3.up an exact match for the block spawned on
        // top.
        Assert.Equal(first, new Vector3(System.MathF.Round(first.x), System.MathF.Round(first.y), System.MathF.Round(first.z)));
        camera.transform.position = first + new Vector3(0, 10, 0);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        Input.SetMousePosition(new Vector2(Screen.width / 2f, Screen.height / 2f));
        Click(0);
        Assert.Equal(4, With<BlockTag>().Length);
        Assert.Contains(With<BlockTag>(), e => PositionOf(e) == first + Vector3.up);
        Assert.Contains(Object.FindObjectsOfType<BoxCollider>(), c => c.transform.position == first + Vector3.up);

        // The mouse stays at the screen centre, so this ray meets the newly added block first; the
        // right click removes that block together with its collider.
        Click(1);
        // Counting every entity, not only BlockTag ones, also shows that nothing else is left
        // behind.
        Assert.Equal(3, Manager.GetAllEntities().Length);
        Assert.DoesNotContain(With<BlockTag>(), e => PositionOf(e) == first + Vector3.up);
        Assert.Equal(3, Object.FindObjectsOfType<BoxCollider>().Length);
    }

    /// <summary>
    /// Holds the button for one frame and releases it for another, so each click gives the scene a
    /// separate press frame and release frame.
    /// </summary>
    static void Click(int button)
    {
        Input.SetMouseButton(button, true);
        Run(1);
        Input.SetMouseButton(button, false);
        Run(1);
    }

    [Fact]
    public void ECSHelperCreatesRenderedBlockFromObjectAndDestroysIt()
    {
        var go = new GameObject("Cube");
        // The mesh is kept so the entity's renderer can be checked to share this very instance.
        Mesh mesh = go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material((Shader)null);
        renderer.shadowCastingMode = ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        go.transform.position = new Vector3(1, 2, 3);
        go.transform.localScale = new Vector3(2, 2, 2);

        // After one frame the entity carries the object's position, scale, mesh, material and
        // shadow settings.
        ECSHelper.ECSHelper.Instance.CreateBlock(go);
        Run(1);
        Entity block = With<BlockTag>().Single();
        Assert.Equal(new Vector3(1, 2, 3), PositionOf(block));
        Assert.Equal(new Vector3(2, 2, 2), (Vector3)Manager.GetComponentData<Scale>(block).Value);
        MeshInstanceRenderer r = Manager.GetSharedComponentData<MeshInstanceRenderer>(block);
        Assert.Same(mesh, r.mesh);
        Assert.Same(renderer.sharedMaterial, r.material);
        Assert.Equal(ShadowCastingMode.Off, r.castShadows);
        Assert.False(r.receiveShadows);

        // DestroyBlock empties the world but leaves the GameObject itself alive.
        ECSHelper.ECSHelper.Instance.DestroyBlock(go);
        Run(1);
        Assert.Empty(Manager.GetAllEntities());
        Assert.True(go != null);
    }
}
