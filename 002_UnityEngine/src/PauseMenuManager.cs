/*
 * Keeps a stack of open UI layers. The first layer pushed pauses the game, sets the time scale to
 * zero and shows a blocking background; popping the last one hides the background and unpauses,
 * unless a save is loading. Escape closes the top layer by sending it "SetInactive", or, with no
 * layers open, passes the press on when the pause menu may open. Fade events switch whether the
 * pause menu may open, and the current room can forbid it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using USceneManager = UnityEngine.SceneManagement.SceneManager;

public class PauseMenuManager : MonoBehaviour {
    public GameObject BlockingBackground;

    private Canvas BlockingCanvas;

    /// <summary>
    /// The top of the stack is the most recently added layer. Only that layer can be removed, and
    /// its BlockingLayer sets the background canvas order.
    /// </summary>
    private Stack<UILayerObject> MenuLayers = new Stack<UILayerObject>();

    public static PauseMenuManager Instance;

    public static bool IsPauseMenuEnabled = true;
    /// <summary>
    /// The room setting takes precedence: a loaded room with AllowPauseMenu false blocks activation
    /// even while IsPauseMenuEnabled is true.
    /// </summary>
    public static bool CanActivatePauseMenu {
        get {
            if (RoomLoader.CurrentRoom) {
                if (!RoomLoader.CurrentRoom.AllowPauseMenu) {
                    return false;
                }
            }

            return IsPauseMenuEnabled;
        }
    }

    private void Awake() {
        Instance = this;
        BlockingCanvas = BlockingBackground.GetComponent<Canvas>();

        EventSystem.Connect(Game.GameSession, "GameLoaded", OnGameLoaded);
        EventSystem.Connect(Game.GameSession, "EscapePressed", OnEscapePressed);
        EventSystem.Connect(Game.GameSession, "FadeOut", OnFadeOutStart);
        EventSystem.Connect(Game.GameSession, "FadeInDone", OnFadeInDone);
        EventSystem.Connect(Game.GameSession, "RemoveAllUILayers", OnRemoveAllUILayers);
    }

    private void OnRemoveAllUILayers(EventData obj) {
        DisableAllLayers();
    }

    private void OnFadeInDone(EventData obj) {
        IsPauseMenuEnabled = true;
    }

    private void OnFadeOutStart(EventData obj) {
        IsPauseMenuEnabled = false;
    }

    private void OnGameLoaded(EventData obj) {
        // Runs Count times, with Count read once at the start, and each time sends to whichever
        // layer is on top at that moment; the loop itself removes nothing.
        for (int i = MenuLayers.Count; i > 0; i--) {
            EventSystem.DispatchEvent(MenuLayers.Peek().gameObject, "SetInactive");
        }
    }

    /// <summary>
    /// With no menu open, escape is passed on as "EscapePressedFollowup" (which opens the pause
    /// menu) instead of closing a layer, and only while CanActivatePauseMenu holds.
    /// </summary>
    private void OnEscapePressed(EventData obj) {
        if (MenuLayers.Count == 0 && !CanActivatePauseMenu) {
            return;
        }
        if (MenuLayers.Count == 0) {
            EventSystem.DispatchEvent(Game.GameSession, "EscapePressedFollowup");
            return;
        }

        // With layers open, escape always closes the top layer, whatever CanActivatePauseMenu
        // says.
        EventSystem.DispatchEvent(MenuLayers.Peek().gameObject, "SetInactive");
    }

    /// <summary>
    /// Only the first layer pauses the game and shows the blocking background; every layer gives
    /// the background its sorting order.
    /// </summary>
    public void OnAddUILayer(UILayerObject layer) {
        if (MenuLayers.Count == 0) {
            Game.Paused = true;
            Time.timeScale = 0;
            BlockingBackground.SetActive(true);
        }

        // GetComponent returns null when the background has no Canvas, and then the sorting order
        // is left alone.
        if (BlockingCanvas) {
            BlockingCanvas.sortingOrder = layer.BlockingLayer;
        }

        MenuLayers.Push(layer);
    }

    public void OnRemoveUILayer(UILayerObject layer) {
        RemoveLayer(layer);
    }

    private void RemoveLayer(UILayerObject layer) {
        if (MenuLayers.Count == 0) {
            return;
        }

        // A layer that is not on top is ignored, so a removal out of order leaves the stack
        // unchanged.
        if (MenuLayers.Peek() != layer) {
            return;
        }

        MenuLayers.Pop();
        if (MenuLayers.Count == 0) {
            BlockingBackground.SetActive(false);

            // While a save is loading, the game stays paused and timeScale stays 0 even after the
            // last layer closes.
            if (!SaveGameManager.LoadingGame) {
                Game.Paused = false;
                Time.timeScale = 1;
            }
        }
        else if (BlockingCanvas) {
            BlockingCanvas.sortingOrder = MenuLayers.Peek().BlockingLayer;
        }
    }

    /// <summary>
    /// Each layer is deactivated before it is removed. Because the peeked layer is always the top,
    /// RemoveLayer pops it every time, and the loop walks the stack down to empty.
    /// </summary>
    public void DisableAllLayers() {
        while (MenuLayers.Count > 0) {
            var layer = MenuLayers.Peek();
            layer.gameObject.SetActive(false);
            RemoveLayer(layer);
        }
    }
}
