using System;

/// <summary>
/// Two serializable flags.
/// </summary>
[Serializable]
public struct Boolean2
{
    public bool x, y;

    public Boolean2(bool x, bool y)
    {
        this.x = x;
        this.y = y;
    }
}
