// Stand-in for UnityEngine.Physics and the colliders: raycasts against BoxCollider boxes and MeshCollider triangles, capsule cast and check against collider bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool any = false;
            foreach (Collider c in Colliders(layerMask))
            {
                if (c.Raycast(ray, out RaycastHit h, maxDistance) && (!any || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// Unity sweeps against each collider's real shape, but this tests against its axis-aligned
        /// world bounds and finds the closest approach by ternary search over a travel distance
        /// capped at 1e6.
        /// </summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                if (SegmentDistance(point1, point2, b) <= radius)
                {
                    continue;
                }
                float t = ArgMin(m => SegmentDistance(point1 + dir * m, point2 + dir * m, b), Math.Min(maxDistance, 1e6f), 80);
                if (SegmentDistance(point1 + dir * t, point2 + dir * t, b) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests against each collider's axis-aligned world bounds, not its shape as Unity does, so
        /// a rotated or mesh collider counts as hit wherever its bounding box comes within radius.
        /// </summary>
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider c in Colliders(layerMask))
            {
                if (SegmentDistance(start, end, c.bounds) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Object o in Engine.FindObjects(typeof(Collider)))
            {
                var c = (Collider)o;
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                {
                    yield return c;
                }
            }
        }

        // Where a function convex on [0, hi] is least, by ternary search.
        static float ArgMin(Func<float, float> f, float hi, int steps)
        {
            float lo = 0;
            for (int i = 0; i < steps; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) <= f(m2))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            return (lo + hi) / 2;
        }

        static float SegmentDistance(Vector3 a, Vector3 b, Bounds box)
        {
            return PointDistance(a + (b - a) * ArgMin(t => PointDistance(a + (b - a) * t, box), 1, 60), box);
        }

        static float PointDistance(Vector3 p, Bounds box)
        {
            return (box.ClosestPoint(p) - p).magnitude;
        }
    }

    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        internal virtual bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            return false;
        }

        internal Bounds WorldBounds(IEnumerable<Vector3> localPoints)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            bool first = true;
            var b = new Bounds();
            foreach (Vector3 p in localPoints)
            {
                Vector3 w = m.MultiplyPoint3x4(p);
                if (first)
                {
                    b = new Bounds(w, Vector3.zero);
                    first = false;
                }
                else
                {
                    b.Encapsulate(w);
                }
            }
            return b;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var corners = new List<Vector3>();
                for (int i = 0; i < 8; i++)
                {
                    corners.Add(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                }
                return WorldBounds(corners);
            }
        }

        internal override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = 0;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1;
                if (t1 > t2)
                {
                    float tmp = t1; t1 = t2; t2 = tmp;
                    s = 1;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    axis = i;
                    sign = s;
                }
                tFar = Math.Min(tFar, t2);
            }
            if (tNear > tFar || tNear < 0 || tNear > maxDistance)
            {
                return false;
            }
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            Vector3 wn = new Vector3(toLocal.m00 * n.x + toLocal.m10 * n.y + toLocal.m20 * n.z, toLocal.m01 * n.x + toLocal.m11 * n.y + toLocal.m21 * n.z, toLocal.m02 * n.x + toLocal.m12 * n.y + toLocal.m22 * n.z);
            hit = new RaycastHit { collider = this, distance = tNear, point = ray.GetPoint(tNear), normal = wn.normalized };
            return true;
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override void OnAdded()
        {
            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf != null)
            {
                sharedMesh = mf.sharedMesh;
            }
        }

        public override Bounds bounds
        {
            get { return sharedMesh == null || sharedMesh.vertices.Length == 0 ? base.bounds : WorldBounds(sharedMesh.vertices); }
        }

        internal override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            if (sharedMesh == null)
            {
                return false;
            }
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            bool any = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(v[tri[i]]), b = m.MultiplyPoint3x4(v[tri[i + 1]]), c = m.MultiplyPoint3x4(v[tri[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f)
                {
                    continue;
                }
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                // Triangles are hit from either side and the normal is flipped to face the ray;
                // Unity by default ignores back faces of mesh colliders.
                if (u < 0 || w < 0 || u + w > 1 || t < 0 || t > maxDistance || (any && t >= hit.distance))
                {
                    continue;
                }
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                hit = new RaycastHit { collider = this, distance = t, point = ray.GetPoint(t), normal = Vector3.Dot(n, ray.direction) > 0 ? -n : n, triangleIndex = i / 3 };
                any = true;
            }
            return any;
        }
    }
}
