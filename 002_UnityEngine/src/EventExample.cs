using UnityEngine;

public class EventExample : MonoBehaviour
{
    public Events ListenEvent = Events.DefaultEvent;

    void Start()
    {
        // Connecting must come before sending, or the dispatch finds no SayHello handler.
        EventSystem.EventConnect(gameObject, "HelloEvent", SayHello); //Add SayHello to be called when HelloEvent is dispatched
        EventSystem.EventSend(gameObject, "HelloEvent", new CustomEventData(5)); //Dispatch HelloEvent
    }

    void SayHello(EventData data)
    {
        // The cast throws InvalidCastException if HelloEvent is ever sent with another EventData
        // type.
        CustomEventData evt = (CustomEventData)data;
        Debug.Log("Hello World"); //Print hello world because event was dispatched
        Debug.Log(evt.StoredInt);
    }


}


public class CustomEventData : EventData
{
    public int StoredInt;
    public CustomEventData(int val)
    {
        StoredInt = val;
    }
}
