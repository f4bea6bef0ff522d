/*
 * Each time the object is enabled, builds one editable input field under this transform for every
 * entry in GameGlobals.Instance.Labels. Finishing an edit renames both the label's ActualName and
 * the spawned object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a shortened way of grabbing labels, with their private enemy id names.
/// </summary>
[DefaultUnityInspector]
public class CharacterLabels : MonoBehaviour
{
    public InputFieldObject InputFieldPrefab;
    List<InputFieldObject> Labels = new List<InputFieldObject>();
    private void OnEnable() 
    {
        foreach(var label in GameGlobals.Instance.Labels)
        {
            var inputField = Instantiate(InputFieldPrefab.gameObject, transform).GetComponent<InputFieldObject>();
            inputField.gameObject.name = label.ActualName;
            inputField.InputField.text = label.ActualName;

            //listen to the input
            inputField.InputField.onEndEdit.AddListener((string newName) =>
            {
                label.ActualName = newName;
                inputField.gameObject.name = newName;
            });


            Labels.Add(inputField);
        }
    }
    /// <summary>
    /// Destroying and clearing the spawned fields here keeps the next enable from duplicating them.
    /// </summary>
    private void OnDisable() 
    {
        foreach(var label in Labels)
        {
            Destroy(label.gameObject);
        }
        Labels.Clear();
    }
}
