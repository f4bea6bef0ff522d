/*
 * Drives a rounded-corners shader from this component. Each corner property stores its value and
 * writes it to the renderer's shared material. Every frame, the local scale is passed to the
 * shader as _ScaleX and _ScaleY. Awake makes sure the material uses the Custom/RoundedCorners
 * shader, then reads the radii back from it, so the material's values override the serialized
 * ones.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class RoundedCorners : MonoBehaviour
{
    private const string DefaultShaderPath = "Custom/RoundedCorners";
    private const string TopLeftName = "_TopLeftRadius";
    private const string TopRightName = "_TopRightRadius";
    private const string BottomLeftName = "_BottomLeftRadius";
    private const string BottomRightName = "_BottomRightRadius";

    [SerializeField]
    private float _TopLeft;
    [SerializeField]
    private float _TopRight;
    [SerializeField]
    private float _BottomLeft;
    [SerializeField]
    private float _BottomRight;

    [SerializeField]
    private Renderer MyRenderer;

    public float TopLeft
    {
        get => _TopLeft;
        set
        {
            _TopLeft = value;
            // This writes to sharedMaterial, so every renderer that shares this material changes
            // too. The same holds for the other three corners.
            MyRenderer.sharedMaterial.SetFloat(TopLeftName, TopLeft);
        }
    }

    public float TopRight
    {
        get => _TopRight;
        set
        {
            _TopRight = value;
            MyRenderer.sharedMaterial.SetFloat(TopRightName, TopRight);
        }
    }

    public float BottomLeft
    {
        get => _BottomLeft;
        set
        {
            _BottomLeft = value;
            MyRenderer.sharedMaterial.SetFloat(BottomLeftName, BottomLeft);
        }
    }

    public float BottomRight
    {
        get => _BottomRight;
        set
        {
            _BottomRight = value;
            MyRenderer.sharedMaterial.SetFloat(BottomRightName, BottomRight);
        }
    }

    private void Awake()
    {
        MyRenderer = GetComponent<Renderer>();

        var shader = Shader.Find(DefaultShaderPath);
        // A missing material, or one using another shader, is replaced by a fresh material, and
        // the previous one is dropped.
        if (!MyRenderer.sharedMaterial || MyRenderer.sharedMaterial.shader != shader)
            MyRenderer.sharedMaterial = new Material(shader);

        // Load values from the Material
        _TopLeft = MyRenderer.sharedMaterial.GetFloat(TopLeftName);
        _TopRight = MyRenderer.sharedMaterial.GetFloat(TopRightName);
        _BottomLeft = MyRenderer.sharedMaterial.GetFloat(BottomLeftName);
        _BottomRight = MyRenderer.sharedMaterial.GetFloat(BottomRightName);
    }

    private void Update()
    {
        // Runs in edit mode too, so the shader keeps the current scale while the object is resized
        // in the editor.
        MyRenderer.sharedMaterial.SetFloat("_ScaleX", transform.localScale.x);
        MyRenderer.sharedMaterial.SetFloat("_ScaleY", transform.localScale.y);
    }
}
