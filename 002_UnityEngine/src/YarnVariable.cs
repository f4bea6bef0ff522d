/*
 * Wraps one named Yarn variable for inspector and UnityEvent use, with typed getters and setters
 * over VariableStorage. Setters do nothing when VariableName is empty, while getters read
 * regardless.
 */
using UnityEngine;
using Yarn;

public class YarnVariable : MonoBehaviour
{
	public string VariableName;
	public bool SetOnAwake;
	public Yarn.Value DefaultValue;

    /// <summary>
    /// Seeds the variable with DefaultValue at Start when SetOnAwake is set and a name is given.
    /// </summary>
    void Start()
    {
        if(SetOnAwake && !string.IsNullOrEmpty(VariableName))
        {
            VariableStorage.SetVariable(VariableName, DefaultValue);
        }    
    }
    public Value Value
    {
        get
        {
            return VariableStorage.GetVariable(VariableName);
        }
        set
        {
            if(!string.IsNullOrEmpty(VariableName))
                VariableStorage.SetVariable(VariableName, value);
        }
    }

    public bool BoolValue { 
        get
        {
            // Each typed getter converts the stored value with Yarn's AsBool, AsString or
            // AsNumber.
            return VariableStorage.GetVariable(VariableName).AsBool;
        }
        set
        {
            if (!string.IsNullOrEmpty(VariableName))
                VariableStorage.SetVariable(VariableName, new Value(value));
        }
    }

    public string StringValue {
        get
        {
            return VariableStorage.GetVariable(VariableName).AsString;
        }
        set
        {
            if (!string.IsNullOrEmpty(VariableName))
                VariableStorage.SetVariable(VariableName, new Value(value));
        }
    }

    public float FloatValue {
        get
        {
            return VariableStorage.GetVariable(VariableName).AsNumber;
        }
        set
        {
            if (!string.IsNullOrEmpty(VariableName))
                VariableStorage.SetVariable(VariableName, new Value(value));
        }
    }

    public int IntValue {
        get
        {
            // The cast truncates toward zero, so 2.9 reads as 2 and -2.9 as -2.
            return (int)VariableStorage.GetVariable(VariableName).AsNumber;
        }
        set
        {
            if (!string.IsNullOrEmpty(VariableName))
                VariableStorage.SetVariable(VariableName, new Value(value));
        }
    }
}
