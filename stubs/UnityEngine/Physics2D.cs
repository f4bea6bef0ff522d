// Stand-in for the Unity engine (UnityEngine): 2D physics components (values stored; no solver, trigger messages come from the host).
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Static = 2 }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;

        /// <summary>Forces added since the last physics step; no step runs, so they add up.</summary>
        public Vector2 totalForce { get; set; }

        public void AddForce(Vector2 force) => totalForce += force;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        /// <summary>The Rigidbody2D on this object or its nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class PolygonCollider2D : Collider2D { }

    public class RelativeJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool autoConfigureOffset { get; set; } = true;
        public float maxForce { get; set; } = 10000f;
        public float maxTorque { get; set; } = 10000f;
        public float correctionScale { get; set; } = 0.3f;
        public Vector2 linearOffset { get; set; }
        /// <summary>In degrees.</summary>
        public float angularOffset { get; set; }
    }

    /// <summary>A ray cast result; default means nothing was hit.</summary>
    public struct RaycastHit2D
    {
        public Transform transform => null;
        public static implicit operator bool(RaycastHit2D hit) => false;
    }

    public static class Physics2D
    {
        /// <summary>The stand-in has no physics world, so no ray hits anything.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
    }
}
