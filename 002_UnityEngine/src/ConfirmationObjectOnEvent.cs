/*
 * Opens a confirmation dialog when the inherited event fires. The title is TitleText and one
 * button is added for each entry in Buttons. Each button runs its own UnityEvent and, in addition,
 * the shared OnAnyButtonPressed event. Two context-menu commands fill Buttons with "Ok" or
 * "Yes"/"No" titles.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConfirmationObjectOnEvent : OnEvent {
    [System.Serializable]
    public struct ButtonInfo {
        public string Title;
        public UnityEvent OnButtonPressed;

        public ButtonObject AddToConfirmation(ConfirmationObject confirm) {
            // The button's click runs this entry's event; the third argument is passed as given.
            return confirm.AddButton(Title, OnButtonPressed.Invoke, true);
        }
    }

    public UnityEvent OnAnyButtonPressed = new UnityEvent();

    public ConfirmationObject ConfirmationObjectPrefab;
    [TextArea]
    public string TitleText;
    public ButtonInfo[] Buttons;

    public override void OnEventFunc(EventData data) {
        var confirm = GameGlobals.SpawnEmptyConfirmation(TitleText);

        foreach (ButtonInfo buttonInfo in Buttons) {
            // Every button also fires OnAnyButtonPressed, whichever one is pressed.
            buttonInfo.AddToConfirmation(confirm).Button.onClick.AddListener(OnAnyButtonPressed.Invoke);
        }
    }    

    [ContextMenu("Ok Menu Template")]
    void OkMenuTemplate() {
        // Replaces the whole array, so any buttons set up earlier are discarded.
        Buttons = new ButtonInfo[1];
        Buttons[0].Title = "Ok";
    }

    [ContextMenu("Yes or No Menu Template")]
    void YesNoMenuTemplate() {
        Buttons = new ButtonInfo[2];
        Buttons[0].Title = "Yes";
        Buttons[1].Title = "No";
    }
}
