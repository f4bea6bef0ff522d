// Stand-in for the Unity engine (UnityEngine): Rect, Vector2Int, LayerMask and Space.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A rectangle from a position (its minimum corner) and a size.</summary>
    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
    }

    /// <summary>An axis-aligned box.</summary>
    [Serializable]
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size * 0.5f;

        /// <summary>Grows to contain the other box.</summary>
        public void Encapsulate(Bounds b)
        {
            Vector3 min = center - extents, max = center + extents, bmin = b.center - b.extents, bmax = b.center + b.extents;
            min = new Vector3(Math.Min(min.x, bmin.x), Math.Min(min.y, bmin.y), Math.Min(min.z, bmin.z));
            max = new Vector3(Math.Max(max.x, bmax.x), Math.Max(max.y, bmax.y), Math.Max(max.z, bmax.z));
            center = (min + max) * 0.5f;
            size = max - min;
        }
    }

    /// <summary>A 2D vector of ints.</summary>
    [Serializable]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
        public bool Equals(Vector2Int o) => this == o;
        public override bool Equals(object o) => o is Vector2Int v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x}, {y})";
    }

    /// <summary>Layer numbers and masks by name; layer names get numbers on first use.</summary>
    [Serializable]
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        /// <summary>The layer's number; a name not seen before gets the next free user layer (8 on).</summary>
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count == 32) return -1;
            names.Add(layerName);
            return names.Count - 1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
                if (NameToLayer(n) is int layer and >= 0) mask |= 1 << layer;
            return mask;
        }
    }

    /// <summary>Whether a transform operation works in local or world axes.</summary>
    public enum Space { World, Self }
}
