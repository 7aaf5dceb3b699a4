// Stand-in for UnityEngine.Camera: a real perspective/orthographic projection from the camera's transform onto the Screen (1280x720); nothing is drawn.
using System;

namespace UnityEngine
{
    public sealed partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get { foreach (var c in EngineLoop.Components<Camera>()) if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c; return null; }
        }

        // Half extents of the view at distance z along the camera's forward.
        float HalfHeight(float z) { return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0); }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Rot.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(local.z), hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * hw), 0.5f + local.y / (2f * hh), local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z), hw = hh * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float vx = position.x / Screen.width, vy = position.y / Screen.height;
            Vector3 near = ViewportToWorldPoint(new Vector3(vx, vy, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : ViewportToWorldPoint(new Vector3(vx, vy, 1f)) - transform.position;
            return new Ray(near, dir);
        }
    }
}
