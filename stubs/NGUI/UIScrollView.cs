// Stand-in for NGUI's UIScrollView: its content position can be reset; nothing drags it, so momentum stays zero.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public Vector3 currentMomentum = Vector3.zero;
    Vector3 mStartPosition;

    void Awake() { mStartPosition = transform.localPosition; }

    // Back to the position the view started at (the top of its list).
    public void ResetPosition()
    {
        transform.localPosition = mStartPosition;
        currentMomentum = Vector3.zero;
    }

    // A press stops the scrolling; releasing leaves the content where it is.
    public void Press(bool pressed) { if (pressed) currentMomentum = Vector3.zero; }
}
