/*
 * Cycles a string property through a list each time the event fires, with the property's starting
 * value appended in Awake. If the delegate or its property is missing, Awake logs an error and
 * returns before the enumerator is set up.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UEAT;
using UnityEngine;
using static Utility.DebugUtility;

public class CycleStringOnEvent : OnEvent {
  public List<string> VariableList = new List<string>(0);

  public List<string>.Enumerator NextString;

  public StringPropertyDelegate StringToCycle;

  public override void Awake() {
    base.Awake();

    if(StringToCycle == null || StringToCycle.PropInfo == null) {
      Debug.LogError("Cannot cycle invalid color.", gameObject);
      return;
    }

    VariableList.Add(StringToCycle.GetValue());

    NextString = VariableList.GetEnumerator();
    NextString.MoveNext();
  }

  public override void OnEventFunc(EventData data) {
    StringToCycle.SetValue(NextString.Current);
    if(!NextString.MoveNext()) {
      NextString = VariableList.GetEnumerator();
      NextString.MoveNext();
    }
  }
}
