/*
 * Provides pointer-level helpers for a native-interop layer. Three-way comparers read raw keys and
 * feed median-of-three selectors, and each HashItem overload passes a fixed byte count of its item
 * to gjq. GCHandle slots keep managed objects such as NumberFormatInfo, XmlDocument, XmlNode,
 * XmlElement and a ProgressForm reachable from native memory. The remaining members are thin
 * forwards to Win32, C runtime and MFC-style routines, plus command entry points that start
 * FentaNex routines. Slots follow a fixed order: CreateRoot, then SetTarget, then GetTarget or
 * Dereference, then FreeRoot. The static fields are shared by TogglePriority, the crash-handler
 * counter, InitDebugSelector and the exit-time cleanup of numFmtRoot.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;

internal partial class Module1
{
    /// <summary>
    /// Starts false. TogglePriority flips it after every call, so true means the last call
    /// requested idle priority and the next call will request normal priority.
    /// </summary>
    internal static bool priorityLowered;
    /// <summary>
    /// Counts EnterCrashHandler calls that have not yet been matched by LeaveCrashHandler. The two
    /// methods change it only by plus or minus one, with no limit or check.
    /// </summary>
    internal static int crashHandlerDepth;
    /// <summary>
    /// InitDebugSelector sets this to 0; no other writer appears in this class.
    /// </summary>
    internal static int g_bDebugSelector;

    /// <summary>
    /// The gcroot slot that holds Common.NumFmt's NumberFormatInfo; FreeNumFmtRoot frees it at
    /// exit.
    /// </summary>
    internal static mo numFmtRoot;

    /// <summary>
    /// IsDeveloper is called only for its effects, and its return value is discarded. The selector
    /// is then reset to 0 whatever IsDeveloper did.
    /// </summary>
    internal static void InitDebugSelector()
    {
        IsDeveloper();
        g_bDebugSelector = 0;
    }

    /// <summary>
    /// Reads a signed 64-bit value at each address and returns -1, 0 or 1. For example, -5 against
    /// 3 gives -1, and 3 against 3 gives 0. The pointer-array overloads use it to order the stored
    /// pointer values as signed integers.
    /// </summary>
    internal static unsafe int CompareInt64(void* va, void* vb)
    {
        long left = *(long*)va;
        long right = *(long*)vb;
        if (left < right)
            return -1;
        return left != right ? 1 : 0;
    }

    /// <summary>
    /// Compares two 16-byte records by their first 64-bit half, then by the second.
    /// </summary>
    internal static unsafe int CompareInt128(void* va, void* vb)
    {
        // The second halves, at byte offset 8, are compared only when the first halves tie. For
        // example, (1,9) against (1,4) ties on 1, then 9 > 4 gives 1.
        int result = CompareInt64(va, vb);
        return result != 0 ? result : CompareInt64((long*)va + 1, (long*)vb + 1);
    }

    /// <summary>
    /// Gives the same -1/0/1 result as CompareInt64, but through typed long pointers.
    /// </summary>
    internal static unsafe int Compare(long* left, long* right)
    {
        if (*left == *right)
            return 0;
        return *left < *right ? -1 : 1;
    }

    /// <summary>
    /// Median of three by the CompareInt128 ordering, used to pick a pivot. When two arguments compare equal,
    /// one of them is returned.
    /// </summary>
    internal static unsafe VidLib.cb* Median(VidLib.cb* a, VidLib.cb* b, VidLib.cb* c)
    {
        if (CompareInt128(a, b) < 0)
        {
            if (CompareInt128(b, c) < 0)
                return b;
            // Reached when a < b and b >= c, so the larger of a and c is the median. For keys 1,
            // 5, 3 the result is c (3); for keys 3, 5, 1 it is a (3).
            return CompareInt128(a, c) < 0 ? c : a;
        }
        // Reached when a >= b, so a is returned only when it also sits below c. Otherwise the
        // larger of b and c is returned.
        if (CompareInt128(a, c) < 0)
            return a;
        return CompareInt128(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes exactly the 16 bytes that CompareInt128 orders.
    /// </summary>
    internal static unsafe uint HashItem(VidLib.cb* item)
    {
        return gjq((byte*)item, 16u);
    }

    /// <summary>
    /// Compares the XrefRef pointers stored in each slot, so the median is chosen by address, not
    /// by the referenced contents.
    /// </summary>
    internal static unsafe VidLib.SelectorObject.XrefRef** Median(VidLib.fc* e, VidLib.SelectorObject.XrefRef** a, VidLib.SelectorObject.XrefRef** b, VidLib.SelectorObject.XrefRef** c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the 200 bytes the pointer refers to, that is, the object's contents, not the pointer
    /// value.
    /// </summary>
    internal static unsafe uint HashItem(VidLib.SelectorObject.XrefRef* item)
    {
        return gjq((byte*)item, 200u);
    }

    /// <summary>
    /// Uses the same two-half ordering as the VidLib.cb overload.
    /// </summary>
    internal static unsafe VidLib.cd* Median(VidLib.cd* a, VidLib.cd* b, VidLib.cd* c)
    {
        if (CompareInt128(a, b) < 0)
        {
            if (CompareInt128(b, c) < 0)
                return b;
            return CompareInt128(a, c) < 0 ? c : a;
        }
        if (CompareInt128(a, c) < 0)
            return a;
        return CompareInt128(b, c) < 0 ? c : b;
    }

    internal static unsafe uint HashItem(VidLib.cd* item)
    {
        return gjq((byte*)item, 16u);
    }

    /// <summary>
    /// Uses the same two-half ordering as the VidLib.cb overload.
    /// </summary>
    internal static unsafe VidLib.cc* Median(VidLib.cc* a, VidLib.cc* b, VidLib.cc* c)
    {
        if (CompareInt128(a, b) < 0)
        {
            if (CompareInt128(b, c) < 0)
                return b;
            return CompareInt128(a, c) < 0 ? c : a;
        }
        if (CompareInt128(a, c) < 0)
            return a;
        return CompareInt128(b, c) < 0 ? c : b;
    }

    internal static unsafe uint HashItem(VidLib.cc* item)
    {
        return gjq((byte*)item, 16u);
    }

    /// <summary>
    /// Picks the median entity pointer by its address as a signed 64-bit value.
    /// </summary>
    internal static unsafe AcDbEntity** Median(AcDbEntity** a, AcDbEntity** b, AcDbEntity** c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the 8-byte pointer stored at item, which is the same key that the address-based
    /// Median compares.
    /// </summary>
    internal static unsafe uint HashItem(AcDbEntity** item)
    {
        return gjq((byte*)item, 8u);
    }

    /// <summary>
    /// Orders the stored PolyLine pointers by address via CompareInt64.
    /// </summary>
    internal static unsafe VidLib.PolyLine** Median(VidLib.gx* e, VidLib.PolyLine** a, VidLib.PolyLine** b, VidLib.PolyLine** c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Reinterprets the Point3d as an AcGePoint3d so that SetPoint can write x, y and z. It returns
    /// a so calls can be chained.
    /// </summary>
    internal static unsafe VidLib.Point3d* Assign(VidLib.Point3d* a, double _x, double _y, double _z)
    {
        SetPoint((AcGePoint3d*)a, _x, _y, _z);
        return a;
    }

    /// <summary>
    /// Passes false as PointInOutline's third argument and returns its integer result unchanged.
    /// </summary>
    internal static unsafe int TestPoint(VidLib.eh* a, VidLib.Point3d* p)
    {
        return PointInOutline(a, p, false);
    }

    /// <summary>
    /// Copies the other point's coordinates through the AcGePoint3d form of SetPoint and returns
    /// the destination.
    /// </summary>
    internal static unsafe VidLib.Point3d* Assign(VidLib.Point3d* a, VidLib.Point3d* other)
    {
        SetPoint((AcGePoint3d*)a, (AcGePoint3d*)other);
        return a;
    }

    /// <summary>
    /// Orders the stored Point3d pointers by address, not by coordinates.
    /// </summary>
    internal static unsafe VidLib.Point3d** Median(VidLib.hq* e, VidLib.Point3d** a, VidLib.Point3d** b, VidLib.Point3d** c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes 24 bytes, the same stride IsRectangleInside uses between consecutive points.
    /// </summary>
    internal static unsafe uint HashItem(VidLib.Point3d* item)
    {
        return gjq((byte*)item, 24u);
    }

    /// <summary>
    /// Hashes the first 128 bytes of the PolyLine object.
    /// </summary>
    internal static unsafe uint HashItem(VidLib.PolyLine* item)
    {
        return gjq((byte*)item, 128u);
    }

    /// <summary>
    /// Orders the stored class-descriptor pointers by address via CompareInt64.
    /// </summary>
    internal static unsafe AcRxClass** Median(AcRxClass** a, AcRxClass** b, AcRxClass** c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the 8-byte pointer value, matching the address ordering above.
    /// </summary>
    internal static unsafe uint HashItem(AcRxClass** item)
    {
        return gjq((byte*)item, 8u);
    }

    /// <summary>
    /// Orders the stored VidLib.be pointers by address via CompareInt64.
    /// </summary>
    internal static unsafe VidLib.be** Median(VidLib.iq* e, VidLib.be** a, VidLib.be** b, VidLib.be** c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Assigning an object to itself returns at once, so WideAssign never gets a source that overlaps its
    /// destination.
    /// </summary>
    internal static unsafe VidLib.be* Assign(VidLib.be* a, VidLib.be* s)
    {
        if (s == a)
            return a;
        // Both sides are reinterpreted as VidLib.cj so that the wide-string assignment routine
        // does the copy.
        WideAssign((VidLib.cj*)a, (VidLib.cj*)s);
        return a;
    }

    /// <summary>
    /// Hashes the 48 bytes of the VidLib.be object itself.
    /// </summary>
    internal static unsafe uint HashItem(VidLib.be* item)
    {
        return gjq((byte*)item, 48u);
    }

    /// <summary>
    /// Orders by the signed long values through Compare(long*, long*).
    /// </summary>
    internal static unsafe long* Median(long* a, long* b, long* c)
    {
        if (Compare(a, b) < 0)
        {
            if (Compare(b, c) < 0)
                return b;
            return Compare(a, c) < 0 ? c : a;
        }
        if (Compare(a, c) < 0)
            return a;
        return Compare(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the 8 bytes of the long value.
    /// </summary>
    internal static unsafe uint HashItem(long* item)
    {
        return gjq((byte*)item, 8u);
    }

    /// <summary>
    /// Orders object ids by their first 8 bytes, read as a signed 64-bit integer.
    /// </summary>
    internal static unsafe AcDbObjectId* Median(AcDbObjectId* a, AcDbObjectId* b, AcDbObjectId* c)
    {
        if (CompareInt64(a, b) < 0)
        {
            if (CompareInt64(b, c) < 0)
                return b;
            return CompareInt64(a, c) < 0 ? c : a;
        }
        if (CompareInt64(a, c) < 0)
            return a;
        return CompareInt64(b, c) < 0 ? c : b;
    }

    internal static unsafe void DestroyVidExpInternal(VidLib.VidExpInternal* a)
    {
    }

    internal static unsafe void DestroyVidExpBase(VidLib.VidExpBase* a)
    {
    }

    internal static unsafe void @delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Releases through the C runtime free, so the pointer must come from malloc, for example from
    /// Allocate.
    /// </summary>
    internal static unsafe void @delete(void* pointer)
    {
        free(pointer);
    }

    /// <summary>
    /// Hashes the same 8 bytes that the id Median compares.
    /// </summary>
    internal static unsafe uint HashItem(AcDbObjectId* item)
    {
        return gjq((byte*)item, 8u);
    }

    /// <summary>
    /// The first call requests idle priority, and later calls alternate between idle and normal.
    /// The flag flips after SetPriorityClass whatever that call returns.
    /// </summary>
    internal static unsafe void TogglePriority(ulong hparam, ulong lparam, VidLib.CDynDialogItemEx* cdl)
    {
        // NORMAL_PRIORITY_CLASS (0x20) when priorityLowered is true, IDLE_PRIORITY_CLASS (0x40) when
        // it is false, so the process alternates between idle and normal priority on each call.
        uint priorityClass = 0x20;
        if (!priorityLowered)
            priorityClass = 0x40;
        SetPriorityClass(GetCurrentProcess(), priorityClass);
        priorityLowered = !priorityLowered;
    }

    /// <summary>
    /// Hashes the 16 bytes that the matching Median orders with CompareInt128.
    /// </summary>
    internal static unsafe uint HashItem(VidLib.bv* item)
    {
        return gjq((byte*)item, 16u);
    }

    /// <summary>
    /// Uses the same two-half ordering as the VidLib.cb overload.
    /// </summary>
    internal static unsafe VidLib.bv* Median(VidLib.bv* a, VidLib.bv* b, VidLib.bv* c)
    {
        if (CompareInt128(a, b) < 0)
        {
            if (CompareInt128(b, c) < 0)
                return b;
            return CompareInt128(a, c) < 0 ? c : a;
        }
        if (CompareInt128(a, c) < 0)
            return a;
        return CompareInt128(b, c) < 0 ? c : b;
    }

    internal static unsafe void DestroyObject(CObject* a)
    {
    }

    internal static unsafe void Serialize(CObject* a, CArchive* ar)
    {
    }

    internal static unsafe void AssertValid(CObject* a)
    {
    }

    internal static unsafe void Dump(CObject* a, CDumpContext* dc)
    {
    }

    /// <summary>
    /// Forwards to the wide-character MessageBoxW, so the text and caption are UTF-16 strings. The
    /// button result is returned unchanged.
    /// </summary>
    internal static unsafe int MessageBox(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
    {
        return MessageBoxW(hWnd, lpText, lpCaption, uType);
    }

    internal static unsafe void DeletePointer(void* p)
    {
        @delete(p);
    }

    /// <summary>
    /// Returns 1 for letters, digits, '-', '.' and ':', and 0 for anything else. For example, 'a'
    /// gives 1, while '_' and '/' give 0.
    /// </summary>
    internal static unsafe int IsHostChar(Request* a, sbyte ch)
    {
        if (isalpha(ch) == 0 && isdigit(ch) == 0 && ch != '-' && ch != '.' && ch != ':')
            return 0;
        return 1;
    }

    /// <summary>
    /// The thread object is reinterpreted as a CWinThread so that the base thread destruction runs.
    /// </summary>
    internal static unsafe void DestroyThread(VidLib.CDialogThread* a)
    {
        DestroyWinThread((CWinThread*)a);
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(VidLib.CDynDialogEx* a)
    {
        return BaseMessageMap();
    }

    internal static unsafe CRuntimeClass* GetRuntimeClass()
    {
        return BaseRuntimeClass();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool WaitDialog(VidLib.CDynDialogEx** dlg, int timeout)
    {
        // The first 8 bytes at dlg are read as the dialog handle. EndDialog is called only when that
        // handle is nonzero, and the wait happens in every case.
        ulong dialog = (ulong)(*(long*)dlg);
        if (dialog != 0ul)
            EndDialog(dialog, 2);
        return WaitForDialogEnd(dlg, timeout, 0L);
    }

    /// <summary>
    /// The (ushort) cast keeps only the low 16 bits of the template id, so 0x10065 would reach
    /// CreateModeless as 0x0065.
    /// </summary>
    internal static unsafe int CreateDialog(CDialog* a, uint nIDTemplate, CWnd* pParentWnd)
    {
        return CreateModeless(a, (ulong)(ushort)nIDTemplate, pParentWnd);
    }

    /// <summary>
    /// A NaN fails both == and &lt;, so it returns 1 in either argument order. Any ordering or
    /// Median that involves a NaN therefore has no consistent result.
    /// </summary>
    internal static unsafe int Compare(double* left, double* right)
    {
        if (*left == *right)
            return 0;
        return *left < *right ? -1 : 1;
    }

    /// <summary>
    /// Follows the same decision tree as the other Median overloads, using Compare(double*,
    /// double*).
    /// </summary>
    internal static unsafe double* Median(double* a, double* b, double* c)
    {
        if (Compare(a, b) < 0)
        {
            if (Compare(b, c) < 0)
                return b;
            return Compare(a, c) < 0 ? c : a;
        }
        if (Compare(a, c) < 0)
            return a;
        return Compare(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the 8 raw bytes of the double. Because of this, 0.0 and -0.0 compare equal here but
    /// differ byte for byte.
    /// </summary>
    internal static unsafe uint HashItem(double* item)
    {
        return gjq((byte*)item, 8u);
    }

    /// <summary>
    /// Each command entry creates a fresh FentaNex. The reky, rekynodes and rekylines commands pass
    /// 0, 1 and 2 to StartReky.
    /// </summary>
    internal static void FentaNex_reky_command()
    {
        new FentaNex().StartReky(0);
    }

    internal static void FentaNex_kaal_command()
    {
        new FentaNex().StartKaal();
    }

    internal static void FentaNex_maal_command()
    {
        new FentaNex().StartMaal();
    }

    internal static void FentaNex_rekynodes_command()
    {
        new FentaNex().StartReky(1);
    }

    internal static void FentaNex_rekylines_command()
    {
        new FentaNex().StartReky(2);
    }

    /// <summary>
    /// Copies an AcGePoint3d into the Point3d through SetPoint and returns the destination.
    /// </summary>
    internal static unsafe VidLib.Point3d* Assign(VidLib.Point3d* a, AcGePoint3d* p)
    {
        SetPoint((AcGePoint3d*)a, p);
        return a;
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target and writes its IntPtr, as a long, into the
    /// slot. Any handle already in the slot is overwritten without being freed, so every CreateRoot
    /// needs a matching FreeRoot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe mo* CreateRoot(mo* a)
    {
        *(long*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return a;
    }

    /// <summary>
    /// Freeing the handle and then zeroing the slot marks it empty. FreeNumFmtRoot relies on that
    /// zero. Calling FreeRoot again on a zeroed slot makes GCHandle.FromIntPtr throw.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(mo* a)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Replaces the target of the handle already in the slot. CreateRoot must have run first,
    /// because a zero slot makes FromIntPtr throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe mo* SetTarget(mo* a, NumberFormatInfo t)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)a));
        handle.Target = t;
        return a;
    }

    /// <summary>
    /// Returns null while the target is null. A target that is not a NumberFormatInfo throws
    /// InvalidCastException at the cast.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe NumberFormatInfo GetTarget(mo* a)
    {
        return (NumberFormatInfo)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Performs the same read and cast as GetTarget(mo*).
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe NumberFormatInfo Dereference(mo* a)
    {
        return (NumberFormatInfo)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Reinterprets the pointer as nd and hands it to gsv.
    /// </summary>
    internal static unsafe void Destroy(nc* a)
    {
        gsv((nd*)a);
    }

    /// <summary>
    /// Works like CreateRoot(mo*): a new handle with a null target for an XmlDocument slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe mt* CreateRoot(mt* a)
    {
        *(long*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return a;
    }

    /// <summary>
    /// Frees the XmlDocument slot's handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(mt* a)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Works like CreateRoot(mo*), for an XmlNode slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe mu* CreateRoot(mu* a)
    {
        *(long*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return a;
    }

    /// <summary>
    /// Frees the XmlNode slot's handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRoot(mu* a)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Converts a count of UTF-16 chars into bytes for memmove, so _N = 5 moves 10 bytes.
    /// Overlapping ranges are allowed, as memmove permits.
    /// </summary>
    internal static unsafe char* wmemmove(char* _S1, char* _S2, ulong _N)
    {
        return (char*)memmove(_S1, _S2, _N * 2ul);
    }

    /// <summary>
    /// The exit function that RegisterExitHandler registers: frees the NumberFormatInfo slot.
    /// </summary>
    internal static unsafe void FreeNumFmtRoot()
    {
        // fixed pins the static slot so its address can be passed to FreeRoot. The zero check
        // skips a slot that was never created or is already freed, instead of handing FromIntPtr a
        // zero handle.
        fixed (mo* slot = &numFmtRoot)
            if (*(long*)slot != 0L)
                FreeRoot(slot);
    }

    internal static unsafe void RegisterExitHandler()
    {
        // Registers FreeNumFmtRoot to run when the process or module exits.
        _atexit_m((delegate*<void>)&FreeNumFmtRoot);
    }

    /// <summary>
    /// Needs a slot already filled by CreateRoot(mt*).
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe mt* SetTarget(mt* a, XmlDocument t)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)a));
        handle.Target = t;
        return a;
    }

    /// <summary>
    /// A target that is not an XmlDocument throws InvalidCastException; a null target returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe XmlDocument GetTarget(mt* a)
    {
        return (XmlDocument)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Needs a slot already filled by CreateRoot(mu*).
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe mu* SetTarget(mu* a, XmlNode t)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)a));
        handle.Target = t;
        return a;
    }

    /// <summary>
    /// Casts the handle target to XmlNode; a null target returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe XmlNode GetTarget(mu* a)
    {
        return (XmlNode)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Performs the same read and cast as GetTarget(mu*).
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe XmlNode Dereference(mu* a)
    {
        return (XmlNode)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Frees the XmlElement slot's handle and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(px* a)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Casts the handle target to XmlElement; a null target returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe XmlElement GetTarget(px* a)
    {
        return (XmlElement)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Performs the same read and cast as GetTarget(px*).
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe XmlElement Dereference(px* a)
    {
        return (XmlElement)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Works like CreateRoot(mo*), for a ProgressForm slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe mn* CreateRoot(mn* a)
    {
        *(long*)a = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt64();
        return a;
    }

    /// <summary>
    /// Frees the ProgressForm slot's handle and zeroes the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeRoot(mn* a)
    {
        GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Free();
        *(long*)a = 0L;
    }

    /// <summary>
    /// Needs a slot already filled by CreateRoot(mn*).
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe mn* SetTarget(mn* a, ProgressForm.ProgressForm t)
    {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)a));
        handle.Target = t;
        return a;
    }

    /// <summary>
    /// Casts the handle target to ProgressForm; a null target returns null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ProgressForm.ProgressForm GetTarget(mn* a)
    {
        return (ProgressForm.ProgressForm)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Performs the same read and cast as GetTarget(mn*).
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe ProgressForm.ProgressForm Dereference(mn* a)
    {
        return (ProgressForm.ProgressForm)GCHandle.FromIntPtr(new IntPtr(*(long*)a)).Target;
    }

    /// <summary>
    /// Acts as a constructor: it increments the shared depth and returns a unchanged. Each call
    /// must be balanced by LeaveCrashHandler.
    /// </summary>
    internal static unsafe VidLib.VidEnableCrashHandler* EnterCrashHandler(VidLib.VidEnableCrashHandler* a)
    {
        crashHandlerDepth = crashHandlerDepth + 1;
        return a;
    }

    internal static unsafe void LeaveCrashHandler(VidLib.VidEnableCrashHandler* a)
    {
        crashHandlerDepth = crashHandlerDepth - 1;
    }

    /// <summary>
    /// The id is cleared to null first, then set from the 64-bit old id that input points to.
    /// </summary>
    internal static unsafe AcDbObjectId* InitObjectId(AcDbObjectId* a, d.eg* input)
    {
        SetNull(a);
        SetFromOldId(a, (long*)input);
        return a;
    }

    /// <summary>
    /// pt holds a pointer to four Point3d values at 24-byte steps, and both arguments pass their
    /// stored pointers to PointInPolyLine as raw longs. The result is true only when
    /// OutlineCrossesBoundary(…, 4) is false, PointInPolyLine returns exactly 1 for all four
    /// corners, and BoundaryVertexInside(…, 3) is false. The checks short-circuit in that order.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsRectangleInside(VidLib.PolyLine** boundary, VidLib.Point3d** pt)
    {
        if (OutlineCrossesBoundary(boundary, pt, 4))
            return false;
        if (PointInPolyLine(*(long*)boundary, *(long*)pt, false, true) == 1
            && PointInPolyLine(*(long*)boundary, *(long*)pt + 24L, false, true) == 1
            && PointInPolyLine(*(long*)boundary, *(long*)pt + 48L, false, true) == 1
            && PointInPolyLine(*(long*)boundary, *(long*)pt + 72L, false, true) == 1
            && !BoundaryVertexInside(boundary, pt, 3))
        {
            return true;
        }
        return false;
    }

    internal static void DoNothing()
    {
    }

    /// <summary>
    /// Only nrBytes reaches malloc, so old contents are not carried over. The block must be
    /// released with free, as Deallocate does.
    /// </summary>
    internal static unsafe void* Allocate(VidLib.ArrayAllocator* a, uint nrBytes, uint oldsize_bytes, int reserved)
    {
        return malloc(nrBytes);
    }

    /// <summary>
    /// Releases with free regardless of nrBytes.
    /// </summary>
    internal static unsafe void Deallocate(VidLib.ArrayAllocator* a, void* p, uint nrBytes, int reserved)
    {
        free(p);
    }

    /// <summary>
    /// Returns c99_vsnprintfW's result unchanged.
    /// </summary>
    internal static unsafe int FormatV(char* s, ulong count, char* format, sbyte* argptr)
    {
        return c99_vsnprintfW(s, count, format, argptr);
    }

    [return: MarshalAs(UnmanagedType.U2)]
    internal static char ToWideChar(sbyte c)
    {
        // Read as an unsigned byte, so a byte of 0x80 or above becomes the Latin-1 char U+0080..U+00FF.
        return (char)(byte)c;
    }

    /// <summary>
    /// Returns WideChars' pointer into the string object, not a copy.
    /// </summary>
    internal static unsafe char* CStr(VidLib.be* a)
    {
        return WideChars(a);
    }

    /// <summary>
    /// Appends through WideAppend with -1 as its third argument and returns a for chaining.
    /// </summary>
    internal static unsafe VidLib.be* Append(VidLib.be* a, VidLib.be* other)
    {
        WideAppend((VidLib.cj*)a, (VidLib.cj*)other, -1);
        return a;
    }

    /// <summary>
    /// Compares only the first UTF-16 code unit, as an unsigned value. For example, 'a' (0x61)
    /// against 'B' (0x42) gives 1, so the order is ordinal and case-sensitive.
    /// </summary>
    internal static unsafe int Compare(char* left, char* right)
    {
        ushort first = *(ushort*)left;
        ushort second = *(ushort*)right;
        if (first > second)
            return 1;
        return first != second ? -1 : 0;
    }

    /// <summary>
    /// Forwards to NarrowFindFrom with -1 as its third argument and returns its result unchanged.
    /// </summary>
    internal static unsafe int Find(VidLib.bz* a, VidLib.bz* substr, int startAt, [MarshalAs(UnmanagedType.U1)] bool caseSens)
    {
        return NarrowFindFrom(a, substr, -1, startAt, caseSens);
    }

    /// <summary>
    /// Compares signed bytes, so 0xC3 (-61) sorts before 'A' (65) and gives -1. CompareUnsigned
    /// gives 1 for the same pair.
    /// </summary>
    internal static unsafe int Compare(sbyte* left, sbyte* right)
    {
        if (*left > *right)
            return 1;
        return *left != *right ? -1 : 0;
    }

    /// <summary>
    /// Reinterprets the string as VidLib.cj for WideFind and returns its result.
    /// </summary>
    internal static unsafe uint FindText(VidLib.be* a, char* c)
    {
        return WideFind((VidLib.cj*)a, c);
    }

    /// <summary>
    /// Reinterprets the string as VidLib.cj for WideCompare and returns its result.
    /// </summary>
    internal static unsafe int CompareText(VidLib.be* a, char* c)
    {
        return WideCompare((VidLib.cj*)a, c);
    }

    /// <summary>
    /// Reinterprets the string as VidLib.ni for NarrowFind and returns its result.
    /// </summary>
    internal static unsafe uint FindText(VidLib.bz* a, sbyte* c)
    {
        return NarrowFind((VidLib.ni*)a, c);
    }

    /// <summary>
    /// Reinterprets the string as VidLib.ni for NarrowCompare and returns its result.
    /// </summary>
    internal static unsafe int CompareText(VidLib.bz* a, sbyte* c)
    {
        return NarrowCompare((VidLib.ni*)a, c);
    }

    /// <summary>
    /// Treats both bytes as 0..255, so 0xC3 (195) against 'A' (65) gives 1.
    /// </summary>
    internal static unsafe int CompareUnsigned(sbyte* left, sbyte* right)
    {
        if (*left == *right)
            return 0;
        return (byte)*left < (byte)*right ? -1 : 1;
    }

    /// <summary>
    /// Orders by the unsigned first code unit through Compare(char*, char*).
    /// </summary>
    internal static unsafe char* Median(char* a, char* b, char* c)
    {
        if (Compare(a, b) < 0)
        {
            if (Compare(b, c) < 0)
                return b;
            return Compare(a, c) < 0 ? c : a;
        }
        if (Compare(a, c) < 0)
            return a;
        return Compare(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the two bytes of one UTF-16 code unit.
    /// </summary>
    internal static unsafe uint HashItem(char* item)
    {
        return gjq((byte*)item, 2u);
    }

    /// <summary>
    /// Uses the signed byte order, not CompareUnsigned.
    /// </summary>
    internal static unsafe sbyte* Median(sbyte* a, sbyte* b, sbyte* c)
    {
        if (Compare(a, b) < 0)
        {
            if (Compare(b, c) < 0)
                return b;
            return Compare(a, c) < 0 ? c : a;
        }
        if (Compare(a, c) < 0)
            return a;
        return Compare(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the single byte.
    /// </summary>
    internal static unsafe uint HashItem(sbyte* item)
    {
        return gjq((byte*)item, 1u);
    }

    /// <summary>
    /// Accepts an entity exactly when IsCurve, called with true, says it is a curve.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Accepts(VidLib.PolyArc* a, AcDbEntity* e)
    {
        return IsCurve(e, true);
    }

    /// <summary>
    /// Returns -1, 0 or 1 by signed 32-bit order.
    /// </summary>
    internal static unsafe int Compare(int* left, int* right)
    {
        if (*left == *right)
            return 0;
        return *left < *right ? -1 : 1;
    }

    /// <summary>
    /// Follows the same decision tree as the other Median overloads, using Compare(int*, int*).
    /// </summary>
    internal static unsafe int* Median(int* a, int* b, int* c)
    {
        if (Compare(a, b) < 0)
        {
            if (Compare(b, c) < 0)
                return b;
            return Compare(a, c) < 0 ? c : a;
        }
        if (Compare(a, c) < 0)
            return a;
        return Compare(b, c) < 0 ? c : b;
    }

    /// <summary>
    /// Hashes the 4 bytes of the int.
    /// </summary>
    internal static unsafe uint HashItem(int* item)
    {
        return gjq((byte*)item, 4u);
    }
}

/// <summary>gcroot slots: each holds the GCHandle of one managed object as a long.</summary>
internal struct mo { long handle; }
/// <summary>
/// Holds an XmlDocument handle, as its SetTarget and GetTarget overloads show.
/// </summary>
internal struct mt { long handle; }
/// <summary>
/// Holds an XmlNode handle.
/// </summary>
internal struct mu { long handle; }
/// <summary>
/// Holds an XmlElement handle.
/// </summary>
internal struct px { long handle; }
/// <summary>
/// Holds a ProgressForm handle.
/// </summary>
internal struct mn { long handle; }
