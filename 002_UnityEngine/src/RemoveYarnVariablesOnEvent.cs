/*
 * When its event fires, removes each listed variable from VariableStorage and ignores the event
 * data.
 */
using System.Collections.Generic;

public class RemoveYarnVariablesOnEvent : OnEvent
{
    public List<string> VariableNames = new List<string>();

    public override void OnEventFunc(EventData data)
    {
        foreach (var variable in VariableNames)
            VariableStorage.RemoveVariable(variable);
    }
}
