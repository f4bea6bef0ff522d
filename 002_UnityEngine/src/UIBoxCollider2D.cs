/*
 * Fits a BoxCollider2D to this RectTransform's rect, also in edit mode. The fit runs once in
 * Awake, again whenever the rect's dimensions change, and whenever Size or Offset is assigned.
 * Size multiplies the rect's dimensions, and Offset is added after the box is centred.
 */
using UnityEngine; 
using UnityEngine.EventSystems; 

/// <summary>
/// This script provides an easy method for setting up a UI box collider that scales
/// with the typical UI rect transforms.
/// </summary>
[ExecuteInEditMode]
public class UIBoxCollider2D : UIBehaviour
{
    public BoxCollider2D TargetCollider;

    [SerializeField, HideInInspector]
    private Vector2 _Size = new Vector2(1, 1);
    public Vector2 Size
    {
        set
        {
            _Size = value;
            UpdateCollider();
        }
        get
        {
            return _Size;
        }
    }

    [SerializeField, HideInInspector]
    private Vector2 _Offset;
    public Vector2 Offset
    {
        set
        {
            _Offset = value;
            UpdateCollider();
        }
        get
        {
            return _Offset;
        }
    }
    private RectTransform _MyRect;
    private RectTransform MyRect
    {
        get
        {
            if (!_MyRect)
            {
                _MyRect = (RectTransform)transform;
            }
            return _MyRect;
        }
    }

    protected override void Awake()
    {
        // A collider that is already assigned, possibly on another object, is kept; otherwise
        // GetOrAddComponent supplies one from this object.
        if (!TargetCollider)
        {
            TargetCollider = this.GetOrAddComponent<BoxCollider2D>();
        }

        OnRectTransformDimensionsChange();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        UpdateCollider();
    }

    private void UpdateCollider()
    {
        if (!TargetCollider)
        {
            return;
        }

        var width = MyRect.rect.width;
        var height = MyRect.rect.height;

        // Moves the box centre from the pivot to the rect's centre. For example, with width 200,
        // pivot x 0.25 and scale 1, x = -50 + 100 = 50. The result is then divided by the local
        // scale.
        var x = -width * MyRect.pivot.x + width / 2;
        x /= MyRect.localScale.x;
        var y = -height * MyRect.pivot.y + height / 2;
        y /= MyRect.localScale.y;

        TargetCollider.offset = new Vector2(x + Offset.x, y + Offset.y);

        // With Size (1,1) and scale 1, the box matches the rect's width and height exactly.
        TargetCollider.size = new Vector2(((width / MyRect.localScale.x) * Size.x), 
            ((height / MyRect.localScale.y) * Size.y));
    }
}
