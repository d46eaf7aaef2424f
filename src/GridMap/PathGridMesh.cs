/*
 * Holds a Length by Width grid of cells, each with boxes stacked at integer levels, and draws them
 * as one vertex-coloured mesh with a collider for each square block of cells. InitializeCells
 * gives every cell a flat white box at level 0, Fill adds or updates boxes, and RegenerateMesh
 * creates the block objects and calls RebuildMesh to draw a top quad for each box plus four side
 * quads for boxes with height. Every quad records its box in the block's Quads list. That list
 * lets a raycast hit be turned back into a box coordinate and lets PaintTop recolour a top in
 * place. FindWay runs A* over the boxes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GridMap
{
    // Cells of stacked boxes, drawn as one mesh per block of cells, with A* path finding over the boxes.
    public class PathGridMesh : MonoBehaviour
    {
        public int Length;
        public int Width;
        /// <summary>
        /// Edge of a cell and height of one level, in local units.
        /// </summary>
        public float Size;
        /// <summary>
        /// Cells along each side of a block, so a block covers BlockSizeSqrt squared cells.
        /// </summary>
        public int BlockSizeSqrt;
        /// <summary>
        /// Blocks along x and z. Multiplied by BlockSizeSqrt they must not exceed Length and Width,
        /// or RebuildMesh indexes past cells; cells beyond the blocks are not drawn.
        /// </summary>
        public int BlockLengthSize;
        public int BlockWidthSize;
        public Camera CurrentCamera;
        public int layerMask;
        public IntVector3 SelectSize;

        GridCell[,] cells;
        Block[,] blocks = new Block[0, 0];

        class Block
        {
            public GameObject Object;
            public Mesh Mesh;
            public MeshCollider Collider;
            /// <summary>
            /// Copy of the mesh's vertex colours, so PaintTop can change four entries and reassign
            /// the array.
            /// </summary>
            public Color[] Colors;
            /// <summary>
            /// Quads[i] is the box drawn by quad i, whose vertices are 4i to 4i + 3.
            /// </summary>
            public List<GridBox> Quads = new List<GridBox>();
        }

        public void SetSelectSize(int x, int y, int z)
        {
            SelectSize = new IntVector3(x, y, z);
        }

        public void InitializeCells()
        {
            cells = new GridCell[Length, Width];
            for (int x = 0; x < Length; x++)
            {
                for (int z = 0; z < Width; z++)
                {
                    var cell = new GridCell();
                    cell.Position = transform.position + new Vector3((x + 0.5f) * Size, 0, (z + 0.5f) * Size);
                    cell.Boxes.Add(new GridBox()
                    {
                        X = x,
                        Z = z,
                        Color = Color.white,
                        UpRect = new BoxRect() { Color = Color.white },
                        Available = true,
                        MoveType = MoveType.Ground
                    });
                    cells[x, z] = cell;
                }
            }
        }

        public void Fill(GridData data)
        {
            // No bounds check: InitializeCells must have run, and X and Z must be inside the grid;
            // Y may be negative.
            var cell = cells[data.X, data.Z];
            var box = cell.GetBox(data.Y);
            // A box is keyed by its cell and bottom level, so a second Fill with the same X, Y, Z
            // overwrites it.
            if (box == null)
            {
                box = new GridBox() { X = data.X, Y = data.Y, Z = data.Z };
                cell.Boxes.Add(box);
            }
            box.Height = data.Height;
            box.Color = data.Color;
            // This also overwrites any selection colour stored in UpRect; none of these values are
            // drawn until RebuildMesh.
            box.UpRect.Color = data.Color;
            box.Available = data.Available;
            box.MoveType = data.MoveType;
        }

        public GridCell GetCell(int x, int z)
        {
            if (cells == null || x < 0 || z < 0 || x >= Length || z >= Width)
            {
                return null;
            }
            return cells[x, z];
        }

        public void RegenerateMesh()
        {
            foreach (var old in blocks)
            {
                Destroy(old.Object);
            }
            blocks = new Block[BlockLengthSize, BlockWidthSize];
            for (int bx = 0; bx < BlockLengthSize; bx++)
            {
                for (int bz = 0; bz < BlockWidthSize; bz++)
                {
                    var block = new Block();
                    block.Object = new GameObject("Block " + bx + "_" + bz);
                    // Same layer as this object, so the layerMask raycast in SelectedCoordinate
                    // can hit the block colliders.
                    block.Object.layer = gameObject.layer;
                    block.Object.transform.SetParent(transform, false);
                    block.Mesh = new Mesh();
                    block.Object.AddComponent<MeshFilter>().sharedMesh = block.Mesh;
                    block.Collider = block.Object.AddComponent<MeshCollider>();
                    blocks[bx, bz] = block;
                }
            }
            RebuildMesh();
        }

        public void RebuildMesh()
        {
            for (int bx = 0; bx < blocks.GetLength(0); bx++)
            {
                for (int bz = 0; bz < blocks.GetLength(1); bz++)
                {
                    var block = blocks[bx, bz];
                    var vertices = new List<Vector3>();
                    var colors = new List<Color>();
                    block.Quads.Clear();
                    for (int x = bx * BlockSizeSqrt; x < (bx + 1) * BlockSizeSqrt; x++)
                    {
                        for (int z = bz * BlockSizeSqrt; z < (bz + 1) * BlockSizeSqrt; z++)
                        {
                            foreach (var box in cells[x, z].Boxes)
                            {
                                AddBox(block, box, vertices, colors);
                            }
                        }
                    }
                    // Quad q uses vertices 4q to 4q + 3 and is split into triangles (a, b, c) and
                    // (a, c, d), so triangle t belongs to quad t / 2.
                    var triangles = new int[block.Quads.Count * 6];
                    for (int q = 0; q < block.Quads.Count; q++)
                    {
                        triangles[q * 6] = q * 4;
                        triangles[q * 6 + 1] = q * 4 + 1;
                        triangles[q * 6 + 2] = q * 4 + 2;
                        triangles[q * 6 + 3] = q * 4;
                        triangles[q * 6 + 4] = q * 4 + 2;
                        triangles[q * 6 + 5] = q * 4 + 3;
                    }
                    block.Colors = colors.ToArray();
                    block.Mesh.Clear();
                    block.Mesh.vertices = vertices.ToArray();
                    block.Mesh.colors = block.Colors;
                    block.Mesh.triangles = triangles;
                    block.Collider.sharedMesh = block.Mesh;
                }
            }
        }

        void AddBox(Block block, GridBox box, List<Vector3> vertices, List<Color> colors)
        {
            // Corners in local units; e.g. X = 2 with Size 1.5 spans 3 to 4.5 on x, and the top
            // sits at (Y + Height) * Size.
            float x0 = box.X * Size, x1 = x0 + Size, z0 = box.Z * Size, z1 = z0 + Size;
            float top = box.Top * Size, bottom = box.Y * Size;
            // Recorded before the top quad, which is always added first, so the top's four
            // vertices start here.
            box.TopVertex = vertices.Count;
            AddQuad(block, box, vertices, colors, box.UpRect.Color,
                new Vector3(x0, top, z0), new Vector3(x0, top, z1), new Vector3(x1, top, z1), new Vector3(x1, top, z0));
            var xs = new[] { x0, x1, x1, x0 };
            var zs = new[] { z0, z0, z1, z1 };
            for (int i = 0; box.Height != 0 && i < 4; i++)
            {
                // j wraps from 3 to 0, so the fourth side closes the ring back at (x0, z0); a box
                // of Height 0 gets no sides.
                int j = (i + 1) % 4;
                AddQuad(block, box, vertices, colors, box.Color,
                    new Vector3(xs[i], bottom, zs[i]), new Vector3(xs[i], top, zs[i]), new Vector3(xs[j], top, zs[j]), new Vector3(xs[j], bottom, zs[j]));
            }
        }

        void AddQuad(Block block, GridBox box, List<Vector3> vertices, List<Color> colors, Color color,
            Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            vertices.Add(a);
            vertices.Add(b);
            vertices.Add(c);
            vertices.Add(d);
            for (int i = 0; i < 4; i++)
            {
                colors.Add(color);
            }
            block.Quads.Add(box);
        }

        // The box under the mouse, or Default.
        public IntVector3 SelectedCoordinate
        {
            get
            {
                var ray = CurrentCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
                {
                    foreach (var block in blocks)
                    {
                        if (block.Collider == hit.collider)
                        {
                            // A side face maps to the same box, so clicking a wall selects the box
                            // it belongs to; the returned y is the box's bottom level, as GetBox
                            // expects.
                            var box = block.Quads[hit.triangleIndex / 2];
                            return new IntVector3(box.X, box.Y, box.Z);
                        }
                    }
                }
                return IntVector3.Default;
            }
        }

        // With rebuild the colour shows at the next RebuildMesh; without it only the drawn mesh changes, at once.
        public void SetSelectColor(IntVector3 coordinate, int length, int width, Color color, bool rebuild)
        {
            // Covers length by width cells from coordinate.x, coordinate.z upward, touching only
            // the box at level coordinate.y; missing cells or boxes are skipped.
            for (int x = coordinate.x; x < coordinate.x + length; x++)
            {
                for (int z = coordinate.z; z < coordinate.z + width; z++)
                {
                    var cell = GetCell(x, z);
                    var box = cell == null ? null : cell.GetBox(coordinate.y);
                    if (box == null)
                    {
                        continue;
                    }
                    if (rebuild)
                    {
                        box.UpRect.Color = color;
                    }
                    else
                    {
                        // UpRect is left unchanged, so the next RebuildMesh draws the old top
                        // colour again.
                        PaintTop(box, color);
                    }
                }
            }
        }

        public void ResetColor(IntVector3 from, int length, int width)
        {
            for (int x = from.x; x < from.x + length; x++)
            {
                for (int z = from.z; z < from.z + width; z++)
                {
                    var cell = GetCell(x, z);
                    if (cell == null)
                    {
                        continue;
                    }
                    // Every box of each cell is reset, whatever its level; from.y is not used.
                    foreach (var box in cell.Boxes)
                    {
                        // Both the stored and the drawn top colour go back to Color, undoing
                        // either mode of SetSelectColor.
                        box.UpRect.Color = box.Color;
                        PaintTop(box, box.Color);
                    }
                }
            }
        }

        void PaintTop(GridBox box, Color color)
        {
            // The block follows from the cell; with BlockSizeSqrt 8, X = 19 falls in block 2.
            int bx = box.X / BlockSizeSqrt, bz = box.Z / BlockSizeSqrt;
            if (box.TopVertex < 0 || bx >= blocks.GetLength(0) || bz >= blocks.GetLength(1))
            {
                return;
            }
            var block = blocks[bx, bz];
            for (int i = 0; i < 4; i++)
            {
                block.Colors[box.TopVertex + i] = color;
            }
            block.Mesh.colors = block.Colors;
        }

        // A step goes to an Available box of a neighbouring cell whose top is at most one level off; empty when no way.
        public List<NodeBox> FindWay(IntVector3 start, IntVector3 end, bool diagonal)
        {
            var way = new List<NodeBox>();
            var startCell = GetCell(start.x, start.z);
            var endCell = GetCell(end.x, end.z);
            var startBox = startCell == null ? null : startCell.GetBox(start.y);
            var endBox = endCell == null ? null : endCell.GetBox(end.y);
            if (startBox == null || endBox == null)
            {
                return way;
            }
            // Best known cost from the start for each box, where a straight step costs 10 and a
            // diagonal one 14.
            var cost = new Dictionary<GridBox, int>() { { startBox, 0 } };
            var cameFrom = new Dictionary<GridBox, GridBox>();
            // The queue cannot lower a priority, so a box may be queued several times; later
            // copies are dropped by the closed check.
            var closed = new HashSet<GridBox>();
            var open = new PriorityQueue<GridBox, int>();
            open.Enqueue(startBox, Estimate(startBox, endBox, diagonal));
            GridBox current;
            while (open.TryDequeue(out current, out _))
            {
                // The goal is tested when it is dequeued, not when it is first reached, so a
                // cheaper route found in the meantime still wins; a start equal to the end yields
                // a one-box way.
                if (current == endBox)
                {
                    while (current != null)
                    {
                        way.Insert(0, current);
                        // The start has no cameFrom entry, so TryGetValue sets current to null and
                        // ends the walk; Insert(0) leaves the list in start-to-end order.
                        cameFrom.TryGetValue(current, out current);
                    }
                    return way;
                }
                if (!closed.Add(current))
                {
                    continue;
                }
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        bool slant = dx != 0 && dz != 0;
                        var cell = GetCell(current.X + dx, current.Z + dz);
                        if ((dx == 0 && dz == 0) || (slant && !diagonal) || cell == null)
                        {
                            continue;
                        }
                        foreach (var next in cell.Boxes)
                        {
                            int g = cost[current] + (slant ? 14 : 10);
                            int old;
                            // E.g. from a top at level 2, a box with top 4 is skipped; the start
                            // box itself need not be Available.
                            if (!next.Available || Math.Abs(next.Top - current.Top) > 1 || closed.Contains(next)
                                || (cost.TryGetValue(next, out old) && old <= g))
                            {
                                continue;
                            }
                            cost[next] = g;
                            cameFrom[next] = current;
                            open.Enqueue(next, g + Estimate(next, endBox, diagonal));
                        }
                    }
                }
            }
            return way;
        }

        static int Estimate(GridBox from, GridBox to, bool diagonal)
        {
            int dx = Math.Abs(from.X - to.X), dz = Math.Abs(from.Z - to.Z);
            // Octile distance when diagonal: dx 3, dz 1 gives 40 - 6 = 34, one diagonal plus two
            // straight steps; otherwise 10 per straight step.
            return diagonal ? 10 * (dx + dz) - 6 * Math.Min(dx, dz) : 10 * (dx + dz);
        }
    }
}
