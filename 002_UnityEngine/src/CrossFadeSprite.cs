/*
 * Splits one visibility fraction between two sprites and scales each by the alpha captured as its
 * base, so A fades out as B fades in. Setting either percentage clamps the value and reapplies
 * both alphas at once.
 */
using UnityEngine;

[DefaultUnityInspector]
public class CrossFadeSprite : MonoBehaviour
{
    public SpriteRenderer SpriteA;
    public SpriteRenderer SpriteB;

    [SerializeField, Range(0, 1)]
    private float _PercentageA = 1;

    float InitialAlphaA;
    float InitialAlphaB;

    public float PercentageA
    {
        get => _PercentageA;
        set { _PercentageA = Mathf.Clamp01(value); UpdateAlphas(); }
    }

    public float PercentageB
    {
        get => 1 - _PercentageA;
        set { _PercentageA = 1 - Mathf.Clamp01(value); UpdateAlphas(); }
    }

    private void Awake()
    {
        UpdateInitialAlphas();
    }

    /// <summary>
    /// Call this again after assigning sprites. Calling it after a fade captures the faded alpha as
    /// the new base.
    /// </summary>
    public void UpdateInitialAlphas()
    {
        if (SpriteA)
        {
            InitialAlphaA = SpriteA.color.a;
        }
        if (SpriteB)
        {
            InitialAlphaB = SpriteB.color.a;
        }
    }

    public void OnEnable()
    {
        UpdateAlphas();
    }

    public void UpdateAlphas()
    {
        if (SpriteA)
        {
            Color col = SpriteA.color;
            // Example: PercentageA 0.25 with base alphas 0.8 and 1 gives A an alpha of 0.2 and B
            // an alpha of 0.75.
            col.a = PercentageA * InitialAlphaA;
            SpriteA.color = col;
        }

        if (SpriteB)
        {
            Color col = SpriteB.color;
            col.a = PercentageB * InitialAlphaB;
            SpriteB.color = col;
        }
    }
}
