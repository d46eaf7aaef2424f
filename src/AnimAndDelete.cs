/*
 * Plays any attached Animation once and deactivates the object once more than LifeSeconds of frame
 * time has passed. Reset turns it back on at a new position with its timer and animation
 * restarted, so the same object can be shown again.
 */
using UnityEngine;

public class AnimAndDelete : MonoBehaviour
{
    public float LifeSeconds = 1f;
    public float paseed = 0f;
    void Start()
    {
        if (this.GetComponent<Animation>() != null)
        {
            this.GetComponent<Animation>().Play();
            this.GetComponent<Animation>().wrapMode = WrapMode.Once;
        }
    }

    // Update is called once per frame
    void Update()
    {
        paseed += Time.deltaTime;
        // The test is strictly greater-than, so with LifeSeconds 1 the object stays active until
        // the summed frame time passes 1.
        if (paseed > LifeSeconds)
        {
            this.gameObject.SetActive(false);
        }
    }

    public void Reset(Vector3 p)
    {
        this.gameObject.SetActive(true);
        gameObject.transform.position = p;
        // The old count is still above LifeSeconds, so without this reset the next Update would
        // deactivate the object at once.
        paseed = 0;
        if (this.GetComponent<Animation>() != null)
        {
            this.GetComponent<Animation>().Stop();
            this.GetComponent<Animation>().Play( PlayMode.StopAll);
        }
    }
}
