/*
 * Pushes rounded-corner settings into a material on the sibling Image. The four corner properties
 * write their radius into the material. Whenever the rect changes size, and on enable, the rect's
 * width and height divided by BaseSize are sent as scale values. Reading MyImage finds the Image
 * when needed and gives it a fresh material whenever its material is missing or uses a different
 * shader.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class RoundedCornersUI : UIBehaviour
{
    private const string DefaultShaderPath = "Custom/RoundedCorners";
    private const string TopLeftName = "_TopLeftRadius";
    private const string TopRightName = "_TopRightRadius";
    private const string BottomLeftName = "_BottomLeftRadius";
    private const string BottomRightName = "_BottomRightRadius";

    [SerializeField]
    protected Image _MyImage;
    [SerializeField]
    protected RectTransform _MyTransform;

    [Range(0, 1000)]
    public float BaseSize = 100;
    /// <summary>
    /// The Rect holds four radii, not a rectangle: x is top-left, y is top-right, width is
    /// bottom-left and height is bottom-right. Writing this field directly does not reach the
    /// material; only the four properties below push values.
    /// </summary>
    public Rect Corners = new Rect(0.12f, 0.12f, 0.12f, 0.12f);

    public float TopLeft { get => Corners.x; set { Corners.x = value; MyImage.material.SetFloat(TopLeftName, TopLeft); } }
    public float TopRight { get => Corners.y; set { Corners.y = value; MyImage.material.SetFloat(TopRightName, TopRight); } }
    public float BottomLeft { get => Corners.width; set { Corners.width = value; MyImage.material.SetFloat(BottomLeftName, BottomLeft); } }
    public float BottomRight { get => Corners.height; set { Corners.height = value; MyImage.material.SetFloat(BottomRightName, BottomRight); } }

    protected Image MyImage
    {
        get
        {
            if (!_MyImage)
            {
                _MyImage = GetComponent<Image>();
            }

            // The shader is looked up on every read of MyImage, so every property setter and every
            // size change pays for the lookup.
            Shader shader = Shader.Find(DefaultShaderPath);
            if (!_MyImage.material || _MyImage.material.shader != shader)
            {
                // Swapping in a new material means the corner values set earlier on the old
                // material are not carried over.
                _MyImage.material = new Material(shader);
            }

            return _MyImage;
        }
    }

    protected RectTransform MyTransform
    {
        get
        {
            if (!_MyTransform)
            {
                _MyTransform = GetComponent<RectTransform>();
            }

            return _MyTransform;
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();

        // A rect 250 wide and 80 high with BaseSize 100 gives _ScaleX 2.5 and _ScaleY 0.8.
        MyImage.material.SetFloat("_ScaleX", MyTransform.rect.width / BaseSize);
        MyImage.material.SetFloat("_ScaleY", MyTransform.rect.height / BaseSize);
    }

    protected override void OnEnable()
    {
        // Calling the resize handler here makes the scale correct as soon as the component is
        // enabled, even if no size change has happened.
        OnRectTransformDimensionsChange();
    }
}
