/*
 * Chooses among several modules by the value of a control source. Each entry's weight comes from
 * where that value lies relative to the entry's range, and the result is the weighted average of
 * the entries with positive weight. The overloads without BiomeData pass null, so the same loops
 * serve both call forms. Whether BiomeData is null decides which source overload is called.
 */
using System.Collections.Generic;

namespace LibNoise
{
    /// <summary>
    /// Picks a module by the source's value: each entry's NoiseModule rules where the source lies in
    /// [MinNoise, MaxNoise). Alpha widens an entry's edges: within Alpha outside its range the entry
    /// fades out linearly and is blended with its neighbours by weight. Where no entry covers the
    /// value, the result is 0.
    /// </summary>
    public class NoiseSelecter : IModule
    {
        public IModule SourceModule;
        public SList<NoiseNameValues> Noises = new SList<NoiseNameValues>(1);

        public NoiseSelecter()
        {
        }

        public NoiseSelecter(IModule SourceModule, List<NoiseNameValues> Names)
        {
            for (int i = 0; i < Names.Count; i++)
                Noises.Add(Names[i]);
            this.SourceModule = SourceModule;
        }

        /// <summary>
        /// Example: with MaxNoise 0.5 and Alpha 0.2, the value 0.55 lies 0.05 past the range and
        /// gets weight 1 - 0.05 / 0.2 = 0.75. The value 0.7 gets weight 0.
        /// </summary>
        private double Weight(ref NoiseNameValues Entry, double Value)
        {
            if (Value >= Entry.MinNoise && Value < Entry.MaxNoise)
                return 1.0;
            if (Entry.Alpha <= 0f)
                return 0.0;
            double Distance = Value < Entry.MinNoise ? Entry.MinNoise - Value : Value - Entry.MaxNoise;
            return Distance >= Entry.Alpha ? 0.0 : 1.0 - Distance / Entry.Alpha;
        }

        public override double GetValue(double x, double y, double z)
        {
            return GetValue(x, y, z, null);
        }

        public override double GetValue(double x, double z)
        {
            return GetValue(x, z, null);
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            double Value = Modules == null ? SourceModule.GetValue(x, y, z) : SourceModule.GetValue(x, y, z, Modules);
            double Sum = 0.0, Total = 0.0;
            for (int i = 0; i < Noises.Count; i++)
            {
                double w = Weight(ref Noises.array[i], Value);
                // Entries with zero weight or no module add nothing to either Sum or Total, so
                // they do not pull the average toward 0.
                if (w <= 0.0 || Noises.array[i].NoiseModule == null)
                    continue;
                IModule Module = Noises.array[i].NoiseModule;
                Sum += w * (Modules == null ? Module.GetValue(x, y, z) : Module.GetValue(x, y, z, Modules));
                Total += w;
            }
            // Dividing by Total normalises the blend. Two entries with weights 1 and 0.5 and
            // values 2 and 4 give (2 + 2) / 1.5 = 2.67.
            return Total > 0.0 ? Sum / Total : 0.0;
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            double Value = Modules == null ? SourceModule.GetValue(x, z) : SourceModule.GetValue(x, z, Modules);
            double Sum = 0.0, Total = 0.0;
            for (int i = 0; i < Noises.Count; i++)
            {
                double w = Weight(ref Noises.array[i], Value);
                if (w <= 0.0 || Noises.array[i].NoiseModule == null)
                    continue;
                IModule Module = Noises.array[i].NoiseModule;
                Sum += w * (Modules == null ? Module.GetValue(x, z) : Module.GetValue(x, z, Modules));
                Total += w;
            }
            return Total > 0.0 ? Sum / Total : 0.0;
        }
    }
}
