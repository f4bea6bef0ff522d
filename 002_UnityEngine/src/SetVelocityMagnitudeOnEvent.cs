using UnityEngine; 
using UnityEngine.EventSystems; 

/// <summary>
/// This sets the velocity magnitude of the attached object to VelocityMagnitude.
/// Useful for crafting gimmick mechanics that angular jump at a constant speed.
/// </summary>
public class SetVelocityMagnitudeOnEvent : OnEvent
{
    private Rigidbody2D Body2D;

    public float VelocityMagnitude = 1.0f;

    public override void Start()
    {
        base.Start();
        Body2D = GetComponent<Rigidbody2D>();
    }

    public override void OnEventFunc(EventData data)
    {
        // Direction is kept and only speed is replaced. A body at rest stays at rest, since a zero
        // vector normalises to zero.
        Body2D.velocity = Body2D.velocity.normalized * VelocityMagnitude;
    }
}
