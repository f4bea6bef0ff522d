using UnityEngine; 
using UnityEngine.UI; 

/// <summary>
/// This script only is for editor use, and is designed to give a visual
/// representation of the amount of required alpha to hit test an image.
/// </summary>
[RequireComponent(typeof(Image))]
public class AlphaHitTestThreshold : MonoBehaviour
{
    [SerializeField]
    private float _AlphaHitTestMinimumThreshhold;
    public float AlphaHitTestMinimumThreshhold 
    { 
        set 
        { 
            _AlphaHitTestMinimumThreshhold = value;
            // Assigning through the property pushes the value to the Image at once; writing the
            // field does not.
            UpdateValue();
        } 
        get => _AlphaHitTestMinimumThreshhold; 
    }

    private Image _ObjectImage;

    public Image ObjectImage
    {
        get
        {
            if (!_ObjectImage)
            {
                _ObjectImage = GetComponent<Image>();
            }
            return _ObjectImage;
        }
    }

    void Start()
    {
        UpdateValue();
    }

    void OnValidate()
    {
        // Runs in the editor on inspector edits, so the Image updates outside play mode.
        UpdateValue();
    }

    private void UpdateValue()
    {
        // A threshold above zero needs the sprite's texture to be readable.
        ObjectImage.alphaHitTestMinimumThreshold = AlphaHitTestMinimumThreshhold;
    }
}
