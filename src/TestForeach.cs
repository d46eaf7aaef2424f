using UnityEngine;

public class TestForeach : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Logs the name of each Renderer on this object and its children, skipping null entries.
        foreach (Renderer r in transform.GetEnumeratorComponentsInSelfChildren<Renderer>())
        {
            if (r != null)
            {
                Debug.Log(r.name);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
