using System;
using UnityEngine;

/// <summary>
/// Marks an int or enum field as a set of flags of the given enum type, so the inspector shows it
/// as a mask.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
    public Type propType;

    public BitMaskAttribute(Type propType)
    {
        this.propType = propType;
    }
}
