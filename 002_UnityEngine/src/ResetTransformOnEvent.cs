/*
 * Records this object's world position, world rotation and local scale in Awake. Each time the
 * event fires, restores whichever parts are selected, unless the component is inactive or
 * disabled.
 */
using System;
using UnityEngine;

public class ResetTransformOnEvent : OnEvent
{
    public bool ResetPosition = true;
    public bool ResetRotation = true;
    public bool ResetScale = true;

    /// <summary>
    /// Not serialized, so each Awake takes a fresh snapshot from the scene.
    /// </summary>
    [NonSerialized]
    public Vector3 InitialPosition;
    [NonSerialized]
    public Quaternion InitialRotation;
    [NonSerialized]
    public Vector3 InitialScale;

    public override void Awake()
    {
        base.Awake();

        InitialPosition = transform.position;
        InitialRotation = transform.rotation;
        InitialScale = transform.localScale;
    }

    public override void OnEventFunc(EventData data)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (ResetPosition)
        {
            transform.position = InitialPosition;
        }
        if (ResetRotation)
        {
            transform.rotation = InitialRotation;
        }
        if (ResetScale)
        {
            transform.localScale = InitialScale;
        }
    }
}
