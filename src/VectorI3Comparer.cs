using System.Collections.Generic;

/// <summary>
/// Value comparer for VectorI3 keys, so dictionaries avoid boxing through object.Equals.
/// </summary>
public class VectorI3Comparer : IEqualityComparer<VectorI3>
{
    public bool Equals(VectorI3 a, VectorI3 b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public int GetHashCode(VectorI3 V)
    {
        return V.GetHashCode();
    }
}
