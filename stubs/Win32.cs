// Stand-in for the Win32 functions that Module1 imports (kernel32, user32): process priority
// through System.Diagnostics.Process and message boxes through Windows Forms.
using System;
using System.Diagnostics;

internal struct HWND__ { }

internal partial class Module1
{
    internal static unsafe void* GetCurrentProcess()
    {
        return (void*)-1;
    }

    /// <summary>
    /// The Win32 priority class values are those of ProcessPriorityClass; any other value sets
    /// nothing and gives 0.
    /// </summary>
    internal static unsafe int SetPriorityClass(void* process, uint priorityClass)
    {
        if (!Enum.IsDefined(typeof(ProcessPriorityClass), (int)priorityClass))
            return 0;
        Process.GetCurrentProcess().PriorityClass = (ProcessPriorityClass)priorityClass;
        return 1;
    }

    /// <summary>
    /// The low four bits of uType are the MB_ buttons, valued as MessageBoxButtons, and the
    /// DialogResult values are the ID answers.
    /// </summary>
    internal static unsafe int MessageBoxW(HWND__* hWnd, char* lpText, char* lpCaption, uint uType)
    {
        return (int)System.Windows.Forms.MessageBox.Show(new string(lpText), new string(lpCaption), (System.Windows.Forms.MessageBoxButtons)(uType & 0xF));
    }
}
