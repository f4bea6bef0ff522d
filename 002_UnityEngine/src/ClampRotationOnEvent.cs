using UnityEngine;

/// <summary>
/// Clamp a range of rotations.
/// </summary>
public class ClampRotationOnEvent : OnEvent
{
    public Space TransformSpace = Space.Self;

    [CustomNames(new string[] { }, true, EditorNameFlags.AllSame)]
    public Boolean3 ClampXYZ = new Boolean3(false, false, true);

    public Vector3 MinRotation;

    public Vector3 MaxRotation;

    public override void OnEventFunc(EventData data)
    {
        Vector3 newEulers;
        if (TransformSpace == Space.Self)
        {
            // Unity reads Euler angles back in the range 0 to 360. A rotation of -30 reads as 330,
            // so a range of -45 to 45 clamps it to 45.
            newEulers = transform.localEulerAngles;
        }
        else
        {
            newEulers = transform.eulerAngles;
        }

        if (ClampXYZ.x)
        { 
            newEulers.x = Mathf.Clamp(newEulers.x, MinRotation.x, MaxRotation.x);
        }
        if (ClampXYZ.y)
        {
            newEulers.y = Mathf.Clamp(newEulers.y, MinRotation.y, MaxRotation.y);
        }
        if (ClampXYZ.z)
        {
            newEulers.z = Mathf.Clamp(newEulers.z, MinRotation.z, MaxRotation.z);
        }

        if (TransformSpace == Space.Self)
        {
            // Writing Euler angles rebuilds the whole rotation, so the unclamped axes may read
            // back differently.
            transform.localEulerAngles = newEulers;
        }
        else
        {
            transform.eulerAngles = newEulers;
        }
    }
}
