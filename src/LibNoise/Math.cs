namespace LibNoise
{
    /// <summary>
    /// Interpolation helpers of the noise modules. It hides System.Math inside LibNoise, so Sqrt is
    /// here too.
    /// </summary>
    public static class Math
    {
        public static double SCurve3(double a)
        {
            return a * a * (3.0 - 2.0 * a);
        }

        public static double SCurve5(double a)
        {
            double a3 = a * a * a;
            return (6.0 * a3 * a * a) - (15.0 * a3 * a) + (10.0 * a3);
        }

        public static double LinearInterpolate(double n0, double n1, double a)
        {
            return ((1.0 - a) * n0) + (a * n1);
        }


        public static double GetSmaller(double a, double b)
        {
            return a < b ? a : b;
        }


        public static double Sqrt(double a)
        {
            return System.Math.Sqrt(a);
        }
    }
}
