/*
 * Holds a colour as hue, saturation, brightness and alpha, and converts it to an RGB Color.
 */
using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness, each 0 to 1.
/// </summary>
public struct HSBColor
{
    readonly float h, s, b, a;

    public HSBColor(float h, float s, float b, float a = 1)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public Color ToColor()
    {
        // Wraps hue into 0..1 and splits it into six sectors; h = -0.25 becomes 0.75, so sector
        // 4.5.
        float sector = (h % 1 + 1) % 1 * 6;
        int i = (int)sector;
        float f = sector - i;
        float p = b * (1 - s), q = b * (1 - s * f), t = b * (1 - s * (1 - f));
        var (r, g, bl) = i switch
        {
            0 => (b, t, p),
            1 => (q, b, p),
            2 => (p, b, t),
            3 => (p, q, b),
            4 => (t, p, b),
            _ => (b, p, q),
        };
        return new Color(r, g, bl, a);
    }
}
