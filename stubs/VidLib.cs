// Stand-in for VidLib, the maker's native library: its records, strings (be wide, bz narrow),
// point-in-outline and crossing tests, written anew in C# from what Module1 calls.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace VidLib
{
    internal struct cb { public long first, second; }
    internal struct cd { public long first, second; }
    internal struct cc { public long first, second; }
    internal struct bv { public long first, second; }

    internal struct SelectorObject
    {
        internal unsafe struct XrefRef { public fixed byte data[200]; }
    }

    internal struct Point3d { public double x, y, z; }

    [StructLayout(LayoutKind.Sequential, Size = 128)]
    internal unsafe struct PolyLine { public Point3d* points; public int count; }

    /// <summary>A closed outline.</summary>
    internal unsafe struct eh { public Point3d* points; public int count; }

    /// <summary>A boundary line of the UKTJ export: its points.</summary>
    internal unsafe struct PolyArcUKTJ { public Point3d* points; public int count; }

    /// <summary>Wide string base: its chars (0-terminated) and length.</summary>
    internal unsafe struct cj { public char* chars; public int length; }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct be { public cj str; }

    /// <summary>Narrow string base: its bytes (Latin-1) and length.</summary>
    internal unsafe struct ni { public sbyte* chars; public int length; }

    internal struct bz { public ni str; }

    internal struct PolyArc { }
    internal struct CDynDialogEx { }
    internal struct CDynDialogItemEx { }
    internal struct CDialogThread { public CWinThread thread; }
    internal struct VidExpInternal { }
    internal struct VidExpBase { }
    internal struct VidEnableCrashHandler { }
    internal struct ArrayAllocator { }
    internal struct fc { }
    internal struct gx { }
    internal struct hq { }
    internal struct iq { }
}

internal struct Request { }
internal unsafe struct nd { public void* data; }
internal struct nc { nd list; }

internal partial class Module1
{
    static unsafe string Text(VidLib.cj* a)
    {
        return a->chars == null ? "" : new string(a->chars, 0, a->length);
    }

    static unsafe void SetText(VidLib.cj* a, string text)
    {
        char* chars = (char*)malloc((ulong)(text.Length + 1) * 2);
        for (int i = 0; i < text.Length; i++)
            chars[i] = text[i];
        chars[text.Length] = '\0';
        free(a->chars);
        a->chars = chars;
        a->length = text.Length;
    }

    /// <summary>The narrow text of length bytes at chars (-1: up to the 0), read as Latin-1.</summary>
    static unsafe string Latin1(sbyte* chars, int length)
    {
        if (chars == null)
            return "";
        if (length < 0)
            for (length = 0; chars[length] != 0; length++) { }
        return new string(chars, 0, length, Encoding.GetEncoding(28591));
    }

    internal static unsafe void WideAssign(VidLib.cj* a, VidLib.cj* s)
    {
        SetText(a, Text(s));
    }

    internal static unsafe char* WideChars(VidLib.be* a)
    {
        if (a->str.chars == null)
            SetText(&a->str, "");
        return a->str.chars;
    }

    internal static unsafe void WideAppend(VidLib.cj* a, VidLib.cj* other, int length)
    {
        string tail = Text(other);
        SetText(a, Text(a) + (length < 0 ? tail : tail.Substring(0, length)));
    }

    internal static unsafe uint WideFind(VidLib.cj* a, char* text)
    {
        return (uint)Text(a).IndexOf(new string(text), StringComparison.Ordinal);
    }

    internal static unsafe int WideCompare(VidLib.cj* a, char* text)
    {
        return Math.Sign(string.CompareOrdinal(Text(a), new string(text)));
    }

    internal static unsafe int NarrowFindFrom(VidLib.bz* s, VidLib.bz* sub, int length, int startAt, bool caseSens)
    {
        string text = Latin1(sub->str.chars, sub->str.length);
        return Latin1(s->str.chars, s->str.length).IndexOf(length < 0 ? text : text.Substring(0, length), startAt,
            caseSens ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
    }

    internal static unsafe uint NarrowFind(VidLib.ni* a, sbyte* text)
    {
        return (uint)Latin1(a->chars, a->length).IndexOf(Latin1(text, -1), StringComparison.Ordinal);
    }

    internal static unsafe int NarrowCompare(VidLib.ni* a, sbyte* text)
    {
        return Math.Sign(string.CompareOrdinal(Latin1(a->chars, a->length), Latin1(text, -1)));
    }

    /// <summary>
    /// 1 when p lies inside the outline of n points (its closing edge counted when closed), else
    /// 0; a point on an edge gives 1 only when onEdgeCounts.
    /// </summary>
    static unsafe int Inside(VidLib.Point3d* points, int n, VidLib.Point3d* p, bool onEdgeCounts, bool closed)
    {
        bool inside = false;
        for (int i = 0; i < (closed ? n : n - 1); i++)
        {
            VidLib.Point3d* a = points + i;
            VidLib.Point3d* b = points + (i + 1) % n;
            if (Side(a, b, p) == 0 && Math.Min(a->x, b->x) <= p->x && p->x <= Math.Max(a->x, b->x)
                && Math.Min(a->y, b->y) <= p->y && p->y <= Math.Max(a->y, b->y))
                return onEdgeCounts ? 1 : 0;
            if ((a->y > p->y) != (b->y > p->y) && p->x < a->x + (p->y - a->y) * (b->x - a->x) / (b->y - a->y))
                inside = !inside;
        }
        return inside ? 1 : 0;
    }

    /// <summary>The side of the line a-b that p lies on: 1 left, -1 right, 0 on it.</summary>
    static unsafe int Side(VidLib.Point3d* a, VidLib.Point3d* b, VidLib.Point3d* p)
    {
        return Math.Sign((b->x - a->x) * (p->y - a->y) - (b->y - a->y) * (p->x - a->x));
    }

    internal static unsafe int PointInPolyLine(long polyline, long point, bool onEdgeCounts, bool closed)
    {
        VidLib.PolyLine* line = (VidLib.PolyLine*)polyline;
        return Inside(line->points, line->count, (VidLib.Point3d*)point, onEdgeCounts, closed);
    }

    internal static unsafe int PointInOutline(VidLib.eh* outline, VidLib.Point3d* p, bool onEdgeCounts)
    {
        return Inside(outline->points, outline->count, p, onEdgeCounts, true);
    }

    /// <summary>True when an edge of the closed n-point outline crosses an edge of the boundary.</summary>
    internal static unsafe bool OutlineCrossesBoundary(VidLib.PolyLine** boundary, VidLib.Point3d** points, int n)
    {
        VidLib.PolyLine* line = *boundary;
        for (int i = 0; i < n; i++)
            for (int j = 0; j < line->count; j++)
            {
                VidLib.Point3d* a = *points + i, b = *points + (i + 1) % n;
                VidLib.Point3d* c = line->points + j, d = line->points + (j + 1) % line->count;
                if (Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0)
                    return true;
            }
        return false;
    }

    /// <summary>True when a vertex of the boundary lies inside the outline points[0..last].</summary>
    internal static unsafe bool BoundaryVertexInside(VidLib.PolyLine** boundary, VidLib.Point3d** points, int last)
    {
        for (int j = 0; j < (*boundary)->count; j++)
            if (Inside(*points, last + 1, (*boundary)->points + j, false, true) == 1)
                return true;
        return false;
    }

    internal static bool IsDeveloper()
    {
        return Debugger.IsAttached;
    }

    internal static unsafe void gsv(nd* a)
    {
        free(a->data);
        a->data = null;
    }
}
