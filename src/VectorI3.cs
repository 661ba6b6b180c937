using System;
using UnityEngine;

/// <summary>
/// Integer 3D vector: voxel, chunk and block coordinates. Converting from Vector3 truncates each
/// component toward zero; the value equality makes it usable as a dictionary key.
/// </summary>
[Serializable]
public struct VectorI3 : IEquatable<VectorI3>
{
    public int x;
    public int y;
    public int z;

    public static readonly VectorI3 zero = new VectorI3(0, 0, 0);

    public VectorI3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public VectorI3(float x, float y, float z)
    {
        this.x = (int)x;
        this.y = (int)y;
        this.z = (int)z;
    }

    public static implicit operator VectorI3(Vector3 V)
    {
        return new VectorI3(V.x, V.y, V.z);
    }

    public static implicit operator Vector3(VectorI3 V)
    {
        return new Vector3(V.x, V.y, V.z);
    }

    public static VectorI3 operator +(VectorI3 a, VectorI3 b)
    {
        return new VectorI3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static VectorI3 operator -(VectorI3 a, VectorI3 b)
    {
        return new VectorI3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static Vector3 operator *(VectorI3 a, float b)
    {
        return new Vector3(a.x * b, a.y * b, a.z * b);
    }

    /// <summary>
    /// Component-wise product, e.g. a chunk position times the chunk size in world units.
    /// </summary>
    public static Vector3 operator *(VectorI3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Vector3 operator /(VectorI3 a, float b)
    {
        return new Vector3(a.x / b, a.y / b, a.z / b);
    }

    public static bool operator ==(VectorI3 a, VectorI3 b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public static bool operator !=(VectorI3 a, VectorI3 b)
    {
        return a.x != b.x || a.y != b.y || a.z != b.z;
    }

    public bool Equals(VectorI3 Other)
    {
        return this == Other;
    }

    public override bool Equals(object Obj)
    {
        return Obj is VectorI3 && this == (VectorI3)Obj;
    }

    public override int GetHashCode()
    {
        return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
    }

    public override string ToString()
    {
        return "[" + x + "," + y + "," + z + "]";
    }
}
