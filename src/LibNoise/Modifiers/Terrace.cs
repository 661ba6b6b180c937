namespace LibNoise.Modifiers
{
    /// <summary>
    /// Maps the source onto terraces: between two neighbouring control points the value rises
    /// slowly and then steeply to the next point (or the other way round with InvertTerraces).
    /// ControlPoints must ascend; with fewer than two the source passes through.
    /// </summary>
    public class Terrace : IModule
    {
        public IModule SourceModule;
        public SList<double> ControlPoints = new SList<double>(4);
        public bool InvertTerraces = false;

        public Terrace(IModule SourceModule)
        {
            this.SourceModule = SourceModule;
        }

        private double Map(double Value)
        {
            int Count = ControlPoints.Count;
            if (Count < 2)
                return Value;
            double[] Points = ControlPoints.array;
            int Index = 0;
            while (Index < Count && Value >= Points[Index])
                Index++;
            int i0 = Index - 1 < 0 ? 0 : (Index - 1 >= Count ? Count - 1 : Index - 1);
            int i1 = Index >= Count ? Count - 1 : Index;
            if (i0 == i1)
                return Points[i1];
            double v0 = Points[i0], v1 = Points[i1];
            double Alpha = (Value - v0) / (v1 - v0);
            if (InvertTerraces)
            {
                Alpha = 1.0 - Alpha;
                double t = v0; v0 = v1; v1 = t;
            }
            Alpha *= Alpha;
            return Math.LinearInterpolate(v0, v1, Alpha);
        }

        public override double GetValue(double x, double y, double z)
        {
            return Map(SourceModule.GetValue(x, y, z));
        }

        public override double GetValue(double x, double z)
        {
            return Map(SourceModule.GetValue(x, z));
        }

        public override double GetValue(double x, double y, double z, BiomeData Modules)
        {
            return Map(SourceModule.GetValue(x, y, z, Modules));
        }

        public override double GetValue(double x, double z, BiomeData Modules)
        {
            return Map(SourceModule.GetValue(x, z, Modules));
        }
    }
}
