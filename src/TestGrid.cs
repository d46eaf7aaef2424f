/*
 * Test scene for a path grid. Start adds a PathGridMesh to this object, sizes it, fills it with
 * fixed and random blocks of cells and builds its mesh. In Update, the first click picks a start
 * cell (painted blue) and the second an end cell (painted red), after which FindWay runs, the path
 * is painted magenta, and OnGUI shows the time taken and node count. The next click restores the
 * start and end colors and begins a new pick, and IntVector3.Default marks a coordinate that has
 * not been picked yet.
 */
using System.Collections.Generic;
using UnityEngine;
using GridMap;
using System;

public class TestGrid : MonoBehaviour
{
    PathGridMesh grid;
    Color oldStartColor;
    Color oldEndColor;
    GameObject targetObject;
    public byte length = 100;
    public byte width = 100;
    public byte highland = 10;
    public float size = 0.25f;
    IntVector3 startCoordinate = IntVector3.Default;
    IntVector3 endCoordinate = IntVector3.Default;
    private string InfoString = "";
    /// <summary>
    /// False while a found path is on screen, so the next click resets start and end first.
    /// </summary>
    private bool reseted = true;

    // Use this for initialization
    void Start()
    {
        grid = gameObject.AddComponent<PathGridMesh>();

        grid.Length = length;
        grid.Width = width;
        grid.Size = size;
        grid.SetSelectSize(1, 1, 1);
        grid.BlockSizeSqrt = 10;
        // Integer division, so the default 100 divided by 10 gives 10 blocks per side.
        grid.BlockLengthSize = length / grid.BlockSizeSqrt;
        grid.BlockWidthSize = width / grid.BlockSizeSqrt;
        grid.InitializeCells();
        TestInitializeData();
        grid.RebuildMesh();
        grid.CurrentCamera = Camera.main;
        grid.layerMask = 1 << gameObject.layer;

        targetObject = new GameObject();
    }

    private void TestInitializeData()
    {
        var datas = new List<GridData>();
        var color = new Color32(64, 64, 64, 255);
        // Arguments are length along x, width along z, start x, y, start z, height, color and
        // whether the cells are available. This call fills x = 7, z = 0 to 6 at height 2.
        AddCellSets(datas, 1, 7, 7, 0, 0, 2, color, true);
        AddCellSets(datas, 7, 1, 0, 0, 7, 2, color, true);
        AddCellSets(datas, 1, 1, 6, 0, 6, 1, color, true);
        AddCellSets(datas, 10, 10, (byte)(length - 10), 0, 0, 1, color, false);
        AddCellSets(datas, 10, 7, 0, 0, (byte)(width - 7), 1, color, false);
        AddCellSets(datas, 2, 15, 7, 3, 8, 1, color, true);
        AddCellSets(datas, 15, 2, 7, 2, 8, 1, color, true);
        AddCellSets(datas, 4, 4, 7, 0, 22, 1, color, true);
        for (int i = 0; i < highland; i++)
        {
            // The integer Range excludes its max, so sizes run 2 to 5 and x and z stay at least
            // five cells from the far edge. y runs 0 to 7 and height stays below 10 - y, for
            // example 0 to 2 when y is 7.
            var w = (byte)UnityEngine.Random.Range(2, 6);
            var l = (byte)UnityEngine.Random.Range(2, 6);
            var x = (byte)UnityEngine.Random.Range(0, grid.Length - 5);
            var z = (byte)UnityEngine.Random.Range(0, grid.Width - 5);
            var y = (sbyte)UnityEngine.Random.Range(0, 8);
            var h = (byte)UnityEngine.Random.Range(0, 10 - y);
            AddCellSets(datas, l, w, x, y, z, h, color, false);
        }
        foreach (var set in datas)
        {
            // Cells past the grid's length or width are skipped rather than filled.
            if (set.X < length && set.Z < width)
            {
                grid.Fill(set);
            }
        }

        grid.RegenerateMesh();
    }

    private void AddCellSets(List<GridData> sets, byte l, byte w, byte x, sbyte y, byte z, byte h, Color c, bool available)
    {
        for (int i = 0; i < l; i++)
        {
            for (int j = 0; j < w; j++)
            {
                sets.Add(NewCellSet((byte)(x + i), y, (byte)(z + j), h, c, available));
            }
        }
    }

    private GridData NewCellSet(byte x, sbyte y, byte z, byte h, Color c, bool available)
    {
        return new GridData()
        {
            X = x,
            Y = y,
            Z = z,
            Height = h,
            Color = c,
            Available = available,
            MoveType = MoveType.Ground
        };
    }

    private void OnGUI()
    {
        GUI.color = Color.red;
        // Shows InfoString in red, centered near the top of the screen.
        GUI.Label(new Rect(Screen.width / 2 - 250, 30, 500, 20), InfoString);
        GUI.Button(new Rect(Screen.width / 2 - 30, Screen.height - 30, 60, 30), "寻路");
    }

    void TestFindWay()
    {
        // Timing measures wall-clock DateTime.Now around the single FindWay call.
        var beforeFind = DateTime.Now;
        var nodeWays = grid.FindWay(startCoordinate, endCoordinate, true);
        InfoString = "耗时 " + (DateTime.Now - beforeFind).TotalMilliseconds + " 毫秒 路径点:" + nodeWays.Count;
        foreach (var node in nodeWays)
        {
            grid.SetSelectColor(new IntVector3(node.X, node.Y, node.Z), 1, 1, Color.magenta, false);
        }
        reseted = false;
    }

    void ResetStartEnd()
    {
        grid.SetSelectColor(startCoordinate, 1, 1, oldStartColor, true);
        grid.SetSelectColor(endCoordinate, 1, 1, oldEndColor, true);
        grid.RebuildMesh();
        startCoordinate = IntVector3.Default;
        endCoordinate = IntVector3.Default;
        reseted = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A click off any cell, or at a height with no box, does nothing.
            var c = grid.SelectedCoordinate;
            var cell = grid.GetCell(c.x, c.z);
            if (cell == null) return;
            var box = cell.GetBox(c.y);
            if (box == null) return;
            if (!reseted)
            {
                ResetStartEnd();
            }
            if (startCoordinate == IntVector3.Default)
            {

                // Resets colors over the whole grid from the origin before the new start is
                // painted.
                grid.ResetColor(IntVector3.Zero, grid.Length, grid.Width);
                startCoordinate = grid.SelectedCoordinate;
                var startbox = grid.GetCell(startCoordinate.x, startCoordinate.z).GetBox(startCoordinate.y);
                // Saves the box's top color so ResetStartEnd can restore it.
                oldStartColor = (startbox as GridBox).UpRect.Color;
                grid.SetSelectColor(startCoordinate, 1, 1, Color.blue, true);
                grid.RebuildMesh();
            }
            else if (endCoordinate == IntVector3.Default)
            {
                endCoordinate = grid.SelectedCoordinate;
                var endbox = grid.GetCell(endCoordinate.x, endCoordinate.z).GetBox(endCoordinate.y);
                oldEndColor = (endbox as GridBox).UpRect.Color;
                grid.SetSelectColor(endCoordinate, 1, 1, Color.red, true);
                grid.RebuildMesh();
                // Moves the marker object to the end cell's position before searching.
                targetObject.transform.position = grid.GetCell(endCoordinate.x, endCoordinate.z).Position;
                TestFindWay();
            }
        }
    }
}
