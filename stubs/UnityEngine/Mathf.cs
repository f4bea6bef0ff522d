// Stand-in for the Unity engine (UnityEngine): Mathf and Random.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Float maths with Unity's rules (Lerp clamps t, Sign(0) is 1).</summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = (float)Math.PI / 180f;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) => Math.Abs(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Round(float f) => (float)Math.Round(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Min(params float[] values) => values.Length == 0 ? 0f : values.Min();
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(params float[] values) => values.Length == 0 ? 0f : values.Max();
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);

        /// <summary>The turn in degrees from current to target the shorter way round, in (-180, 180].</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = target - current;
            delta -= (float)Math.Floor(delta / 360f) * 360f;
            return delta > 180f ? delta - 360f : delta;
        }

        /// <summary>Lerps between angles in degrees along the shorter way round.</summary>
        public static float LerpAngle(float a, float b, float t)
        {
            float delta = b - a;
            delta -= (float)Math.Floor(delta / 360f) * 360f;
            if (delta > 180f) delta -= 360f;
            return a + delta * Clamp01(t);
        }
    }

    /// <summary>Unity's global random source.</summary>
    public static class Random
    {
        static readonly System.Random Source = new System.Random();

        /// <summary>A float in [min, max].</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (float)Source.NextDouble();

        /// <summary>An int in [min, max); min when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? Source.Next(minInclusive, maxExclusive) : minInclusive;
    }
}
