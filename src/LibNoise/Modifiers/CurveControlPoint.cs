using System;

namespace LibNoise.Modifiers
{
    /// <summary>
    /// One point of a curve mapping: the source value and the value it becomes.
    /// </summary>
    [Serializable]
    public struct CurveControlPoint
    {
        public double InputValue;
        public double OutputValue;
    }
}
