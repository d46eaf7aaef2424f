// Stand-in for Unity.Mathematics (preview package): float3 with the conversions, arithmetic and equality the ECS code uses.
using System;

namespace Unity.Mathematics
{
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Only + and - are defined; Unity's float3 also multiplies, divides and compares
        /// componentwise.
        /// </summary>
        public static float3 operator +(float3 a, float3 b)
        {
            return new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static float3 operator -(float3 a, float3 b)
        {
            return new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static implicit operator float3(UnityEngine.Vector3 v)
        {
            return new float3(v.x, v.y, v.z);
        }

        public static implicit operator UnityEngine.Vector3(float3 v)
        {
            return new UnityEngine.Vector3(v.x, v.y, v.z);
        }

        public bool Equals(float3 rhs)
        {
            return x == rhs.x && y == rhs.y && z == rhs.z;
        }
    }
}
