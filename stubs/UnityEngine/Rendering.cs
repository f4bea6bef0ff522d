// Stand-in for the Unity engine (UnityEngine): renderers, sprites, materials, shaders and Graphics (values stored, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A part of a texture used as a 2D image.</summary>
    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is given relative to the rect (0..1).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
        };
    }

    /// <summary>Makes an object visible; the stand-in keeps its settings.</summary>
    public class Renderer : Component
    {
        Material shared;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get => shared; set => shared = value; }

        /// <summary>The world-space box the renderer covers (a point at the object for renderers with no sprite).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Whether an enabled camera's view overlaps the bounds.</summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy && Camera.Seen(bounds);
    }

    /// <summary>Draws a sprite, tinted by color.</summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Vector3 scale = transform.lossyScale;
                float ppu = sprite.pixelsPerUnit;
                var local = new Vector2((sprite.rect.width / 2 - sprite.pivot.x) / ppu, (sprite.rect.height / 2 - sprite.pivot.y) / ppu);
                var size = new Vector3(sprite.rect.width / ppu * System.Math.Abs(scale.x), sprite.rect.height / ppu * System.Math.Abs(scale.y), 0f);
                return new Bounds(transform.position + new Vector3(local.x * scale.x, local.y * scale.y, 0f), size);
            }
        }
    }

    /// <summary>3D text; only its settings are kept.</summary>
    public class TextMesh : Component
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }

    /// <summary>A shader, known by name.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();
        static readonly HashSet<string> GlobalKeywords = new HashSet<string>();

        Shader() { }

        /// <summary>The shader of that name (the same object each time).</summary>
        public static Shader Find(string name)
        {
            if (!Loaded.TryGetValue(name, out Shader s) || s == null) Loaded[name] = s = new Shader { name = name };
            return s;
        }

        public static void EnableKeyword(string keyword) => GlobalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => GlobalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => GlobalKeywords.Contains(keyword);
    }

    /// <summary>A shader with its property values, stored by name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => values[name] = value;

        public void EnableKeyword(string keyword) { }
    }

    public static class Graphics
    {
        /// <summary>Runs a shader over a texture in Unity; nothing is drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
