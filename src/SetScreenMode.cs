using UnityEngine;

/// <summary>
/// Runs the client in a window.
/// </summary>
public class SetScreenMode : MonoBehaviour
{
    private void Start()
    {
        Screen.fullScreen = false;
    }
}
