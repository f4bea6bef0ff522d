/*
 * Fades a name prompt in and out, and on submit turns the typed text into full, first and last
 * name variables for the dialogue system. Update advances a fragment built from the prompt
 * variable with a 0.1 delay and copies its alpha to the canvas group. Submitting clears that
 * variable and starts the confirm dialogue.
 */
using System;
using UnityEngine;

public class EnterName : MonoBehaviour
{

    [SerializeField]
    private CanvasGroup _nameInputGroup;

    public string DefaultName = "Indigo Tango";
    private const string VAR_NAME = "$IntroDream_ShowNamePrompt";

    public BoundVariableFragment _frg =
        new BoundVariableFragment(VAR_NAME, delay: 0.1f);

    public void SubmitName(string name)
    {
        name = name.Trim();
        // The trim runs before the 20-character cut and the blank check runs after it, so blank
        // input falls back to DefaultName.
        name = name.Length <= 20 ? name : name.Substring(0, 20);
        if (string.IsNullOrWhiteSpace(name))
        {
            name = DefaultName;
        }

        string[] nameSplice = name.Split(' ');
        string firstName = "";
        string lastName = "";
        // A single word fills both the first and the last name. Otherwise "Ann Marie Lee" gives a
        // first name of "Ann" and a last name of "Marie Lee".
        if (nameSplice.Length == 1)
        {
            firstName = name;
            lastName = name;
        }
        else
        {
            firstName = nameSplice[0];

            for (int i = 1; i < nameSplice.Length; i++)
            {
                lastName += nameSplice[i];

                if (nameSplice.Length - 1 != i)
                {
                    lastName += " ";
                }
            }
        }

        VariableStorage.SetVariable("$MC_name", new Yarn.Value(name));
        VariableStorage.SetVariable("$MC_last", new Yarn.Value(lastName));
        VariableStorage.SetVariable("$MC_first", new Yarn.Value(firstName));
        VariableStorage.SetVariable(VAR_NAME, new Yarn.Value(false)); //hide UI
        Game.GameSession.DispatchEvent("StartDialogue", new StringEvent("IntroTrain_DreamConfirm"));
    }

    private void UpdateEffect()
    {
        _nameInputGroup.alpha = _frg.Alpha;
        _nameInputGroup.gameObject.SetActive(_frg.Alpha >= 0.01);
    }

    void Update()
    {
        _frg.Update(Time.deltaTime);

        UpdateEffect();
    }

    private void OnEnable()
    {
        _frg.Reset();

        UpdateEffect();
    }
}
