// Stand-in for the C++ standard library that the native build links: std::vector of ids (mh), of
// topology polygons (mp) and of edge pointers (nb), and the byte hash (FNV-1a, 32 bits).
using System;

internal partial class Module1
{
    internal static unsafe uint gjq(byte* data, uint size)
    {
        uint hash = 2166136261u;
        for (uint i = 0; i < size; i++)
            hash = (hash ^ data[i]) * 16777619u;
        return hash;
    }

    /// <summary>
    /// Inserts the n items at from before index at of a vector's unmanaged storage, moving it to a
    /// larger block when it is full, and returns the storage.
    /// </summary>
    internal static unsafe T* VectorInsert<T>(T* first, ref int count, ref int capacity, long at, T* from, long n) where T : unmanaged
    {
        T* old = first;
        if (count + n > capacity)
        {
            capacity = (int)Math.Max(count + n, 2L * capacity);
            first = (T*)malloc((ulong)(capacity * sizeof(T)));
            memmove(first, old, (ulong)(at * sizeof(T)));
        }
        memmove(first + at + n, old + at, (ulong)((count - at) * sizeof(T)));
        memmove(first + at, from, (ulong)(n * sizeof(T)));
        if (old != first)
            free(old);
        count += (int)n;
        return first;
    }
}

/// <summary>std::vector of AcDbObjectId.</summary>
internal unsafe struct mh
{
    AcDbObjectId* first;
    int count;
    int capacity;

    public int size() { return count; }
    public AcDbObjectId* at(int i) { return first + i; }
    public AcDbObjectId* begin() { return first; }
    public AcDbObjectId* end() { return first + count; }
    public void clear() { count = 0; }

    public void push_back(AcDbObjectId* id)
    {
        AcDbObjectId copy = *id;
        insert(end(), &copy, &copy + 1);
    }

    public void insert(AcDbObjectId* pos, AcDbObjectId* from, AcDbObjectId* to)
    {
        first = Module1.VectorInsert(first, ref count, ref capacity, pos - first, from, to - from);
    }
}

/// <summary>std::vector of AcMapTopoPolygon*.</summary>
internal unsafe struct mp
{
    IntPtr* first;
    int count;
    int capacity;

    public int size() { return count; }
    public AcMapTopoPolygon* at(int k) { return (AcMapTopoPolygon*)first[k]; }

    public void push_back(AcMapTopoPolygon* polygon)
    {
        IntPtr item = (IntPtr)polygon;
        first = Module1.VectorInsert(first, ref count, ref capacity, count, &item, 1);
    }
}

/// <summary>std::vector of edge pointers; only its type is used.</summary>
internal struct nb { }
