// Stand-in for UnityEngine (engine not on this machine): UnityEngine.Rendering enums.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
