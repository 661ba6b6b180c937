using System;

/// <summary>
/// Growable list kept as a struct: the backing array is public so that elements can be changed in
/// place, and Count can be set directly after filling the array.
/// </summary>
public struct SList<T>
{
    public T[] array;
    public int Count;

    public SList(int Capacity)
    {
        array = new T[Capacity < 1 ? 1 : Capacity];
        Count = 0;
    }

    public void CheckArray(int Extra)
    {
        if (array == null)
            array = new T[Math.Max(4, Extra)];
        else if (Count + Extra > array.Length)
            Array.Resize(ref array, Math.Max(array.Length * 2, Count + Extra));
    }

    public void Add(T Item)
    {
        CheckArray(1);
        array[Count++] = Item;
    }

    public void Clear()
    {
        if (array != null)
            Array.Clear(array, 0, array.Length);
        Count = 0;
    }

    public void ClearFast()
    {
        Count = 0;
    }
}
