// Stand-in for UnityEngine (engine not on this machine): Time as the stepped player loop keeps it (1/60 s a frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_Fixed, s_Level, s_FixedAccum;
        internal static float s_Delta;
        internal static bool s_InFixed;

        public static float time => (float)(s_InFixed ? s_Fixed : s_Time);
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        /// <summary>
        /// Raw stepped delta with no smoothing, unlike Unity's average over recent frames.
        /// </summary>
        public static float smoothDeltaTime => s_Delta;
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime => s_Frame > 0 ? (float)EngineHost.FrameTime : 0f;
        /// <summary>
        /// Stepped unscaled time, not Unity's real clock, so it stays fixed within a frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float fixedTime => (float)s_Fixed;
        public static float timeSinceLevelLoad => (float)s_Level;
        public static float fixedDeltaTime { get; set; } = (float)EngineHost.FrameTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_Frame;
        static int s_Frame;

        internal static void Advance()
        {
            s_Frame++;
            s_Delta = (float)(EngineHost.FrameTime * timeScale);
            s_Time += EngineHost.FrameTime * timeScale;
            s_Level += EngineHost.FrameTime * timeScale;
            s_Unscaled += EngineHost.FrameTime;
            s_FixedAccum += EngineHost.FrameTime * timeScale;
        }

        internal static bool NextFixedStep()
        {
            double step = fixedDeltaTime == (float)EngineHost.FrameTime ? EngineHost.FrameTime : fixedDeltaTime;
            if (step <= 0 || s_FixedAccum < step - 1e-9) return false;
            s_FixedAccum -= step;
            s_Fixed += step;
            s_InFixed = true;
            return true;
        }

        internal static void Clear()
        {
            s_Time = s_Unscaled = s_Fixed = s_Level = s_FixedAccum = 0;
            s_Delta = 0f;
            s_Frame = 0;
            s_InFixed = false;
            timeScale = 1f;
            fixedDeltaTime = (float)EngineHost.FrameTime;
        }
    }
}
