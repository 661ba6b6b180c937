using LibNoise;
using TerrainEngine;
using Xunit;

public class NoiseTests
{
    static double[] Sample(IModule Module)
    {
        double[] Values = new double[64];
        for (int i = 0; i < 64; i++)
            Values[i] = Module.GetValue(i * 7.3 + 0.25, (i % 8) * 3.1, i * 1.7 + 0.5);
        return Values;
    }

    static Perlin MakePerlin(int Seed)
    {
        // As MegaSplatCluster.Init configures a PERLIN module.
        return new Perlin { Seed = Seed, Frequency = 0.05, Lacunarity = 2.0, OctaveCount = 4, NoiseQuality = NoiseQuality.Standard };
    }

    [Fact]
    public void PerlinAndBillowGiveSeededValuesInRange()
    {
        Billow Billow = new Billow();
        Billow.SetSeed(7);
        Billow.SetFrequency(0.05);
        double[] A = Sample(MakePerlin(7)), B = Sample(MakePerlin(7)), C = Sample(MakePerlin(8));
        double[] BA = Sample(Billow);
        Billow.SetSeed(8);
        double[] BC = Sample(Billow);

        Assert.Equal(A, B);
        Assert.NotEqual(A, C);
        Assert.NotEqual(BA, BC);
        // Perlin with 4 octaves of persistence 0.5 stays within the sum of amplitudes; Billow adds
        // 0.5 to its folded octaves.
        foreach (double v in A) Assert.InRange(v, -1.875, 1.875);
        foreach (double v in BA) Assert.InRange(v, -1.5, 2.5);
        Assert.Contains(A, v => v != 0.0);
    }

    [Fact]
    public void FastErodeLevelsSmallDropsAndKeepsTheMass()
    {
        HeightMapContainer Map = new HeightMapContainer(8);
        Map.Heights[3 * 8 + 3] = 0.4f;
        FastErodePostProcess Erode = new FastErodePostProcess { talus = 1f, iterations = 1 };

        Erode.Process(null, Map);

        float Sum = 0f;
        foreach (float h in Map.Heights) Sum += h;
        Assert.Equal(0.4f, Sum, 5);
        Assert.Equal(0.2f, Map.Heights[3 * 8 + 3], 5);
        // The east neighbour took half the drop and handed half of it on along the sweep.
        Assert.Equal(0.1f, Map.Heights[3 * 8 + 4], 5);
    }

    /// <summary>
    /// Rain on a flat map moves no water, so the sediment left above the evaporated water is none
    /// and the ground keeps its height.
    /// </summary>
    [Fact]
    public void Erode3LeavesAFlatMapUnderRainAsItWas()
    {
        HeightMapContainer Map = new HeightMapContainer(8).Fill(0.5f);
        Erode3PostProcess Erode = new Erode3PostProcess { rain_map = new HeightMapContainer(8).Fill(0.1f), vaporization = 0.05f, rain_freq = 1, iterations = 2 };

        Erode.Process(null, Map);

        Assert.All(Map.Heights, h => Assert.Equal(0.5f, h, 5));
    }

    /// <summary>
    /// A masked smooth blurs each cell of mask 1 as the unmasked smooth does, also past a row of
    /// mask 0, whose cells keep their heights.
    /// </summary>
    [Fact]
    public void MaskedSmoothSkipsMaskedRowsAndBlursTheRest()
    {
        HeightMapContainer Plain = new HeightMapContainer(8), Masked = new HeightMapContainer(8);
        HeightMapContainer All = new HeightMapContainer(8).Fill(1f), Mask = new HeightMapContainer(8).Fill(1f);
        for (int i = 0; i < 64; i++)
            Plain.Heights[i] = Masked.Heights[i] = (i * 0.37f) % 1f;
        for (int x = 0; x < 8; x++)
            Mask.Set(x, 3, 0f);

        Plain.smooth(1, All);
        Masked.smooth(1, Mask);

        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++)
                Assert.Equal(y == 3 ? (x * 8 + y) * 0.37f % 1f : Plain.Get(x, y), Masked.Get(x, y), 5);
    }
}
