/*
 * Outlines highlighted UI by rendering the UIOutline layer with a hidden second camera and
 * blitting that mask through an outline material onto the main camera's image. Awake creates the
 * camera and material. Start and OnValidate copy the main camera's settings and push color and
 * blur into the material. The extra pass runs only while HighlightedUICount is above zero and no
 * dialogue is running. During it, the outline canvas's worldCamera is swapped to the outline
 * camera and then restored.
 */
using UnityEngine;
using Anima2D;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class UIOutlinePostProcess : MonoBehaviour
{
    /// <summary>
    /// Shared count of highlighted UI elements; the outline pass runs only while it is above zero.
    /// </summary>
    public static int HighlightedUICount { get; set; } = 0;

    public const string UIOutlineLayer = "UIOutline";

    public Shader PostOutlineShader;

    public Color OutlineColor = Color.yellow;
    public float BlurIntensity = 1.0f;

    public Canvas outlineCanvas;

    private CanvasScaler outlineCanvasScalar;

    private Material _outlineMaterial;

    private int _outlineLayerMask;

    private Camera Cam = null;

    private Camera _outlineCamera;

    RenderTexture OutlineTex;

    public void Awake()
    {
        _outlineLayerMask = LayerMask.NameToLayer(UIOutlineLayer);
        _outlineCamera = new GameObject("OutlineCamera").AddComponent<Camera>();
        _outlineCamera.transform.parent = this.transform;
        _outlineMaterial = new Material(PostOutlineShader);
        outlineCanvasScalar = outlineCanvas.GetComponent<CanvasScaler>();
        Cam = GetComponent<Camera>();
    }

    private void Start()
    {
        OnValidate();
    }

    private void OnDestroy()
    {
        Destroy(_outlineMaterial);
    }

    private void UpdateCameras()
    {
        if (_outlineCamera)
        {
            ConfigureOutlineCamera();
        }
    }

    void ConfigureOutlineCamera()
    {
        DefaultEffectConfiguration(_outlineCamera);

        // Culls everything except the single UIOutline layer.
        _outlineCamera.cullingMask = 1 << _outlineLayerMask;
    }

    private void DefaultEffectConfiguration(Camera cam)
    {
        // Kept disabled so it renders only on the explicit Render call; a transparent clear leaves
        // only outlined UI in the mask.
        cam.enabled = false;
        cam.CopyFrom(Cam);
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = Color.clear;
        cam.rect = new Rect(0, 0, 1, 1);
    }

    private RenderTexture AllocateTempRenderTexture(int width, int height)
    {
        // Temporary textures come from a pool and must be released after use, which OnRenderImage
        // does.
        return RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGBHalf);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (HighlightedUICount > 0 && !DialogueManager.Instance.IsDialogueRunning)
        {
            var bestResolution = GraphicsSettings.GetBestOutlineResolution();

            var outlineMaskTex = AllocateTempRenderTexture(bestResolution.x, bestResolution.y);
            outlineCanvas.worldCamera = _outlineCamera;
            _outlineCamera.targetTexture = outlineMaskTex;
            _outlineCamera.Render();
            // The outline is drawn onto source, which is then copied to destination below.
            Graphics.Blit(outlineMaskTex, source, _outlineMaterial);
            RenderTexture.ReleaseTemporary(outlineMaskTex);
            outlineCanvas.worldCamera = Cam;
        }
        _outlineCamera.targetTexture = source;
        Graphics.Blit(source, destination);
    }

    private void OnValidate()
    {
        UpdateCameras();

        if (_outlineMaterial)
        {
            _outlineMaterial.SetColor("_OutlineColor", OutlineColor);
            _outlineMaterial.SetFloat("_BlurIntensity", BlurIntensity);
        }
    }
}
