using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen fade: an Image in the fade colour whose alpha runs to 1 (FadeOut) or 0 (FadeIn)
/// over the fade duration, in real time. The one tagged "FadeInOut" is Instance and answers the
/// game session's "FadeOut"/"FadeIn" with "FadeOutDone"/"FadeInDone"; it also takes
/// "SetFadeColor" (EventData&lt;Color&gt;) and "SetFadeDuration" (FloatEvent, none = initial).
/// </summary>
[RequireComponent(typeof(Image))]
public class FadeController : SerializedBehaviour<FadeController>
{
    public static FadeController Instance { get; private set; }

    /// <summary>Fade time in seconds until SetFadeDuration changes it.</summary>
    public float InitialFadeDuration = 0.5f;

    [SerializeField]
    private Color FadeColor = Color.black;
    [SerializeField]
    private float Alpha;
    private float FadeDuration;
    private Image FadeImage;
    private Coroutine Fading;

    protected override void Awake()
    {
        base.Awake();
        FadeImage = GetComponent<Image>();
        FadeDuration = InitialFadeDuration;
        SetAlpha(Alpha);
        if (CompareTag("FadeInOut"))
        {
            Instance = this;
            EventSystem.Connect(Game.GameSession, "FadeOut", OnFadeOut);
            EventSystem.Connect(Game.GameSession, "FadeIn", OnFadeIn);
            EventSystem.Connect(Game.GameSession, "SetFadeColor", OnSetFadeColor);
            EventSystem.Connect(Game.GameSession, "SetFadeDuration", OnSetFadeDuration);
        }
    }

    public void SetFadeColor(Color c)
    {
        FadeColor = c;
        SetAlpha(Alpha);
    }

    public void SetFadeDuration(float seconds)
    {
        FadeDuration = seconds;
    }

    /// <summary>
    /// Fades to clear, then calls onFinished.
    /// </summary>
    public void FadeIn(System.Action onFinished = null)
    {
        StartFade(0, onFinished);
    }

    /// <summary>
    /// Fades to the fade colour, then calls onFinished; unless stayFaded it then fades back in.
    /// </summary>
    public void FadeOut(System.Action onFinished = null, bool stayFaded = false)
    {
        StartFade(1, stayFaded ? onFinished : () => { onFinished?.Invoke(); FadeIn(); });
    }

    public override void Deserialize(SerializationPair data)
    {
        base.Deserialize(data);
        SetAlpha(Alpha);
    }

    private void StartFade(float target, System.Action onFinished)
    {
        if (Fading != null)
        {
            StopCoroutine(Fading);
        }
        Fading = StartCoroutine(Fade(target, onFinished));
    }

    private IEnumerator Fade(float target, System.Action onFinished)
    {
        float from = Alpha;
        for (float t = 0; t < FadeDuration; t += Time.unscaledDeltaTime)
        {
            SetAlpha(Mathf.Lerp(from, target, t / FadeDuration));
            yield return null;
        }
        SetAlpha(target);
        Fading = null;
        onFinished?.Invoke();
    }

    private void SetAlpha(float alpha)
    {
        Alpha = alpha;
        FadeImage.color = new Color(FadeColor.r, FadeColor.g, FadeColor.b, alpha);
        FadeImage.enabled = alpha > 0;
    }

    private void OnFadeOut(EventData data)
    {
        FadeOut(() => EventSystem.DispatchEvent(Game.GameSession, "FadeOutDone"), true);
    }

    private void OnFadeIn(EventData data)
    {
        FadeIn(() => EventSystem.DispatchEvent(Game.GameSession, "FadeInDone"));
    }

    private void OnSetFadeColor(EventData data)
    {
        SetFadeColor((EventData<Color>)data);
    }

    private void OnSetFadeDuration(EventData data)
    {
        SetFadeDuration(data is FloatEvent seconds ? seconds.Value : InitialFadeDuration);
    }
}
