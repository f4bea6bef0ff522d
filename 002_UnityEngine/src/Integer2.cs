using System;
using UnityEngine;

/// <summary>
/// A serializable pair of ints.
/// </summary>
[Serializable]
public struct Integer2
{
    public int x, y;

    public static explicit operator Integer2(Vector2Int v)
    {
        return new Integer2 { x = v.x, y = v.y };
    }
}
