/*
 * Captures world position, world rotation and local scale from a transform and writes the same
 * three back.
 */
using System;
using UnityEngine;

/// <summary>
/// Helper struct to copy/paste transform data.
/// </summary>
[Serializable]
public struct TransformInfo
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;

    public TransformInfo(Transform comp)
    {
        Position = comp.position;
        Rotation = comp.rotation;
        // Local scale, unlike the world-space pair above, so a differently scaled parent changes
        // the pasted size.
        Scale = comp.localScale;
    }


    public void CopyTo(Transform comp)
    {
        comp.position = Position;
        comp.rotation = Rotation;
        comp.localScale = Scale;
    }
}
