/*
 * Cycles this GameObject's layer through a list each time the event fires, with the starting layer
 * appended in Awake. The Layer struct wraps a layer index and converts implicitly to and from int,
 * so gameObject.layer can be read into the list and assigned back from it.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UEAT;
using UnityEngine;
using static Utility.DebugUtility;

public class CycleLayerOnEvent : OnEvent {
  public List<Layer> VariableList = new List<Layer>(0);

  public List<Layer>.Enumerator NextLayer;

  public override void Awake() {
    base.Awake();

    VariableList.Add(gameObject.layer);

    NextLayer = VariableList.GetEnumerator();
    NextLayer.MoveNext();
  }

  public override void OnEventFunc(EventData data) {
    gameObject.layer = NextLayer.Current;
    if(!NextLayer.MoveNext()) {
      NextLayer = VariableList.GetEnumerator();
      NextLayer.MoveNext();
    }
  }
}


[Serializable]
public struct Layer {
  public int LayerIndex;

  public Layer(int layerIndex) {
    LayerIndex = layerIndex;
  }

  public static implicit operator int(Layer layer) {
    return layer.LayerIndex;
  }

  public static implicit operator Layer(int layer) {
    return new Layer(layer);
  }
}
