// Stand-in for the Unity engine (UnityEngine): AnimationCurve and Keyframe (Hermite evaluation).
using System;

namespace UnityEngine
{
    /// <summary>One key of a curve: time, value and the slopes either side.</summary>
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        internal float Time => m_Time;
        internal float Value => m_Value;
        internal float In => m_InTangent;
        internal float Out => m_OutTangent;
    }

    /// <summary>A curve through keys, held at its end values outside them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;

        public AnimationCurve(params Keyframe[] keys) { m_Curve = keys ?? new Keyframe[0]; }

        /// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k == null || k.Length == 0) return 0f;
            if (time <= k[0].Time) return k[0].Value;
            for (int i = 1; i < k.Length; i++)
            {
                if (time > k[i].Time) continue;
                Keyframe a = k[i - 1], b = k[i];
                float dt = b.Time - a.Time, s = (time - a.Time) / dt, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.Value + (s3 - 2 * s2 + s) * a.Out * dt
                    + (3 * s2 - 2 * s3) * b.Value + (s3 - s2) * b.In * dt;
            }
            return k[k.Length - 1].Value;
        }
    }
}
