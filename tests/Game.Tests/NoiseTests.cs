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
}
