// Stands in for Unity's drawing components: Camera, Canvas, CanvasGroup, Renderer, SpriteRenderer, MeshRenderer,
// TrailRenderer, TextMesh and RectTransformUtility. No renderer exists: they hold the values the code sets, and the
// camera projects points with its position, orthographic size or field of view (no rotation).
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;

        // Viewport: (0,0) bottom left to (1,1) top right, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float halfH = orthographic ? orthographicSize : Math.Abs(d.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfH == 0f) return new Vector3(0.5f, 0.5f, d.z);
            return new Vector3(0.5f + d.x / (2f * halfH * aspect), 0.5f + d.y / (2f * halfH), d.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographic ? orthographicSize : Math.Abs(position.z) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return transform.position + new Vector3((position.x - 0.5f) * 2f * halfH * aspect, (position.y - 0.5f) * 2f * halfH, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
            return new Ray(transform.position, ViewportToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Renderer : Component
    {
        Material mat;
        MaterialPropertyBlock block;
        public Material material => mat ?? (mat = new Material((Shader)null));
        /// <summary>
        /// Only the colors dictionary is copied in either direction in this stub, while Unity's
        /// property blocks also carry floats, vectors and textures.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (block != null) foreach (var c in block.colors) properties.colors[c.Key] = c.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            if (properties != null) foreach (var c in properties.colors) block.colors[c.Key] = c.Value;
        }
    }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Clear removes every point of the trail;
        /// no trail points are ever recorded here.
        /// </summary>
        public void Clear() { }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public float offsetZ { get; set; }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        /// <summary>
        /// Always reports true in this stub, unlike Unity, which returns false when the screen
        /// point's ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint
                : cam.ViewportToWorldPoint(new Vector3(screenPoint.x / Screen.width, screenPoint.y / Screen.height, rect.position.z - cam.transform.position.z));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
