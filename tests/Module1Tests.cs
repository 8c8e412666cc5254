/*
 * Unit tests for Module1 helpers: comparers and hashing, rooted object slots, process priority,
 * message boxes, character classes, the crash-handler depth counter, dialog and thread helpers,
 * native memory, text search and formatting, and polygon geometry. Answer is also used by
 * ExportTests to click through modal forms that would otherwise block the test thread. Parallel
 * runs are turned off for the assembly because the tests change process priority, static fields of
 * Module1 and ExportTests, and the set of open forms.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests
{
    /// <summary>
    /// Answers the next modal form that shows with the button whose text is given, choosing item
    /// choice of its list first when there is one.
    /// </summary>
    internal static void Answer(string button, int choice = 0)
    {
        // A WinForms Timer ticks on the thread's message loop, which a modal form keeps running,
        // so it can click while the caller is blocked. It polls every 50 ms until a matching
        // button appears and then stops.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            // Ampersands are removed because a button's text may carry a mnemonic marker.
            Button target = Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text.Replace("&", "") == button);
            if (target == null)
                return;
            timer.Stop();
            // Combo boxes beside the button are set before the click so the form can read the
            // choice as it closes.
            foreach (ComboBox list in target.Parent.Controls.OfType<ComboBox>())
                list.SelectedIndex = choice;
            target.PerformClick();
        };
        timer.Start();
    }

    [Fact]
    public void OrderingAndHashing()
    {
        // long.MinValue against 1 is a pair for which a comparer that subtracts would overflow.
        long min = long.MinValue, one = 1;
        Assert.Equal(-1, Module1.CompareInt64(&min, &one));
        Assert.Equal(1, Module1.Compare(&one, &min));
        // Compared as signed, -1 sorts below 1; compared as unsigned, the same byte is 255 and
        // sorts above 1.
        sbyte high = -1, low = 1;
        Assert.Equal(-1, Module1.Compare(&high, &low));
        Assert.Equal(1, Module1.CompareUnsigned(&high, &low));
        // Ordering goes by first and then by second, so c (0,7) < b (1,5) < a (1,9) and the median
        // is b; ordering by second alone would give c.
        VidLib.cb a = new VidLib.cb { first = 1, second = 9 }, b = new VidLib.cb { first = 1, second = 5 }, c = new VidLib.cb { first = 0, second = 7 };
        Assert.True(Module1.Median(&a, &b, &c) == &b);
        // Median returns one of its argument pointers, here &z, which holds the middle value 2.
        long x = 3, y = 1, z = 2;
        Assert.True(Module1.Median(&x, &y, &z) == &z);
        sbyte letter = (sbyte)'a';
        Assert.Equal(0xE40C292Cu, Module1.HashItem(&letter));
        // Hashing the same value twice gives the same hash, while a and b, which differ only in
        // second, hash differently.
        Assert.Equal(Module1.HashItem(&a), Module1.HashItem(&a));
        Assert.NotEqual(Module1.HashItem(&a), Module1.HashItem(&b));
    }

    [Fact]
    public void RootsAndExitHandler()
    {
        mt slot;
        XmlDocument doc = new XmlDocument();
        // A target set through the value CreateRoot returns can be read back by GetTarget on the
        // slot itself.
        Module1.SetTarget(Module1.CreateRoot(&slot), doc);
        Assert.Same(doc, Module1.GetTarget(&slot));
        Module1.FreeRoot(&slot);
        // Freeing the root zeroes the slot's first 8 bytes.
        Assert.Equal(0L, *(long*)&slot);

        // NumFmt caches its instance in numFmtRoot until FreeNumFmtRoot clears it; after that a
        // new instance is created.
        System.Globalization.NumberFormatInfo numFmt = Common.NumFmt();
        Assert.Same(numFmt, Common.NumFmt());
        // fixed pins the static field so that its address can be passed.
        fixed (mo* root = &Module1.numFmtRoot)
        {
            Assert.Same(numFmt, Module1.GetTarget(root));
            Module1.FreeNumFmtRoot();
            Assert.Equal(0L, *(long*)root);
        }
        Assert.NotSame(numFmt, Common.NumFmt());
    }

    [Fact]
    public void TogglePriorityLowersThenRestores()
    {
        // Resetting the flag makes the first toggle lower the priority whatever state an earlier
        // test left.
        Module1.priorityLowered = false;
        Module1.TogglePriority(0, 0, null);
        Assert.Equal(System.Diagnostics.ProcessPriorityClass.Idle, System.Diagnostics.Process.GetCurrentProcess().PriorityClass);
        Module1.TogglePriority(0, 0, null);
        Assert.Equal(System.Diagnostics.ProcessPriorityClass.Normal, System.Diagnostics.Process.GetCurrentProcess().PriorityClass);
    }

    [Fact]
    public void MessageBoxReturnsTheAnswer()
    {
        // Answer is armed first because MessageBox blocks. 4 is the Win32 Yes/No button set, and 7
        // is the result for No.
        Answer("No");
        fixed (char* text = "Jatketaanko?", caption = "UKTJ")
            Assert.Equal(7, Module1.MessageBox(null, text, caption, 4));
    }

    [Fact]
    public void HostChars()
    {
        // Letters, digits, '-', '.' and ':' are accepted. 0xE4 cast to sbyte is negative and is
        // rejected along with '/', space and '_'.
        Assert.All(new[] { 'a', 'Z', '7', '-', '.', ':' }, ch => Assert.Equal(1, Module1.IsHostChar(null, (sbyte)ch)));
        Assert.All(new[] { '/', ' ', '_', (char)0xE4 }, ch => Assert.Equal(0, Module1.IsHostChar(null, (sbyte)ch)));
    }

    [Fact]
    public void CrashHandlerDepth()
    {
        // The depth is checked against its starting value, and the last Leave restores that value
        // for later tests.
        int depth = Module1.crashHandlerDepth;
        Module1.EnterCrashHandler(null);
        Module1.EnterCrashHandler(null);
        Module1.LeaveCrashHandler(null);
        Assert.Equal(depth + 1, Module1.crashHandlerDepth);
        Module1.LeaveCrashHandler(null);
    }

    [Fact]
    public void DialogHelpers()
    {
        CDialog dialog;
        CWnd parent;
        // Only the low 16 bits of the template id are kept, so 0x12345 becomes 0x2345.
        Assert.NotEqual(0, Module1.CreateDialog(&dialog, 0x12345u, &parent));
        Assert.Equal(0x2345ul, dialog.m_lpszTemplateName);
        Assert.True(dialog.m_pParentWnd == &parent);
        VidLib.CDynDialogEx* running = (VidLib.CDynDialogEx*)&dialog;
        // WaitDialog returns true and leaves a modal result of 2; once the result is set back to
        // -1, a 20 ms wait ends false.
        Assert.True(Module1.WaitDialog(&running, 1000));
        Assert.Equal(2, dialog.m_nModalResult);
        dialog.m_nModalResult = -1;
        Assert.False(Module1.WaitForDialogEnd(&running, 20, 0));

        VidLib.CDialogThread thread = new VidLib.CDialogThread();
        // Any non-zero handle works here; DestroyThread must set it back to zero.
        thread.thread.m_hThread = (System.IntPtr)5;
        Module1.DestroyThread(&thread);
        Assert.Equal(System.IntPtr.Zero, thread.thread.m_hThread);
        // Both return a non-null pointer that is the same on every call.
        Assert.True(Module1.GetMessageMap(null) != null && Module1.GetMessageMap(null) == Module1.GetMessageMap(null));
        Assert.True(Module1.GetRuntimeClass() != null && Module1.GetRuntimeClass() == Module1.GetRuntimeClass());
    }

    [Fact]
    public void NativeMemory()
    {
        // 16 bytes hold 8 chars.
        char* text = (char*)Module1.Allocate(null, 16, 0, 0);
        for (int i = 0; i < 8; i++)
            text[i] = (char)('a' + i);
        // This is an overlapping forward move. Copying "abcde" two places to the right must run
        // from the end, which leaves "ab" in front and 'h' after, giving "ababcdeh"; the
        // destination pointer is returned.
        Assert.True(Module1.wmemmove(text + 2, text, 5) == text + 2);
        Assert.Equal("ababcdeh", new string(text, 0, 8));
        Module1.Deallocate(null, text, 16, 0);
        Module1.DeletePointer(Module1.Allocate(null, 8, 0, 0));
    }

    [Fact]
    public void Text()
    {
        fixed (char* abc = "abc", ca = "ca", abd = "abd", zz = "zz", format = "%s=%d %f%%")
        {
            // Appending the copy's own source onto it doubles the text to "abcabc".
            VidLib.be source = new VidLib.be { str = new VidLib.cj { chars = abc, length = 3 } }, copy = new VidLib.be();
            Module1.Assign(&copy, &source);
            Module1.Append(&copy, &source);
            Assert.Equal("abcabc", new string(Module1.CStr(&copy)));
            // "ca" is found at index 2, text that is absent gives 0xFFFFFFFF, and "abcabc" sorts
            // before "abd" because 'c' < 'd' at index 2.
            Assert.Equal(2u, Module1.FindText(&copy, ca));
            Assert.Equal(0xFFFFFFFFu, Module1.FindText(&copy, zz));
            Assert.Equal(-1, Module1.CompareText(&copy, abd));

            // The arguments take one 8-byte slot each, in the order %s, %d, %f.
            long* args = stackalloc long[3];
            *(char**)args = abc;
            *(int*)(args + 1) = -42;
            *(double*)(args + 2) = 2.5;
            // "abc=-42 2.500000%" cut to the 11 chars that fit before the closing 0.
            char* output = stackalloc char[12];
            Assert.Equal(11, Module1.FormatV(output, 12, format, (sbyte*)args));
            Assert.Equal("abc=-42 2.5", new string(output));
        }
        fixed (byte* text = new byte[] { 0x52, 0x61, 0x6A, 0x61, 0xE4, 0 }, sub = new byte[] { 0x41, 0xC4, 0 })
        {
            VidLib.bz s = new VidLib.bz { str = new VidLib.ni { chars = (sbyte*)text, length = 5 } };
            VidLib.bz part = new VidLib.bz { str = new VidLib.ni { chars = (sbyte*)sub, length = 2 } };
            // The two-byte part matches at index 3 only when the flag is false.
            Assert.Equal(3, Module1.Find(&s, &part, 0, false));
            Assert.Equal(-1, Module1.Find(&s, &part, 0, true));
            // A pointer into s's own bytes at offset 4 is found at index 4, and s compares equal
            // to its own bytes because length 5 covers every byte before the terminating 0.
            Assert.Equal(4u, Module1.FindText(&s, (sbyte*)text + 4));
            Assert.Equal(0, Module1.CompareText(&s, (sbyte*)text));
        }
        // The negative sbyte is read as the unsigned byte 0xE4.
        Assert.Equal('ä', Module1.ToWideChar(unchecked((sbyte)0xE4)));
    }

    static VidLib.Point3d* Points(params double[] xy)
    {
        // Each point takes two values, so xy.Length * 12 gives 24 bytes per point; z is set to 0.
        VidLib.Point3d* points = (VidLib.Point3d*)System.Runtime.InteropServices.Marshal.AllocHGlobal(xy.Length * 12);
        for (int i = 0; i < xy.Length / 2; i++)
            Module1.Assign(points + i, xy[2 * i], xy[2 * i + 1], 0);
        return points;
    }

    [Fact]
    public void Geometry()
    {
        VidLib.eh square = new VidLib.eh { points = Points(0, 0, 10, 0, 10, 10, 0, 10), count = 4 };
        AcGePoint3d at = new AcGePoint3d { x = 5, y = 5 };
        VidLib.Point3d inside, edge;
        Module1.Assign(&inside, &at);
        Module1.Assign(&edge, &inside);
        edge.x = 10;
        // TestPoint counts only interior points: (5,5) gives 1, while (10,5) on the edge and
        // (11,5) outside both give 0.
        Assert.Equal(1, Module1.TestPoint(&square, &inside));
        Assert.Equal(0, Module1.TestPoint(&square, &edge));
        edge.x = 11;
        Assert.Equal(0, Module1.TestPoint(&square, &edge));

        VidLib.PolyLine boundary = new VidLib.PolyLine { points = square.points, count = 4 };
        // line points at boundary, so assigning boundary further down changes what
        // IsRectangleInside sees.
        VidLib.PolyLine* line = &boundary;
        VidLib.Point3d* rectangle = Points(2, 2, 8, 2, 8, 8, 2, 8);
        // The 2..8 square lies inside the 0..10 boundary; moving one corner to x = 12 takes it
        // outside.
        Assert.True(Module1.IsRectangleInside(&line, &rectangle));
        rectangle[1].x = 12;
        Assert.False(Module1.IsRectangleInside(&line, &rectangle));
        rectangle[1].x = 8;
        // A notch reaching into the rectangle from its lower edge, touching but not crossing it.
        boundary = new VidLib.PolyLine { points = Points(0, 0, 5, 0, 5, 2, 5, 5, 5.1, 2, 5.1, 0, 10, 0, 10, 10, 0, 10), count = 9 };
        Assert.False(Module1.IsRectangleInside(&line, &rectangle));

        d.eg oldId = new d.eg { id = 0x2A };
        AcDbObjectId id;
        // InitObjectId copies the old id into handle and returns the initialised id.
        Assert.Equal(0x2AL, Module1.InitObjectId(&id, &oldId)->handle);
        // Accepts needs an open drawing. Handle 0x2A is polyline 2A on layer K, handle 0xA is
        // block A on layer M, and only the polyline is accepted.
        ExportTests.OpenDrawing();
        AcDbEntity polyline = new AcDbEntity { id = id }, block = new AcDbEntity { id = new AcDbObjectId { handle = 0xA } };
        Assert.True(Module1.Accepts(null, &polyline));
        Assert.False(Module1.Accepts(null, &block));
    }
}
