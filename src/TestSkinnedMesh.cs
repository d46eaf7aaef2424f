using UnityEngine;

/// <summary>
/// Looks up the SkinnedMeshRenderer on the same GameObject at start; the result is null if none is
/// attached.
/// </summary>
public class TestSkinnedMesh : MonoBehaviour
{
    SkinnedMeshRenderer smr;

    // Use this for initialization
    void Start()
    {
        smr = gameObject.GetComponent<SkinnedMeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
