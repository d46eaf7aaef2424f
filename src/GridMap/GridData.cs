using UnityEngine;

namespace GridMap
{
    public enum MoveType
    {
        Ground
    }

    // What PathGridMesh.Fill puts in one cell: the box at level Y of cell X, Z.
    public class GridData
    {
        public byte X;
        public sbyte Y;
        public byte Z;
        public byte Height;
        public Color Color;
        public bool Available;
        public MoveType MoveType;
    }
}
