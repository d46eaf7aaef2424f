/*
 * Checks TestGrid's click handling and the path-finding rules of PathGridMesh.FindWay. Click turns
 * a ground cell into a mouse position for a camera looking straight down from (10, 30, 10) and
 * sends a press frame then a release frame. Painted counts vertex colours across the grid's
 * meshes, so each painted box top adds four. The FindWay tests build small grids with NewGrid and
 * Fill, then check path length, endpoints, height changes and whether diagonal steps are allowed.
 */
using System;
using System.Linq;
using GridMap;
using UnityEngine;
using Xunit;

// Job 11: TestGrid's clicks and path marks, and the rules of PathGridMesh.FindWay.
public class GridTests : EngineTest
{
    const float CameraHeight = 30;

    // Clicks the screen point above the centre of ground cell x, z, seen by a camera at (10, 30, 10) looking down.
    static void Click(float x, float z)
    {
        // The maths assumes a vertical field of view of 60 degrees, whose half is π/6, so at a
        // height of 30 the view spans ±30·tan 30° ≈ ±17.32 units vertically, and that times the
        // aspect ratio horizontally.
        float tan = (float)Math.Tan(Math.PI / 6), aspect = (float)Screen.width / Screen.height;
        // The camera looks down with world +z as screen up, so z maps to screen y. For cell (2,
        // 2): ny = (2.5 − 10) / 17.32 ≈ −0.433, giving a screen y of about 0.283 of the height.
        float nx = (x + 0.5f - 10) / (CameraHeight * tan * aspect), ny = (z + 0.5f - 10) / (CameraHeight * tan);
        Input.SetMousePosition(new Vector2((nx + 1) * Screen.width / 2, (ny + 1) * Screen.height / 2));
        Input.SetMouseButton(0, true);
        Run(1);
        Input.SetMouseButton(0, false);
        Run(1);
    }

    static int Painted(PathGridMesh grid, Color color)
    {
        // Sums the matching vertex colours over every child mesh, so one painted box top counts as
        // four.
        return grid.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.colors.Count(c => c == color));
    }

    [Fact]
    public void TestGridClicksStartAndEndMarksThePathAndTheNextClickResets()
    {
        var camera = Add<Camera>("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(10, CameraHeight, 10);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        var test = Add<TestGrid>();
        test.length = 20;
        test.width = 20;
        test.highland = 0;
        test.size = 1;
        Run(2);
        var grid = test.GetComponent<PathGridMesh>();
        // A 20 x 20 grid ends up with four MeshColliders under the grid.
        Assert.Equal(4, grid.GetComponentsInChildren<MeshCollider>().Length);

        // This point lies outside the grid, so nothing is marked.
        Click(-15, -15);
        Assert.Equal(0, Painted(grid, Color.blue));
        Click(2, 2);
        Assert.Equal(Color.blue, grid.GetCell(2, 2).GetBox(0).UpRect.Color);
        Assert.Equal(4, Painted(grid, Color.blue));
        // The second click marks the end cell red and paints the four path points from (2, 2) to
        // (5, 2) magenta, 4 points × 4 vertices = 16.
        Click(5, 2);
        Assert.Equal(Color.red, grid.GetCell(5, 2).GetBox(0).UpRect.Color);
        Assert.Contains(GUI.Drawn, line => line.EndsWith("路径点:4"));
        Assert.Equal(16, Painted(grid, Color.magenta));

        // A third click clears the path and the end mark, and starts a new selection at (3, 3).
        Click(3, 3);
        Assert.Equal(0, Painted(grid, Color.magenta));
        Assert.Equal(Color.white, grid.GetCell(5, 2).GetBox(0).UpRect.Color);
        Assert.Equal(Color.blue, grid.GetCell(3, 3).GetBox(0).UpRect.Color);
        Assert.Equal(4, Painted(grid, Color.blue));
    }

    static PathGridMesh NewGrid(int length, int width)
    {
        var grid = Add<PathGridMesh>();
        grid.Length = length;
        grid.Width = width;
        grid.Size = 1;
        grid.InitializeCells();
        return grid;
    }

    static void Fill(PathGridMesh grid, int x, int z, int y, int height, bool available)
    {
        // Y is signed and the other coordinates are unsigned, so callers must keep x and z within
        // 0 to 255.
        grid.Fill(new GridData { X = (byte)x, Y = (sbyte)y, Z = (byte)z, Height = (byte)height, Color = Color.white, Available = available, MoveType = MoveType.Ground });
    }

    [Fact]
    public void FindWayGoesAroundAWallOfUnavailableBoxesByAShortestWay()
    {
        var grid = NewGrid(10, 10);
        // The wall fills x 5 for z 0 to 8, so the only gap is at z 9.
        for (int z = 0; z < 9; z++)
        {
            Fill(grid, 5, z, 0, 0, false);
        }
        var way = grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(9, 0, 0), false);
        // The shortest way goes 9 steps up, 9 steps across and 9 steps down, 27 steps in all,
        // which is 28 nodes including both ends.
        Assert.Equal(28, way.Count);
        Assert.Equal(new[] { 0, 0, 0 }, new[] { way[0].X, way[0].Y, way[0].Z });
        Assert.Equal(new[] { 9, 0, 0 }, new[] { way[27].X, way[27].Y, way[27].Z });
        Assert.DoesNotContain(way, n => n.X == 5 && n.Z < 9);
        for (int i = 1; i < way.Count; i++)
        {
            // Without the diagonal flag, each step changes exactly one of x or z by one.
            Assert.Equal(1, Math.Abs(way[i].X - way[i - 1].X) + Math.Abs(way[i].Z - way[i - 1].Z));
        }
    }

    [Fact]
    public void FindWayClimbsOneLevelButNotTwoAndGivesAnEmptyListWithoutAWay()
    {
        var grid = NewGrid(3, 1);
        // A box of height 2 in the middle cell blocks the way; lowering it to height 1 lets the
        // path of 3 nodes through.
        Fill(grid, 1, 0, 0, 2, true);
        Assert.Empty(grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(2, 0, 0), true));
        Fill(grid, 1, 0, 0, 1, true);
        Assert.Equal(3, grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(2, 0, 0), true).Count);
        Fill(grid, 2, 0, 1, 1, true);
        // The path climbs from level 0 to level 1 only on its last step; a target at level 5,
        // where nothing was filled, gives no way at all.
        var way = grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(2, 1, 0), true);
        Assert.Equal(new[] { 0, 0, 1 }, way.Select(n => n.Y));
        Assert.Empty(grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(2, 5, 0), true));
    }

    [Fact]
    public void FindWayStepsDiagonallyOnlyWithTheFlag()
    {
        var grid = NewGrid(2, 2);
        // Both of the shared neighbours are blocked, so only a diagonal step can join (0, 0) to
        // (1, 1), and the flag makes that step allowed.
        Fill(grid, 1, 0, 0, 0, false);
        Fill(grid, 0, 1, 0, 0, false);
        Assert.Empty(grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(1, 0, 1), false));
        Assert.Equal(2, grid.FindWay(new IntVector3(0, 0, 0), new IntVector3(1, 0, 1), true).Count);
    }
}
