/*
 * Adds a MeshCollider to every descendant of this object at Start, walking the hierarchy
 * depth-first by recursion.
 */
using UnityEngine;

public class CreateMeshColider : MonoBehaviour
{
    void Start()
    {
        SetChildColider(this.transform);
    }

    public void SetChildColider(Transform tf)
    {
        int num=tf.childCount;
        for (int i = 0; i < num; i++)
        {
            Transform tfSon = tf.GetChild(i);
            // A new collider is added even if the child already has one.
            tfSon.gameObject.AddComponent<MeshCollider>();
            if (tfSon.transform.childCount>0)
            {
                SetChildColider(tfSon.transform);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
