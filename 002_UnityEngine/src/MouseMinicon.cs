using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The icon that follows the mouse. It shows the sprite sent with "SetMinicon" on the game session
/// (null hides it; during dialogue only when $ShowMiniconWithDialogue), tinted while highlighted.
/// </summary>
[RequireComponent(typeof(Image))]
[RequireComponent(typeof(CanvasGroup))]
public class MouseMinicon : MonoBehaviour
{
    private static Vector2 Pivot = new Vector2(0.5f, 0.5f);
    private static bool Highlight;

    /// <summary>Whether the icon takes the pointer (blocks clicks below it).</summary>
    public static bool MiniconIsRaycastTarget { private get; set; } = true;

    /// <summary>Tints the icon while the mouse is over an outlined object.</summary>
    public static bool MiniconHighlight
    {
        set => Highlight = value;
    }

    [SerializeField]
    private Color HighlightColor = Color.yellow;

    private Image Icon;
    private CanvasGroup Group;

    /// <summary>Places the icon by the sprite's pivot (null: the centre).</summary>
    public static void SetPivot(Sprite sprite)
    {
        Pivot = sprite ? new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height) : new Vector2(0.5f, 0.5f);
    }

    private void Awake()
    {
        Icon = GetComponent<Image>();
        Group = GetComponent<CanvasGroup>();
        EventSystem.Connect(Game.GameSession, "SetMinicon", OnSetMinicon);
    }

    private void OnSetMinicon(EventData data)
    {
        Icon.sprite = (EventData<Sprite>)data;
    }

    private void Update()
    {
        VariableStorage.TryGetVariable("ShowMiniconWithDialogue", out Yarn.Value withDialogue);
        Icon.enabled = Icon.sprite && (withDialogue.AsBool || !DialogueManager.Instance.IsDialogueRunning);
        Icon.color = Highlight ? HighlightColor : Color.white;
        Group.blocksRaycasts = MiniconIsRaycastTarget;
        ((RectTransform)transform).pivot = Pivot;
        transform.position = Input.mousePosition;
    }
}
