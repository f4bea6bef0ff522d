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
            newEulers = transform.localEulerAngles;
        }
        else
        {
            newEulers = transform.eulerAngles;
        }

        if (ClampXYZ.x)
        { 
            newEulers.x = ClampAngle(newEulers.x, MinRotation.x, MaxRotation.x);
        }
        if (ClampXYZ.y)
        {
            newEulers.y = ClampAngle(newEulers.y, MinRotation.y, MaxRotation.y);
        }
        if (ClampXYZ.z)
        {
            newEulers.z = ClampAngle(newEulers.z, MinRotation.z, MaxRotation.z);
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

    // Unity reads Euler angles back in the range 0 to 360, so the angle is first taken within 180
    // of the range's middle: with a range of -45 to 45, a rotation of -30 (read as 330) stays -30.
    static float ClampAngle(float angle, float min, float max)
    {
        float middle = (min + max) / 2f;
        return Mathf.Clamp(middle + Mathf.DeltaAngle(middle, angle), min, max);
    }
}
