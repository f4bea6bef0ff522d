/*
 * Replaces a TextMesh's text after Delay seconds when the event fires, putting a StringEvent's
 * Value in place of each "{0}" in NewText.
 */
using UnityEngine;
using TMPro;
using System.Linq.Expressions;

using ActionSystem;

public class EditTextOnEvent : EditOnEvent
{
    [TextArea]
    public string NewText = "";
    /// <summary>
    /// Holds the text worked out when the event arrives, so SetText writes that value when the
    /// sequence calls it later.
    /// </summary>
    string ActualNewText;
    public float Delay = 0;

    TextMesh Mesh;
    public override void Awake()
    {
        base.Awake();
        Mesh = GetComponent<TextMesh>();
    }

    public override void OnEventFunc(EventData data)
    {
        ActualNewText = NewText;

        if (data is StringEvent evt)
        {
            ActualNewText = NewText.Replace("{0}", evt.Value);
        }

        var sequence = Action.Sequence(Actions);

        Action.Delay(sequence, Delay);
        
        Action.Call(sequence, SetText);


        EditChecks(sequence);
    }


    void SetText()
    {
        Mesh.text = ActualNewText;
    }
}
