using System;

/// <summary>
/// Three serializable flags, one per axis.
/// </summary>
[Serializable]
public struct Boolean3
{
    public bool x, y, z;

    public Boolean3(bool x, bool y, bool z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}
