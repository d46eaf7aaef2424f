using System.Collections.Generic;
using UnityEngine;

namespace GridMap
{
    // A node of a path: the box at level Y of cell X, Z.
    public class NodeBox
    {
        public int X;
        public int Y;
        public int Z;
    }

    // A face of a box as drawn.
    public class BoxRect
    {
        public Color Color;
    }

    // A box of a cell, from level Y up to level Y + Height. Color is the filled colour, UpRect.Color the colour its
    // top is drawn with.
    public class GridBox : NodeBox
    {
        public byte Height;
        public Color Color;
        public bool Available;
        public MoveType MoveType;
        public BoxRect UpRect = new BoxRect();
        // The first vertex of the top in its block's mesh, -1 until a mesh holds it.
        internal int TopVertex = -1;

        public int Top
        {
            get { return Y + Height; }
        }
    }

    // A cell of the grid and the boxes stacked in it.
    public class GridCell
    {
        public Vector3 Position;
        public List<GridBox> Boxes = new List<GridBox>();

        public GridBox GetBox(int y)
        {
            foreach (var box in Boxes)
            {
                if (box.Y == y)
                {
                    return box;
                }
            }
            return null;
        }
    }
}
