/*
 * Shows or hides the in-game UI canvas group by room and by dialogue state. Loading a room, and
 * enabling this component, snap the group straight to shown or hidden. Dialogue start and end fade
 * it out or in through one coroutine that both handlers share. FadingIn and RoutineRunning are the
 * state they share: a handler only sets the direction, and the running coroutine follows it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameCanvasFadeController : MonoBehaviour {
    /// <summary>
    /// Alpha change per second. Example: 0.25 takes 4 seconds to go from 0 to 1.
    /// </summary>
    public float FadeSpeed = 0.25f;
    public GameObject ToggledUI;
    public bool FadingIn = true;
    public CanvasGroup FadeGroup;
    public GraphicRaycaster Raycaster;

    bool RoutineRunning = false;

    void Start() {
        EventSystem.Connect(Game.GameSession, "PreRoomLoaded", OnRoomLoaded, false);

        EventSystem.Connect(Game.GameSession, "DialogueStarted", OnDialogueStarted, false);
        EventSystem.Connect(Game.GameSession, "DialogueClosed", OnDialogueEnded, false);
        EventSystem.Connect(Game.GameSession, "OpenShop", OnOpenShop, false);

        // Applies the current room's state once at startup, before any event has fired.
        OnRoomLoaded(null);
    }

    void OnOpenShop(EventData obj)
    {
        // Only alpha is set; interactivity, raycasting and the active state are left as they are.
        FadeGroup.alpha = 1f;
    }

    void OnDialogueStarted(EventData obj) {
        FadingIn = false;

        // If a fade is already running, only the direction changes, and the running loop reverses
        // on its next frame.
        if (!RoutineRunning) {
            StartCoroutine(FadeCanvas());
        }
    }

    void OnDialogueEnded(EventData obj) {
        // After dialogue, the UI fades back in only when a room is loaded and that room shows the
        // game UI.
        FadingIn = RoomLoader.CurrentRoom && RoomLoader.CurrentRoom.GameUIVisible;

        if (!RoutineRunning) {
            StartCoroutine(FadeCanvas());
        }
    }

    void OnEnable()
    {
        OnRoomLoaded(null);
    }

    IEnumerator FadeCanvas() {
        // The flag is set before this wait, so a second event in the same frame starts no second
        // coroutine.
        RoutineRunning = true;
        yield return new WaitForEndOfFrame();
        while (RoutineRunning) {
            if (FadingIn) {
                // Fading in turns the object and its input on at once, while fading out disables
                // input at once and deactivates the object only when alpha reaches 0.
                FadeGroup.gameObject.SetActive(true);
                Raycaster.enabled = true;
                FadeGroup.interactable = true;
                FadeGroup.blocksRaycasts = true;

                FadeGroup.alpha += Time.deltaTime * FadeSpeed;

                if (FadeGroup.alpha >= 1f) {
                    FadeGroup.alpha = 1f;
                    RoutineRunning = false;
                }
            }
            else {
                Raycaster.enabled = false;
                FadeGroup.interactable = false;
                FadeGroup.blocksRaycasts = false;

                FadeGroup.alpha -= Time.deltaTime * FadeSpeed;

                if (FadeGroup.alpha <= 0f) {
                    FadeGroup.gameObject.SetActive(false);
                    FadeGroup.alpha = 0f;
                    RoutineRunning = false;
                }
            }
            // One step per frame; the loop ends when alpha hits its bound in the current
            // direction.
            yield return null;
        }
    }

    void OnRoomLoaded(EventData obj)
    {
        bool hideUI = !RoomLoader.CurrentRoom || !RoomLoader.CurrentRoom.GameUIVisible;

        // The toggled UI needs both a room that shows the game UI and a true "HasMapAndBackpack"
        // variable.
        ToggledUI.SetActive(!hideUI && VariableStorage.GetVariable("HasMapAndBackpack").boolValue);

        // Any loading or running dialogue forces the hidden state even when the room shows the UI.
        // The snap does not stop a fade already in progress.
        if (DialogueManager.IsDialogueLoading || DialogueManager.Instance.IsDialogueRunning || hideUI)
        {
            FadingIn = false;
            FadeGroup.alpha = 0f;
            Raycaster.enabled = false;
            FadeGroup.interactable = false;
            FadeGroup.blocksRaycasts = false;
            FadeGroup.gameObject.SetActive(false);
        }
        else
        {
            FadingIn = true;
            FadeGroup.alpha = 1f;
            Raycaster.enabled = true;
            FadeGroup.interactable = true;
            FadeGroup.blocksRaycasts = true;
            FadeGroup.gameObject.SetActive(true);
        }
    }
}
