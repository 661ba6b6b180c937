// Stand-in for UnityEngine (engine not on this machine): Camera with real projection math (renders nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                {
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c.isActiveAndEnabled)
                    {
                        list.Add(c);
                    }
                }
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        /// <summary>
        /// Read-only and always derived from the pixel size here; Unity also lets a script set
        /// aspect, which then holds until ResetAspect.
        /// </summary>
        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        /// <summary>
        /// Always rebuilt from the fields, with no setter for a custom matrix as Unity has.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float w = orthographicSize * aspect;
                    return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            Rect r = pixelRect;
            return new Vector3(r.x + (clip.x / w + 1f) * 0.5f * r.width, r.y + (clip.y / w + 1f) * 0.5f * r.height, -view.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float nx = r.width > 0f ? (position.x - r.x) / r.width * 2f - 1f : 0f;
            float ny = r.height > 0f ? (position.y - r.y) / r.height * 2f - 1f : 0f;
            Matrix4x4 p = projectionMatrix;
            float vz = -position.z;
            float w = p.m32 * vz + p.m33;
            Vector4 clip = new Vector4(nx * w, ny * w, p.m22 * vz + p.m23, w);
            Vector4 view = p.inverse * clip;
            return cameraToWorldMatrix.MultiplyPoint3x4(new Vector3(view.x, view.y, vz));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        internal bool InFrustum(Bounds b)
        {
            Matrix4x4 m = projectionMatrix * worldToCameraMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] planes = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            Vector3 c = b.center, e = b.extents;
            foreach (Vector4 pl in planes)
            {
                float dist = pl.x * c.x + pl.y * c.y + pl.z * c.z + pl.w;
                float radius = Mathf.Abs(pl.x) * e.x + Mathf.Abs(pl.y) * e.y + Mathf.Abs(pl.z) * e.z;
                if (dist + radius < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
