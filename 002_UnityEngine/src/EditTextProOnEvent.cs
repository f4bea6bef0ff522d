/*
 * Sets the text of a TMP_Text, or of a TMP_InputField on the same object if there is none, when
 * the event fires, putting a StringEvent's Value in place of "{0}". With a nonzero Delay the write
 * goes through an action sequence; with zero it happens at once.
 */
using UnityEngine;
using TMPro;
using System.Linq.Expressions;

using ActionSystem;

public class EditTextProOnEvent : EditOnEvent
{
    [TextArea]
    public string NewText = "";
    string ActualNewText;
    public float Delay = 0;

    TMP_Text Mesh;
    public override void Awake()
    {
        base.Awake();
        Mesh = GetComponent<TMP_Text>();

    }

    public override void OnEventFunc(EventData data)
    {
        ActualNewText = NewText;

        if(data is StringEvent evt)
        {
            ActualNewText = NewText.Replace("{0}", evt.Value);
        }

        // Zero delay skips the sequence: the text is written immediately and DispatchEvent is
        // called here when DispatchEvents is set.
        if(Delay != 0)
        {
            var sequence = Action.Sequence(Actions);

            Action.Delay(sequence, Delay);
            
            Action.Call(sequence, SetText);


            EditChecks(sequence);
        }
        else
        {
            SetText();

            if (DispatchEvents)
            {
                DispatchEvent();
            }
            
        }
    }

    void SetText()
    {
        if (Mesh)
        {
            Mesh.text = ActualNewText;
        }
        else
        {
            TMP_InputField field = GetComponent<TMP_InputField>();
            field.text = ActualNewText;
            field.ForceLabelUpdate();
        }

    }
}
