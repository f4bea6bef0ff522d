using UnityEngine;

/// <summary>
/// The game session: the object that carries the global events, and the pause state.
/// </summary>
public static class Game
{
    private static GameObject _GameSession;

    /// <summary>
    /// Created on first use (and again if it was destroyed) and kept across scene loads. Every
    /// frame it sends Events.Update, "LogicUpdate" (while not paused) and Events.LateUpdate, and
    /// ticks the auto-updated action groups.
    /// </summary>
    public static GameObject GameSession
    {
        get
        {
            if (_GameSession == null)
            {
                Paused = false;
                ActionSystem.ActionGroup.AutoGroups.Clear();
                _GameSession = new GameObject("GameSession");
                Object.DontDestroyOnLoad(_GameSession);
                _GameSession.AddComponent<SessionRunner>();
            }
            return _GameSession;
        }
    }

    /// <summary>Game logic is paused (pause menu, room change, loading a save).</summary>
    public static bool Paused { get; set; }

    /// <summary>Multiplier for game-time motion: 1, or 0 while paused.</summary>
    public static float GameTimeScale => Paused ? 0f : 1f;

    private class SessionRunner : MonoBehaviour
    {
        private void Update()
        {
            gameObject.DispatchEvent(Events.Update);
            if (!Paused)
            {
                gameObject.DispatchEvent("LogicUpdate");
            }
            ActionSystem.ActionGroup.UpdateAutoGroups(Time.deltaTime);
        }

        private void LateUpdate()
        {
            gameObject.DispatchEvent(Events.LateUpdate);
        }
    }
}
