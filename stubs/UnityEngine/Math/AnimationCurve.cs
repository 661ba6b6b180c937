// Stand-in for UnityEngine (engine not on this machine): AnimationCurve, Keyframe, WrapMode.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Outside the key range, Evaluate always returns the first or last key's value, because no
    /// pre- or post-wrap mode is kept. Unity's curves can instead loop or ping-pong there.
    /// </summary>
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set
            {
                m_Keys = (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Keys.Length;
        public Keyframe this[int index] => m_Keys[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

        public int AddKey(Keyframe key)
        {
            foreach (Keyframe k in m_Keys)
                if (k.time == key.time) return -1;
            Keyframe[] n = new Keyframe[m_Keys.Length + 1];
            int i = 0;
            while (i < m_Keys.Length && m_Keys[i].time < key.time)
            {
                n[i] = m_Keys[i];
                i++;
            }
            n[i] = key;
            Array.Copy(m_Keys, i, n, i + 1, m_Keys.Length - i);
            m_Keys = n;
            return i;
        }

        public float Evaluate(float time)
        {
            Keyframe[] ks = m_Keys;
            if (ks.Length == 0) return 0f;
            if (time <= ks[0].time) return ks[0].value;
            int last = ks.Length - 1;
            if (time >= ks[last].time) return ks[last].value;
            int i = 1;
            while (ks[i].time < time) i++;
            Keyframe k0 = ks[i - 1], k1 = ks[i];
            float dt = k1.time - k0.time, s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
