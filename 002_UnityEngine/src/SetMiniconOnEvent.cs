/// <summary>
/// On its event, stores ShowMiniconWithDialogue as a Yarn variable and dispatches SetMinicon with
/// the sprite. It optionally sets MouseMinicon's pivot from that sprite, then sets whether the
/// minicon is a raycast target.
/// </summary>
public class SetMiniconOnEvent : OnEvent
{
    public UnityEngine.Sprite MiniconSprite;
    public bool ShowMiniconWithDialogue = false;
    public bool SetOffsetFromPivot = true;
    public bool MiniconIsRaycastTarget = true;
    public override void OnEventFunc(EventData data)
    {
        VariableStorage.SetVariable("ShowMiniconWithDialogue", new Yarn.Value(ShowMiniconWithDialogue), true);
        EventSystem.DispatchEvent(Game.GameSession, "SetMinicon", new EventData<UnityEngine.Sprite>(MiniconSprite));
        if(SetOffsetFromPivot)
            MouseMinicon.SetPivot(MiniconSprite);

        MouseMinicon.MiniconIsRaycastTarget = MiniconIsRaycastTarget;
    }
}
