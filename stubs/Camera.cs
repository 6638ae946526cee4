// Stand-in for Unity's Camera (UnityEngine): a perspective view with a 60° vertical field of view, taken from
// its transform, over the 1920x1080 screen. Render draws nothing, because there is no renderer.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float fieldOfView = 60f;

        // The first enabled camera on an active object.
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled);

        public RenderTexture targetTexture { get; set; }

        private static float tanHalfFov => MathF.Tan(fieldOfView / 2 * Mathf.Deg2Rad);

        private static float aspect => (float)Screen.width / Screen.height;

        private Vector3 right => transform.rotation * Vector3.right;

        // From the camera's position through the screen pixel (origin at the bottom left).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (pos.x / Screen.width * 2 - 1) * tanHalfFov * aspect;
            float y = (pos.y / Screen.height * 2 - 1) * tanHalfFov;
            return new Ray(transform.position, transform.forward + right * x + transform.up * y);
        }

        // Screen pixels, and in z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = position - transform.position;
            float x = Vector3.Dot(v, right), y = Vector3.Dot(v, transform.up), z = Vector3.Dot(v, transform.forward);
            return new Vector3((x / (z * tanHalfFov * aspect) + 1) / 2 * Screen.width, (y / (z * tanHalfFov) + 1) / 2 * Screen.height, z);
        }

        public void Render() { }
    }
}
