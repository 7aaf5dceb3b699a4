// Stand-in for NGUI's UICamera: the current touch and the delivery of UI events (OnPress, OnClick, ...) to objects by SendMessage.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public GameObject current;
        public GameObject pressed;
    }

    static readonly List<UICamera> list = new List<UICamera>();

    // The touch being handled (the last one, once its events are delivered).
    public static MouseOrTouch currentTouch;
    public static MouseOrTouch last_event;

    // The camera that draws the UI: the first enabled UICamera's, else the main camera.
    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera c in list)
                if (c.enabled && c.gameObject.activeInHierarchy && c.GetComponent<Camera>() != null) return c.GetComponent<Camera>();
            return Camera.main;
        }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    // Delivers the UI event funcName (with its argument, if any) to the components of go.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
