/*
 * Turns the object about its z axis toward the line from the mouse cursor to the object when the
 * event fires. It eases by LerpSpeed times smoothDeltaTime, can scale by the game time scale, and
 * can skip while paused.
 */
using UnityEngine;

public class OrientToMouse2DOnEvent : OnEvent
{
    public float LerpSpeed = 100f;

    [CustomNames("UseTimeScale", "UsePaused")]
    public Boolean2 UseTimeScaleOrPaused = new Boolean2(true, true);

    public float Offset = 0;

    public override void OnEventFunc(EventData data)
    {
        if(UseTimeScaleOrPaused.y && Game.Paused)
        {
            return;
        }
        Vector3 difference = transform.position - Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // With the cursor directly left of the object the vector points along +x, so the angle is
        // 0 degrees plus Offset.
        difference = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, Mathf.Atan2(difference.y, difference.x) * 180 / Mathf.PI + Offset);

        float lerpFraction = LerpSpeed * UnityEngine.Time.smoothDeltaTime;
        if (UseTimeScaleOrPaused.x)
        {
            lerpFraction *= Game.GameTimeScale;
        }

        difference.z = Mathf.LerpAngle(transform.eulerAngles.z, difference.z, lerpFraction);
        transform.eulerAngles = difference;

    }
}
