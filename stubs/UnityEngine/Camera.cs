// Stand-in for the Unity engine (UnityEngine): Camera (settings and screen/world conversions; rendering only clears the target).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    /// <summary>A view of the scene looking along +z (camera rotation is not applied).</summary>
    public class Camera : Behaviour
    {
        float? aspectValue;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public RenderTexture targetTexture { get; set; }
        /// <summary>Viewport rect, normalised to the screen.</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;

        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        /// <summary>Width over height, of the pixel rect unless set.</summary>
        public float aspect { get => aspectValue ?? (float)pixelWidth / pixelHeight; set => aspectValue = value; }

        /// <summary>Renders nothing: a camera that clears fills its target with the background colour.</summary>
        public void Render()
        {
            if (targetTexture != null && clearFlags != CameraClearFlags.Depth && clearFlags != CameraClearFlags.Nothing)
                Array.Fill(targetTexture.pixels, backgroundColor);
        }

        public void CopyFrom(Camera other)
        {
            targetTexture = other.targetTexture;
            rect = other.rect;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            fieldOfView = other.fieldOfView;
            aspectValue = other.aspectValue;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>Half the view's height at the given distance in front of the camera.</summary>
        float HalfHeight(float distance) => orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360);

        /// <summary>The world point under a screen pixel, position.z units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (position.x / pixelWidth * 2 - 1) * h * aspect, eye.y + (position.y / pixelHeight * 2 - 1) * h, eye.z + position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, 0.3f));
            return new Ray(near, orthographic ? new Vector3(0, 0, 1) : near - transform.position);
        }

        /// <summary>Whether the bounds overlap the view of any enabled camera.</summary>
        internal static bool Seen(Bounds b) => FindObjectsOfType<Camera>().Any(c =>
        {
            if (!c.enabled) return false;
            Vector3 eye = c.transform.position;
            float distance = b.center.z - eye.z;
            if (!c.orthographic && distance <= 0) return false;
            float h = c.HalfHeight(distance), w = h * c.aspect;
            return Math.Abs(b.center.x - eye.x) <= w + b.extents.x && Math.Abs(b.center.y - eye.y) <= h + b.extents.y;
        });
    }
}
