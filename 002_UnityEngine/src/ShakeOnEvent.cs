using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes this object (e.g. the camera) when a ShakeEvent arrives, by default "ScreenShake" on the
/// game session. A new shake replaces the running one.
/// </summary>
public class ShakeOnEvent : OnEvent
{
    public class ShakeEvent : EventData
    {
        /// <summary>Seconds; Mathf.Infinity shakes until the next shake.</summary>
        public float Duration;
        /// <summary>Largest offset, in local units.</summary>
        public float Intensity;
        /// <summary>"both", "horizontal" or "vertical".</summary>
        public string Direction;

        public ShakeEvent(float duration, float intensity, string direction = "both")
        {
            Duration = duration;
            Intensity = intensity;
            Direction = direction;
        }
    }

    private Coroutine Running;
    private Vector3 RestPosition;

    public ShakeOnEvent()
    {
        _ListenEventName = "ScreenShake";
        _ListenToGameSession = true;
    }

    public override void OnEventFunc(EventData data)
    {
        if (!(data is ShakeEvent shake))
        {
            return;
        }
        if (Running != null)
        {
            StopCoroutine(Running);
            transform.localPosition = RestPosition;
        }
        Running = StartCoroutine(Shake(shake));
    }

    private IEnumerator Shake(ShakeEvent shake)
    {
        RestPosition = transform.localPosition;
        float x = shake.Direction == "vertical" ? 0f : shake.Intensity;
        float y = shake.Direction == "horizontal" ? 0f : shake.Intensity;
        for (float time = 0f; time < shake.Duration; time += Time.deltaTime)
        {
            transform.localPosition = RestPosition + new Vector3(x * Random.Range(-1f, 1f), y * Random.Range(-1f, 1f), 0f);
            yield return null;
        }
        transform.localPosition = RestPosition;
        Running = null;
    }
}
