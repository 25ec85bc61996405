// Stand-in for Unity's Camera: a perspective camera at its transform's position, looking along its
// forward with its up, covering the whole screen (pixels from the bottom-left corner).
using System;

namespace UnityEngine {
    public enum TransparencySortMode { Default, Perspective, Orthographic }

    public class Camera : Behaviour {
        public float fieldOfView = 60f; // vertical, degrees
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public int cullingMask = -1;
        public TransparencySortMode transparencySortMode;
        public float aspect => (float)Screen.width / Screen.height;

        float TanHalfFov => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // v.x, v.y in 0..1 across the view; v.z = distance along forward from the camera.
        public Vector3 ViewportToWorldPoint(Vector3 v) {
            float h = v.z * TanHalfFov, w = h * aspect;
            Vector3 local = new Vector3((2f * v.x - 1f) * w, (2f * v.y - 1f) * h, v.z);
            return transform.position + transform.rotation * local;
        }

        // z of the result = depth along forward.
        public Vector3 WorldToViewportPoint(Vector3 p) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = local.z * TanHalfFov, w = h * aspect;
            return new Vector3((local.x / w + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

        // From the near plane point under the given position, away from the camera.
        public Ray ViewportPointToRay(Vector3 v) {
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
    }
}
