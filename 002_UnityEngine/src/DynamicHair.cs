/*
 * Turns the transforms under this object into a 2D physics chain. Walking down from the direct
 * children, the node at RootDepth becomes a static anchor, and each deeper node gets a dynamic
 * Rigidbody2D and a RelativeJoint2D tied to its parent's body. Body and joint values are
 * interpolated between StartSettings and EndSettings through LerpCurve by depth, and there are
 * optional per-node GhostTriggerMultiplier and InteractionMinicon components. In play mode, nodes
 * at or past StartUnparentDepth are moved under the enclosing Room. Hierarchy remembers where they
 * came from, so UpdateSettings can put them back, rebuild, and detach them again.
 */
using ActionSystem;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class DynamicHair : MonoBehaviour
{
    public HairSettings StartSettings = new HairSettings();
    public HairSettings EndSettings = new HairSettings();
    [System.NonSerialized]
    public List<ParentChildPair> Hierarchy = new List<ParentChildPair>();
    public Curve LerpCurve = Ease.Linear;
    public int RootDepth;
    public int StartUnparentDepth;
    public List<Transform> IgnoredParents = new List<Transform>();

    public GhostTriggerSettings StartGhostTriggerSettings = new GhostTriggerSettings();
    public GhostTriggerSettings EndGhostTriggerSettings = new GhostTriggerSettings();
    public bool AddGhostTriggerScale;

    public MiniconSettings MouseMiniconSettings = new MiniconSettings();
    public bool ChangeMinicon;

    int MaxDepth;

    [System.Serializable]
    public struct ParentChildPair
    {
        public Transform Parent;
        public Transform Child;
        public Vector3 LocalPosition;

        public ParentChildPair(Transform child)
        {
            Parent = child.parent;
            Child = child;
            LocalPosition = child.transform.localPosition;
        }
    }

    [System.Serializable]
    public class HairSettings
    {
        public float Mass = 1f;
        public float Drag = 5f;
        public float AngularDrag = 50f;
        public float MaxForce = 50000f;
        public float MaxTorque = 50000f;
        public float CorrectionScale = 0.3f;
    }

    [System.Serializable]
    public class GhostTriggerSettings
    {
        public bool OverrideMaxForce;
        public float ForceMultiplier = 1f;
        public float XMultiplier = 1f;
        public float YMultiplier = 1f;
        public float MaxForce = 100000f;
    }

    [System.Serializable]
    public class MiniconSettings
    {
        public Sprite MouseEnterSprite;
        public Sprite MouseDownSprite;
    }

    private void OnEnable()
    {
        CreateChildren();

        // In edit mode the components are set up, but the hierarchy is left intact.
        if (Application.isPlaying == true)
            UnparentChildren();
    }

    private void CreateChildren()
    {
        MaxDepth = transform.GetDepth();

        Hierarchy.Clear();

        foreach (Transform trans in transform)
        {
            ApplySettingsToChildrenRecursive(trans, 0);
        }
    }

    private void UpdateSettings()
    {
        // Reparenting first puts detached nodes back under this object so CreateChildren can walk
        // the full tree; otherwise they would be missed while they sit under the room.
        ReparentChildren();
        CreateChildren();
        UnparentChildren();
    }

    private void OnValidate()
    {
        int max = transform.GetDepth();
        RootDepth = Mathf.Clamp(RootDepth, 0, max);
        // Keeps 0 ≤ RootDepth ≤ StartUnparentDepth ≤ the reported depth, so detaching never starts
        // above the anchor.
        StartUnparentDepth = Mathf.Clamp(StartUnparentDepth, RootDepth, max);
    }

    private void ApplySettingsToChildrenRecursive(Transform root, int depth)
    {
        // Returning before the recursion below skips the ignored transform's whole subtree.
        if (IgnoredParents.Contains(root))
            return;

        // The direct children of this object are depth 0. With MaxDepth 4, a node at depth 2
        // samples the curve at 0.5, halfway between the start and end values.
        float ratio = (float)depth / (float)MaxDepth;

        if (depth > RootDepth)
        {
            AddSettings(root.gameObject, ratio);

            // Shallower dynamic nodes stay parented; only these deeper ones are recorded for
            // detaching.
            if (depth >= StartUnparentDepth)
            {
                Hierarchy.Add(new ParentChildPair(root));
            }
        }
        else if (depth == RootDepth)
        {
            // The node at exactly RootDepth is the fixed anchor the first dynamic layer is jointed
            // to; nodes above it get no physics.
            var body = root.GetOrAddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Static;
        }

        // Parents are handled before their children, so each child's AddSettings finds the
        // Rigidbody2D its joint connects to already on the parent.
        foreach (Transform trans in root)
        {
            ApplySettingsToChildrenRecursive(trans, depth + 1);
        }
    }

    private void AddSettings(GameObject obj, float ratio)
    {
        var rigidBody = obj.GetOrAddComponent<Rigidbody2D>();

        rigidBody.bodyType = RigidbodyType2D.Dynamic;
        rigidBody.mass = LerpCurve.Sample(ratio, StartSettings.Mass, EndSettings.Mass);
        rigidBody.drag = LerpCurve.Sample(ratio, StartSettings.Drag, EndSettings.Drag);
        rigidBody.angularDrag = LerpCurve.Sample(ratio, StartSettings.AngularDrag, EndSettings.AngularDrag);

        var relJoint = obj.GetOrAddComponent<RelativeJoint2D>();

        relJoint.connectedBody = obj.transform.parent.GetComponent<Rigidbody2D>();
        relJoint.autoConfigureOffset = false;

        relJoint.maxForce = LerpCurve.Sample(ratio, StartSettings.MaxForce, EndSettings.MaxForce);
        relJoint.maxTorque = LerpCurve.Sample(ratio, StartSettings.MaxTorque, EndSettings.MaxTorque);
        relJoint.correctionScale = LerpCurve.Sample(ratio, StartSettings.CorrectionScale, EndSettings.CorrectionScale);

        var objZAngle = obj.transform.eulerAngles.z;
        var parentZAngle = obj.transform.parent.eulerAngles.z;
        // The bone's rest angle to its parent, the short way round: 350 under 10 gives -20.
        var angleDif = Mathf.DeltaAngle(parentZAngle, objZAngle);

        relJoint.angularOffset = angleDif;

        // The offset is inversed because we're saying where the parent is to the child, not vice versa.
        var parentPosition = (Vector2)obj.transform.parent.position;
        // InverseTransformVector includes this object's scale, and multiplying by lossyScale
        // cancels it. With scale 2 and no rotation, a world gap of (4,0) becomes (2,0) locally,
        // then (4,0) again.
        var offset = (Vector2)obj.transform.InverseTransformVector(parentPosition - (Vector2)obj.transform.position);

        offset.Scale(obj.transform.lossyScale);
        relJoint.linearOffset = offset;
		
		
		if (AddGhostTriggerScale)
        {
            var ghostTriggerScale = obj.GetOrAddComponent<GhostTriggerMultiplier>();

            ghostTriggerScale.ForceMultiplier = LerpCurve.Sample(ratio, StartGhostTriggerSettings.ForceMultiplier, EndGhostTriggerSettings.ForceMultiplier);
            ghostTriggerScale.MaxForce = LerpCurve.Sample(ratio, StartGhostTriggerSettings.MaxForce, EndGhostTriggerSettings.MaxForce);
            ghostTriggerScale.XMultiplier = LerpCurve.Sample(ratio, StartGhostTriggerSettings.XMultiplier, EndGhostTriggerSettings.XMultiplier);
            ghostTriggerScale.YMultiplier = LerpCurve.Sample(ratio, StartGhostTriggerSettings.YMultiplier, EndGhostTriggerSettings.YMultiplier);
            // The flag is lerped as 0 or 1 and cut at 0.5; with a linear curve from false to true,
            // nodes past ratio 0.5 get true.
            ghostTriggerScale.OverrideMaxForce = LerpCurve.Sample(ratio, StartGhostTriggerSettings.OverrideMaxForce ? 1f : 0f, EndGhostTriggerSettings.OverrideMaxForce ? 1f : 0f) > 0.5f;
        }

        if (ChangeMinicon == true)
        {
            var minicon = obj.GetOrAddComponent<InteractionMinicon>();
            minicon.MouseDownSprite = MouseMiniconSettings.MouseDownSprite;
            minicon.MouseEnterSprite = MouseMiniconSettings.MouseEnterSprite;
        }
    }

    private void UnparentChildren()
    {
        var room = GetComponentInParent<Room>();

        foreach (var pair in Hierarchy)
        {
            // Assigning parent keeps the world position, so nodes stay where they are but no
            // longer follow the old parent's transform; the joints hold the chain instead.
            pair.Child.parent = room.transform;
        }
    }

    private void ReparentChildren()
    {
        foreach (var pair in Hierarchy)
        {
            pair.Child.parent = pair.Parent;
            // Local position is restored after the parent so it is read in the original parent's
            // space; rotation is not restored.
            pair.Child.localPosition = pair.LocalPosition;
        }
    }
}
