/*
 * Event payload with the previous and new render resolution. It stores them as Value and Value2 of
 * the two-value base EventData and exposes them under clearer names.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine.UI;
using ActionSystem;
using TMPro;
using Coroutine = System.Collections.IEnumerator;
using UnityEngine.SceneManagement;

public class ResolutionEventData : EventData<Vector2Int, Vector2Int>
{
    public Vector2Int PreviousRes => Value;
    public Vector2Int NewRes => Value2;

    public ResolutionEventData(Vector2Int previousRes, Vector2Int currentRes) : base(previousRes, currentRes) {}
}
