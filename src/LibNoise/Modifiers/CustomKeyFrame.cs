using System;

namespace LibNoise.Modifiers
{
    /// <summary>
    /// One key of a curve, copied from a Unity Keyframe so that worker threads can read it.
    /// </summary>
    [Serializable]
    public struct CustomKeyFrame
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
    }
}
