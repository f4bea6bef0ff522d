/*
 * Makes a sprite a light source for the room's darkness. Enabling or disabling it triggers
 * "UpdateLights" so the room recomputes darkness. The room then calls back with the resulting
 * alpha, which this component feeds through a curve into a cross-fade between the lit sprite and
 * an optional second sprite.
 */
using System;
using ActionSystem;
using UnityEngine;

[DefaultUnityInspector]
public class SpriteGlowObject : MonoBehaviour
{
    [Range(0, 1)]
    public float BrightnessLevel = 0.25f;
    public bool AffectSprites = true;
    [Range(-1, 1)]
    public float DarknessAlphaOffset = 0;

    public float DropoffRate = 1;
    public Curve DropOffCurve = Ease.Linear;

    private CrossFadeSprite Crossfade;

    private void Awake()
    {
        var sprite = GetComponent<SpriteRenderer>();
        if (sprite)
        {
            // Reuses or adds a cross-fade and makes this renderer sprite A when none is set. It
            // then recaptures the base alphas so they include this sprite.
            Crossfade = this.GetOrAddComponent<CrossFadeSprite>();
            if (!Crossfade.SpriteA)
            {
                Crossfade.SpriteA = sprite;
            }
            Crossfade.UpdateInitialAlphas();
        }
    }

    public void UpdateAlphaBasedOnDarkness(float darknessAlpha)
    {
        if (!Crossfade || !AffectSprites)
        {
            return;
        }
        // Zero darkness hides sprite A and shows sprite B fully instead of cross-fading.
        if(darknessAlpha == 0)
        {
            Disable();
            return;
        }
        Enable();

        // The curve is sampled at darkness divided by DropoffRate, the offset is added, and
        // PercentageA clamps the result to 0–1.
        Crossfade.PercentageA = DropOffCurve.Sample(darknessAlpha / DropoffRate) + DarknessAlphaOffset;
    }

    public void OnEnable()
    {
        Enable();
        Game.GameSession.DispatchEvent("UpdateLights", null);
    }

    public void OnDisable()
    {
        Disable();
        Game.GameSession.DispatchEvent("UpdateLights", null);
    }

    private void Disable()
    {
        if (!Crossfade)
        {
            return;
        }
        if (AffectSprites)
        {
            Crossfade.SpriteA.enabled = false;
            if (Crossfade.SpriteB)
            {
                var col = Crossfade.SpriteB.color;
                col.a = 1;
                Crossfade.SpriteB.color = col;
            }
        }
    }

    private void Enable()
    {
        if (!Crossfade)
        {
            return;
        }
        if (AffectSprites)
        {
            Crossfade.SpriteA.enabled = true;
            Crossfade.UpdateAlphas();
        }
    }
}
