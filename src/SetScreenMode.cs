using UnityEngine;

// Runs the client in a window.
public class SetScreenMode : MonoBehaviour
{
    private void Start()
    {
        Screen.fullScreen = false;
    }
}
