/*
 * Picks a colour as hue, saturation and value: the inherited XY slider supplies saturation on X
 * and value on Y, and the hue is stored separately in _hueVal. Setting the colour from RGB or from
 * an HTML hex string goes through HSV conversion and then sets the slider and the hue. Each change
 * raises onColorChanged with the recomputed RGB colour, and the hue also tints backgroundMaterial
 * with a fully saturated, full-brightness colour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ColorSaturationBrightnessPicker : XYSlider
{
    [SerializeField][Range(0f, 1f)] private float _hueVal;
    public float Hue
    {
        get { return _hueVal; }
        set
        {
            // Out-of-range input is clamped to 0..1 before it is quantised.
            SetHueFromNormalizedValue(Mathf.Clamp01(value));
        }
    }

    public float Saturation
    {
        get { return NormalizedXValue; }
        set { NormalizedXValue = value; }
    }

    public float Value
    {
        get { return NormalizedYValue; }
        set { NormalizedYValue = value;}
    }

    public Color RGBColor
    {
        get {
            return GetColor();
        }
        set
        {
            float h, s, v;
            // Unity's conversion yields h, s and v, each in 0..1; s and v go to the slider and h
            // goes through the same quantisation as the Hue setter.
            Color.RGBToHSV(value, out h, out s, out v);
            NormalizedValue = new Vector2(s, v);
            SetHueFromNormalizedValue(h);
        }
    }

    public string RGBColorString
    {
        get
        {
            // The returned string has no leading '#', and the setter below accepts it back without
            // one.
            return UnityEngine.ColorUtility.ToHtmlStringRGB(GetColor());
        }
        set
        {
            // A missing '#' is added, so "FF0000" and "#FF0000" are parsed the same way.
            if (!value.StartsWith("#"))
            {
                value = "#" + value;
            }
            // Text that is not a colour leaves the current colour as it is.
            Color col;
            if (ColorUtility.TryParseHtmlString(value, out col))
            {
                RGBColor = col;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Listener is paired with the removal in OnDisable, so re-enabling never adds it twice.
        this.OnValueChanged.AddListener(OnColorChanged);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.OnValueChanged.RemoveListener(OnColorChanged);
    }

    public Color GetColor()
    {
        return Color.HSVToRGB(Hue, Saturation, Value);
    }

    private void OnColorChanged(Vector2 val)
    {
        onColorChanged.Invoke(GetColor());
    }

    /// <summary>
    /// Quantises the hue to 255 steps and wraps the top end to 0. Example: 0.5 gives (int)127.5 =
    /// 127, then 127 % 255 = 127, then 127 / 255 ≈ 0.498. An input of 1 gives 255, which wraps to
    /// 0, the same red as hue 1.
    /// </summary>
    public void SetHueFromNormalizedValue(float val)
    {
        _hueVal = (int)(255f * val);
        _hueVal %= 255f;
        _hueVal /= 255;

        SetHue(_hueVal);
        
        onColorChanged.Invoke(GetColor());
    }

    protected override void OnDidApplyAnimationProperties()
    {
        base.OnDidApplyAnimationProperties();
        // Re-raises the colour after the animation system has written the serialized fields, so
        // listeners follow animated changes.
        onColorChanged.Invoke(GetColor());
    }

    private void SetHue(float hue)
    {
        // Without a material only the tint is skipped; the stored hue and the event are still
        // updated by the caller.
        if (!backgroundMaterial) {
            return;
        }

        backgroundMaterial.SetColor("_Color", new HSBColor(hue, 1f, 1f).ToColor());
        
    }

    [System.Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    public Material backgroundMaterial;
    public ColorChangedEvent onColorChanged;
}
