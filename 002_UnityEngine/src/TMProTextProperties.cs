/*
 * Exposes a TMP_Text's color and its bold, italic and underline styles as plain properties: the
 * color as an HTML string and each style as a bool. Every property goes through TextComp, which
 * finds the text component on the same GameObject the first time it is needed and caches it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DefaultUnityInspectorAttribute]
public class TMProTextProperties : MonoBehaviour
{
    [SerializeField]
    protected TMP_Text _TextComp;


    /// <summary>
    /// When the serialized reference is unset or destroyed, it is looked up on this GameObject and
    /// stored, so later reads skip the lookup.
    /// </summary>
    public TMP_Text TextComp 
    {
        get
        {
            if (!_TextComp)
            {
                _TextComp = this.GetComponent<TMP_Text>();
            }
            return _TextComp;
        }
        set
        {
            _TextComp = value;
        }
    }

    /// <summary>
    /// Reads as "#" plus the RGBA hex from ColorUtility, so opaque red gives "#FF0000FF"; a string
    /// that fails to parse leaves the color unchanged.
    /// </summary>
    public string TextColorHTML
    {
        get
        {
            return ("#" + ColorUtility.ToHtmlStringRGBA(TextComp.color));
        }
        set
        {
            if(ColorUtility.TryParseHtmlString(value, out Color color))
            {
                TextComp.color = color;
            }
        }
    }

    /// <summary>
    /// Sets or clears only the Bold bit of fontStyle, keeping the other style flags; Italic and
    /// Underline below work the same way with their own bits.
    /// </summary>
    public bool Bold{
        get{
            return (TextComp.fontStyle & FontStyles.Bold) != 0;
        }
        set{
            if(value)
                TextComp.fontStyle |= FontStyles.Bold;
            else
                TextComp.fontStyle &= ~FontStyles.Bold;
        } 
    }
    
    public bool Italic{
        get{
            return (TextComp.fontStyle & FontStyles.Italic) != 0;
        }
        set{
            if(value)
                TextComp.fontStyle |= FontStyles.Italic;
            else
                TextComp.fontStyle &= ~FontStyles.Italic;
        } 
    }

    public bool Underline{
        get{
            return (TextComp.fontStyle & FontStyles.Underline) != 0;
        }
        set{
            if(value)
                TextComp.fontStyle |= FontStyles.Underline;
            else
                TextComp.fontStyle &= ~FontStyles.Underline;
        } 
    }
}
