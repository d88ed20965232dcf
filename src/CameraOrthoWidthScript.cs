using UnityEngine;

/// <summary>
/// Keeps the table the same size relative to screen height: 13 units at 700 px, 26 at 1400 px.
/// </summary>
public class CameraOrthoWidthScript : MonoBehaviour
{
    // Simple script to fix the camera ortho width, so the table is always seen the same way, based on 
    // a 700 pixel high screen / 13 orthographic camera
    public void Update()
    {
        GetComponent<Camera>().orthographicSize = 13f * Screen.height / 700f;
    }
}
