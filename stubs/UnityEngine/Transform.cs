// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of a GameObject, and its place in the hierarchy.</summary>
    public class Transform : Component, IEnumerable
    {
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [System.NonSerialized] Transform parentValue;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition;
            localRotation = t.localRotation;
            localScale = t.localScale;
        }

        public Transform parent { get => parentValue; set => SetParent(value, true); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves under <paramref name="p"/> as its last child; activation follows the new parent.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            LifeCycle.Sync(gameObject);
        }

        /// <summary>Re-links the hierarchy without keeping the world position or syncing activation.</summary>
        internal void SetParentRaw(Transform p)
        {
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
        }

        static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>A world direction and length in local space (rotation and scale undone, position ignored).</summary>
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentValue == null ? local : parentValue.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = (parentValue == null ? p : parentValue.InverseTransformPoint(p)) - localPosition;
            q = Quaternion.Inverse(localRotation) * q;
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here; in Unity this also reorders root objects in
            // their scene.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(System.Math.Clamp(index, 0, parentValue.children.Count), this);
        }
    }

    /// <summary>A Transform with the rectangle layout of UI objects (values stored; no layout pass).</summary>
    public sealed class RectTransform : Transform
    {
        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f), pivotValue = new Vector2(0.5f, 0.5f), sizeDeltaValue = new Vector2(100, 100);

        public Vector2 anchorMin { get => anchorMinValue; set => Change(ref anchorMinValue, value); }
        public Vector2 anchorMax { get => anchorMaxValue; set => Change(ref anchorMaxValue, value); }
        public Vector2 pivot { get => pivotValue; set => Change(ref pivotValue, value); }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => Change(ref sizeDeltaValue, value); }

        /// <summary>A new value sends OnRectTransformDimensionsChange to the awake components of an active object.</summary>
        void Change(ref Vector2 field, Vector2 value)
        {
            if (field == value) return;
            field = value;
            if (gameObject.activeInHierarchy)
                foreach (Component c in gameObject.components.FindAll(c => c.awoken))
                    LifeCycle.Invoke(c, "OnRectTransformDimensionsChange");
        }

        public Vector2 anchoredPosition
        {
            // Here anchoredPosition is just localPosition's x and y. In Unity it is measured from
            // the anchors' reference point, so the two differ unless that point is at the parent's
            // pivot.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>The rectangle in local space: sizeDelta plus the anchors' share of the parent's size, placed by the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(ParentSize, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        public enum Axis { Horizontal, Vertical }

        /// <summary>Sets the rect's width or height by changing sizeDelta.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 d = sizeDelta;
            int i = (int)axis;
            d[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = d;
        }
    }
}
