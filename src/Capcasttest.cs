/*
 * Each frame, in edit mode too, fits a capsule to this object's collider bounds and tests it: by
 * sweeping it (CapsuleCast) or by overlap only (CheckCapsule). Update stores the hit flag, end
 * points, radius and sweep in fields, and OnDrawGizmos reads them to draw the capsule red on a hit
 * and blue otherwise. The radius comes from the smallest dimension, and the capsule axis follows a
 * horizontal side.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Capcasttest : MonoBehaviour
{
    public Capcasttest.Mode mode;

    public Vector3 height = new Vector3(0f, 0f, 4f);

    public float radius = 1f;

    public float dist = 10f;

    /// <summary>
    /// Small pad that widens the radius in the flat case or lengthens the sweep in the other two
    /// cases.
    /// </summary>
    private float offSet = 0.001f;

    public Vector3 dir = Vector3.up;

    public Vector3 center = Vector3.zero;

    private bool ishit = false;

    private Vector3 start;
    
    private Vector3 end;


    private void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = this.transform.position;
        // Needs a Collider on this same object; its bounds are world-space and axis-aligned.
        Vector3 size = this.transform.GetComponent<Collider>().bounds.size;
        // Holds half the size, not a position, so pos minus it reaches the bounds' minimum corner
        // when the pivot sits at the bounds centre.
        center = new Vector3(size.x / 2, size.y / 2, size.z / 2);
        // Flat case, where height is the smallest side: size (4,1,6) gives radius 0.501, a capsule
        // 2.998 long along x at the near z edge, swept forward 4.998.
        if (size.y < size.x && size.y < size.z)
        {
            radius = size.y / 2 + offSet;
            start = pos + new Vector3( radius - center.x,0, radius-center.z);
            end = start + new Vector3(size.x - radius * 2, 0, 0);
            dir = Vector3.forward;
            dist = size.z - radius * 2;
        }
        else if (size.x > size.z)
        {
            radius = size.z / 2;
            start = pos + new Vector3(radius - center.x, radius - center.y, 0);
            end = start + new Vector3(size.x -  radius * 2, 0, 0);
            dir = Vector3.up;
            dist = size.y - radius * 2 + offSet;
        }
        else
        {
            // Here z is at least x, so the capsule lies along z and is swept upward.
            radius = size.x / 2;
            start = pos + new Vector3(0, radius - center.y, radius - center.z);
            end = start  + new Vector3(0, 0, size.z- radius * 2);
            dir = Vector3.up;
            dist = size.y - radius * 2 + offSet;
        }


        if (mode == Mode.CapsuleCast)
        {
            ishit = Physics.CapsuleCast(start, end, radius, dir, dist);
            Color c = Color.white;
            if (ishit)
            {
                c = Color.red;
                // The sweep lines are drawn only on a hit.
                Debug.DrawLine(start, start + dir * dist, c);
                Debug.DrawLine(end, end + dir * dist, c);
            }
        }
        else
        {
            ishit = Physics.CheckCapsule(start, end, radius);
        }
    }

    void OnDrawGizmos()
    {
        if (ishit)
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }

        Gizmos.DrawSphere(start, radius);
        Gizmos.DrawSphere(end, radius);
        // A small cube at the midpoint marks the middle of the capsule axis.
        Gizmos.DrawCube((start + end) * 0.5f, new Vector3(radius, radius, radius));
        if (mode == Mode.CapsuleCast)
        {
            // Wire spheres show where the end caps reach at the end of the sweep.
            Gizmos.DrawWireSphere(start + dir * dist, radius);
            Gizmos.DrawWireSphere(end + dir * dist, radius);
        }
    }

    public enum Mode
    {
        CapsuleCast,
        CheckCapsule,
    }
}
