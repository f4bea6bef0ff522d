/*
 * Invokes the UnityEvent that matches the world's time of day. On enable it fires once from
 * WorldManager's current time, then again each time the game session dispatches
 * "WorldTimeUpdated". OnEnable and OnDisable pair Connect with Disconnect, so the subscription
 * lasts only while the component is enabled. Because the class runs in edit mode, Start sets all
 * persistent listeners to RuntimeOnly.
 */
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class CallUnityEventsOnTimeChange : MonoBehaviour
{
    public UnityEvent OnMorning = new UnityEvent();
    public UnityEvent OnAfternoon = new UnityEvent();
    public UnityEvent OnNight = new UnityEvent();

    // Start is called before the first frame update
    void Start()
    {
        OnMorning.SetAllPersistantListenerStates(UnityEventCallState.RuntimeOnly);
        OnAfternoon.SetAllPersistantListenerStates(UnityEventCallState.RuntimeOnly);
        OnNight.SetAllPersistantListenerStates(UnityEventCallState.RuntimeOnly);
    }

    private void OnEnable()
    {
        EventSystem.Connect(Game.GameSession, "WorldTimeUpdated", OnWorldTimeUpdated);

        // Firing straight away applies the current time's event without waiting for the next
        // update.
        SwitchBasedOnTime(WorldManager.Instance.CurrentTime);
    }

    private void OnDisable()
    {
        EventSystem.Disconnect(Game.GameSession, "WorldTimeUpdated", OnWorldTimeUpdated);
    }

    private void OnWorldTimeUpdated(EventData obj)
    {
        var evt = obj as EventData<WorldManager.WorldTime>;

        SwitchBasedOnTime((WorldManager.WorldTime)evt);
    }

    void SwitchBasedOnTime(WorldManager.WorldTime newTime)
    {
        switch (newTime)
        {
            // Any other WorldTime value invokes nothing.
            default:
                break;
            case WorldManager.WorldTime.Morning:
                OnMorning.Invoke();
                break;
            case WorldManager.WorldTime.Afternoon:
                OnAfternoon.Invoke();
                break;
            case WorldManager.WorldTime.Night:
                OnNight.Invoke();
                break;
        }
    }
}
