// Headless stand-in for UnityEngine.AnimationCurve / Keyframe (Unity 4.x semantics).
// Evaluate uses Unity's cubic Hermite interpolation with the keys' tangents and clamps
// outside the key range (the default Clamp/ClampForever wrap modes).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    public class AnimationCurve
    {
        // Always kept sorted by time (stable for equal times).
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) m_Keys.AddRange(keys);
            Sort();
        }

        private void Sort()
        {
            // List.Sort is not stable; do a stable insertion sort (curves are small).
            for (int i = 1; i < m_Keys.Count; i++)
            {
                Keyframe k = m_Keys[i];
                int j = i - 1;
                while (j >= 0 && m_Keys[j].time > k.time)
                {
                    m_Keys[j + 1] = m_Keys[j];
                    j--;
                }
                m_Keys[j + 1] = k;
            }
        }

        // Returns a copy, like Unity; assigning replaces all keys (sorted).
        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                Sort();
            }
        }

        private static float Hermite(float t, float p0, float m0, float m1, float p1)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            float a = 2f * t3 - 3f * t2 + 1f;
            float b = t3 - 2f * t2 + t;
            float c = t3 - t2;
            float d = -2f * t3 + 3f * t2;
            return a * p0 + b * m0 + c * m1 + d * p1;
        }

        private static float EvaluateSegment(float time, Keyframe lhs, Keyframe rhs)
        {
            float dx = rhs.time - lhs.time;
            float m1, m2, t;
            if (dx != 0f)
            {
                t = (time - lhs.time) / dx;
                m1 = lhs.outTangent * dx;
                m2 = rhs.inTangent * dx;
            }
            else
            {
                t = 0f; m1 = 0f; m2 = 0f;
            }
            // Infinite tangents mean a stepped (constant) segment.
            if (float.IsInfinity(m1) || float.IsInfinity(m2) || float.IsNaN(m1) || float.IsNaN(m2))
                return lhs.value;
            return Hermite(t, lhs.value, m1, m2, rhs.value);
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            // binary search for the segment [i, i+1] containing time
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) >> 1;
                if (m_Keys[mid].time <= time) lo = mid; else hi = mid;
            }
            return EvaluateSegment(time, m_Keys[lo], m_Keys[hi]);
        }

        private int FindKeyAtTime(float time, int exclude)
        {
            for (int i = 0; i < m_Keys.Count; i++)
                if (i != exclude && m_Keys[i].time == time) return i;
            return -1;
        }

        private int Insert(Keyframe key)
        {
            int idx = 0;
            while (idx < m_Keys.Count && m_Keys[idx].time < key.time) idx++;
            m_Keys.Insert(idx, key);
            return idx;
        }

        // Returns the index of the added key, or -1 if a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            if (FindKeyAtTime(key.time, -1) >= 0) return -1;
            return Insert(key);
        }

        // Replaces the key at index; if another key already sits at key.time the old time is kept.
        // Returns the key's new index.
        public int MoveKey(int index, Keyframe key)
        {
            if (index < 0 || index >= m_Keys.Count)
                throw new System.IndexOutOfRangeException("Index out of bounds.");
            if (FindKeyAtTime(key.time, index) >= 0) key.time = m_Keys[index].time;
            m_Keys.RemoveAt(index);
            return Insert(key);
        }
    }
}
