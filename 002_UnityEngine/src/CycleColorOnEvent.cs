/*
 * Cycles a color property through a list each time the event fires. Awake appends the property's
 * starting value to the list, so for a list of red and blue, events set red, then blue, then the
 * original color, then red again.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UEAT;
using UnityEngine;
using static Utility.DebugUtility;

public class CycleColorOnEvent : OnEvent {
  public List<Color> VariableList = new List<Color>(0);

  public List<Color>.Enumerator NextColor;

  public ColorPropertyDelegate ColorToCycle;

  public override void Awake() {
    base.Awake();

    if(ColorToCycle == null || ColorToCycle.PropInfo == null) {
      Debug.LogError("Cannot cycle invalid color.", gameObject);
    }

    VariableList.Add(ColorToCycle.GetValue());

    NextColor = VariableList.GetEnumerator();
    NextColor.MoveNext();
  }

  public override void OnEventFunc(EventData data) {
    ColorToCycle.SetValue(NextColor.Current);
    if(!NextColor.MoveNext()) {
      NextColor = VariableList.GetEnumerator();
      NextColor.MoveNext();
    }
  }
}
