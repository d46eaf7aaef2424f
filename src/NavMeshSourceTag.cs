/*
 * Keeps static lists of mesh filters and box colliders and converts them into NavMeshBuildSource
 * entries for building a navmesh. Enabled instances register the first BoxCollider found in their
 * hierarchy and drop it when disabled. Collect rebuilds the caller's list, meshes first, and skips
 * destroyed or meshless entries. The execution order of -200 runs its OnEnable before scripts with
 * the default order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[DefaultExecutionOrder(-200)]
public class NavMeshSourceTag : MonoBehaviour
{
    public static List<MeshFilter> m_Meshes = new List<MeshFilter>();
    public static List<BoxCollider> m_BoxColliders = new List<BoxCollider>();

    void OnEnable()
    {
        var col = GetComponentInChildren<BoxCollider>();
        if (col != null)
        {
            m_BoxColliders.Add(col);
        }
    }

    void OnDisable()
    {
        // Passing true also finds inactive children, so a collider whose object is already
        // inactive still gets removed.
        var col = GetComponentInChildren<BoxCollider>(true);
        if (col != null)
        {
            m_BoxColliders.Remove(col);
        }
    }

    public static void Collect(ref List<NavMeshBuildSource> sources)
    {
        // Clearing first keeps repeated calls from piling up duplicates.
        sources.Clear();

        for (var i = 0; i < m_Meshes.Count; ++i)
        {
            var mf = m_Meshes[i];
            if (mf == null) continue;

            var m = mf.sharedMesh;
            if (m == null) continue;

            var s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Mesh;
            s.sourceObject = m;
            s.transform = mf.transform.localToWorldMatrix;
            s.area = 0;
            sources.Add(s);
        }

        for (var i = 0; i < m_BoxColliders.Count; ++i)
        {
            var c = m_BoxColliders[i];
            if (c == null) continue;

            var s = new NavMeshBuildSource();
            s.shape = NavMeshBuildSourceShape.Box;
            s.component = c;

            // The centre is moved to world space, and the scale is folded into size, so TRS uses
            // unit scale. Taking absolute values keeps the size positive: size (2,1,1) with
            // lossyScale (-3,1,2) gives (6,1,2).
            var center = c.transform.TransformPoint(c.center);
            var lossyScale = c.transform.lossyScale;
            Vector3 size = new Vector3(c.size.x * Mathf.Abs(lossyScale.x), c.size.y * Mathf.Abs(lossyScale.y), c.size.z * Mathf.Abs(lossyScale.z));

            s.transform = Matrix4x4.TRS(center, c.transform.rotation, Vector3.one);
            s.size = size;
            s.area = 0;
            sources.Add(s);
        }
    }
}
