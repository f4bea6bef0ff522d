/*
 * Pushes any body that stays inside this trigger, by default only while the left mouse button is
 * held. The push is this object's velocity times ForceScale, adjusted by a GhostTriggerMultiplier
 * on the touched collider or its ancestors, then capped on each axis.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class GhostTrigger : MonoBehaviour
{
    public float ForceScale = 100f;
    public float MaxForce = 1000f;
    public bool OnlyOnMouseDown = true;

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!collision.attachedRigidbody) return;
        if (OnlyOnMouseDown && !InputManager.IsMouseDown(Mouse.LEFT)) return;

        var force = GetComponent<Rigidbody2D>().velocity * ForceScale;

        var ghostTriggerScale = collision.transform.GetComponentInParent<GhostTriggerMultiplier>();
        var maxForce = MaxForce;

        if (ghostTriggerScale)
        {
            force *= ghostTriggerScale.ForceMultiplier;
            force.x *= ghostTriggerScale.XMultiplier;
            force.y *= ghostTriggerScale.YMultiplier;
            maxForce = ghostTriggerScale.OverrideMaxForce ? ghostTriggerScale.MaxForce : maxForce;
        }

        // Each axis is capped in size but keeps its sign: an x of -1500 with a cap of 1000 becomes
        // -1000.
        force.x = Mathf.Sign(force.x) * Mathf.Min(Mathf.Abs(force.x), maxForce);
        force.y = Mathf.Sign(force.y) * Mathf.Min(Mathf.Abs(force.y), maxForce);

        collision.attachedRigidbody.AddForce(force);
    }
}
