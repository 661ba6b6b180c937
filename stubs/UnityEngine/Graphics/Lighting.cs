// Stand-in for UnityEngine (engine not on this machine): lights and render settings (values only, nothing lit).
namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public LightShadows shadows;
        public float intensity = 1f;
        public Color color = Color.white;
    }
}
