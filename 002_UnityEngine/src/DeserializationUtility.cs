/*
 * Binds a GameObject to a Yarn variable and an event whose names are built from the object's name,
 * for UnityEvent setters to drive. With the default formats, an object named Door maps to
 * Object_Door and Event_Door.
 */
using UnityEngine;
using Yarn;

public class DeserializationUtility : UnityEventUtility
{
    public string VariableFormat = "Object_{0}";
    public string EventFormat = "Event_{0}";

    public bool RemoveVariableOnDestroy;

    public string VariableName => string.Format(VariableFormat, gameObject.name);
    public string EventName => string.Format(EventFormat, gameObject.name);

    public Value YarnVariable
	{
        get
		{
			// The TryGetVariable result is ignored, so a missing variable yields whatever the out
			// value holds.
			VariableStorage.TryGetVariable(VariableName, out Yarn.Value value);
			return value;
		}
        }

    public bool SetActiveToVariableEqualsValue
		{
        set
		{
			gameObject.SetActive(YarnVariable.AsBool == value);
		}
    }

    public void RemoveVariable()
    {
        VariableStorage.RemoveVariable(VariableName);
    }

    public bool DispatchEventIfVariableAsBool
        {
        set
        {
            if(YarnVariable.AsBool == value)
            {
                EventSystem.DispatchEvent(gameObject, EventName);
            }
        }
        }

    void OnDestroy()
    {
        if(RemoveVariableOnDestroy)
        {
            RemoveVariable();
        }
    }
}
