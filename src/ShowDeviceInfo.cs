using UnityEngine;

// Shows the device and graphics device names in a label.
public class ShowDeviceInfo : MonoBehaviour
{
    private void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 600, 20), SystemInfo.deviceModel + " " + SystemInfo.graphicsDeviceName);
    }
}
