// Stand-in for 2D Toolkit's tk2dCamera: keeps its zoom settings; the Camera on the same object does the viewing (no rendering).
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    public float zoomFactor = 1f;
    /// <summary>Extra scale of the camera size that the map's zoom-in transition animates.</summary>
    public float m_cam_size_scale = 1f;

    /// <summary>The camera that screen points are taken through: the Camera on this object.</summary>
    public Camera ScreenCamera { get { return GetComponent<Camera>(); } }
}
