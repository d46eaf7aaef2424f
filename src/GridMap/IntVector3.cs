using System;

namespace GridMap
{
    // A grid coordinate: x and z pick the cell, y the level of a box in it.
    public struct IntVector3 : IEquatable<IntVector3>
    {
        // The unset coordinate: it lies outside every map.
        public static readonly IntVector3 Default = new IntVector3(-1, -1, -1);
        public static readonly IntVector3 Zero = new IntVector3(0, 0, 0);

        public int x;
        public int y;
        public int z;

        public IntVector3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool Equals(IntVector3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object obj)
        {
            return obj is IntVector3 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }

        public static bool operator ==(IntVector3 a, IntVector3 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(IntVector3 a, IntVector3 b)
        {
            return !a.Equals(b);
        }
    }
}
