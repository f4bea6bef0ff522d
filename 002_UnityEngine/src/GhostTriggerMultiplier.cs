/*
 * Holds per-object values that GhostTrigger reads to scale its push and optionally replace its
 * force cap.
 */
using UnityEngine;

public class GhostTriggerMultiplier : MonoBehaviour
{
    public bool OverrideMaxForce;
    public float ForceMultiplier = 1f;
    public float XMultiplier = 1f;
    public float YMultiplier = 1f;
    public float MaxForce = 100000f;
}
