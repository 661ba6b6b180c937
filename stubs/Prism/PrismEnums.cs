// Stand-in for PRISM's settings enums (Prism.Utils): the members the video options and GameSettings use.
namespace Prism.Utils
{
    public enum BloomType
    {
        Simple,
        HDR
    }

    public enum BloomThreshholdType
    {
        Gradual,
        Highlights,
        Quadratic
    }

    public enum BloomDownsampleAmount
    {
        None,
        Half,
        Quarter,
        Eighth
    }

    public enum AberrationType
    {
        Vignette,
        Vertical,
        Full
    }

    public enum TonemapType
    {
        RomB,
        ACES,
        Filmic
    }

    public enum DoFSamples
    {
        Low,
        Medium
    }

    public enum SampleCount
    {
        Low,
        Medium,
        High
    }

    public enum OcclusionSource
    {
        DepthTexture,
        DepthNormalsTexture
    }

    public enum AOBlurType
    {
        Fast,
        Wide
    }

    public enum RaysDownsampleAmount
    {
        None,
        Half,
        Quarter
    }
}
