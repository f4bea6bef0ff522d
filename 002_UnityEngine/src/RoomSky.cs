/*
 * Creates a child sprite 100 units along local z and keeps it showing GameGlobals' current sky
 * sprite. The sprite is refreshed on each WorldTimeUpdated event from the game session and
 * whenever the object is enabled.
 */
using UnityEngine;

public class RoomSky : MonoBehaviour
{
    SpriteRenderer SkySprite;

    void Awake()
    {
        SkySprite = new GameObject("BackgroundSky", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        SkySprite.transform.parent = transform;
        SkySprite.transform.localPosition = new Vector3(0, 0, 100);

        EventSystem.Connect(Game.GameSession, "WorldTimeUpdated", OnWorldTimeUpdated);
        SkySprite.sprite = GameGlobals.Instance.CurrentSkySprite;
    }

    void OnWorldTimeUpdated(EventData obj)
    {
        SkySprite.sprite = GameGlobals.Instance.CurrentSkySprite;
    }

    void OnEnable()
    {
        SkySprite.sprite = GameGlobals.Instance.CurrentSkySprite;
    }
}
