/*
 * Darkens a room overlay according to the total glow of its child light sources, and switches the
 * room's blocking collider off once the room is light enough. When an "UpdateLights" event reaches
 * the game session, the active glow children are summed into a darkness alpha. That alpha is then
 * passed back to every child glow so their sprites fade with it.
 */
using UnityEngine;

public class AnonRoomLighting : MonoBehaviour
{
    [Range(0, 1)]
    public float MinBlockingAlpha = .8f;
    public SpriteRenderer DarknessSprite;
    float InitialAlpha;
    Collider2D BlockingColldier;
    private void Awake()
    {
        InitialAlpha = DarknessSprite.color.a;
        BlockingColldier = GetComponent<Collider2D>();
        Game.GameSession.Connect("UpdateLights", OnUpdateLights);
    }

    private void OnUpdateLights(EventData obj)
    {
        var sprites = GetComponentsInChildren<SpriteGlowObject>();
        var brightness = 0f;

        foreach (var sprite in sprites)
        {
            if (sprite.isActiveAndEnabled)
            {
                brightness += sprite.BrightnessLevel;
            }
        }
        // Example: two active glows of 0.25 give an alpha of 0.5 × InitialAlpha, and with the
        // default 0.8 threshold that turns the collider off. A glow total of 1 or more gives an
        // alpha of 0.
        float alpha = Mathf.Clamp01(1 - brightness) * InitialAlpha;
        if (DarknessSprite)
        {
            DarknessSprite.SetAlpha(alpha);
        }
        if (BlockingColldier)
        {
            if (alpha < MinBlockingAlpha * InitialAlpha)
            {
                BlockingColldier.enabled = false;
            }
            else
            {
                BlockingColldier.enabled = true;
            }

        }
        foreach (var sprite in sprites)
        {
            sprite.UpdateAlphaBasedOnDarkness(alpha);
        }
    }


    private void OnDestroy()
    {
        Game.GameSession.Disconnect("UpdateLights", OnUpdateLights);
    }
}
