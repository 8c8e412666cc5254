// Stand-in for the MFC classes and functions that Module1 imports: a dialog is a record of its
// template, parent and modal result (-1 while it runs); no window is made.
using System;
using System.Diagnostics;
using System.Threading;

internal struct CObject { }
internal struct CArchive { }
internal struct CDumpContext { }
internal struct CWnd { }
internal struct AFX_MSGMAP { }
internal struct CRuntimeClass { }

internal struct CWinThread
{
    public IntPtr m_hThread;
}

internal unsafe struct CDialog
{
    public ulong m_lpszTemplateName;
    public CWnd* m_pParentWnd;
    public int m_nModalResult;
}

internal partial class Module1
{
    static unsafe AFX_MSGMAP* dialogMessageMap = (AFX_MSGMAP*)malloc(1);
    static unsafe CRuntimeClass* dialogRuntimeClass = (CRuntimeClass*)malloc(1);

    /// <summary>CWinThread's destructor: the thread's handle is closed.</summary>
    internal static unsafe void DestroyWinThread(CWinThread* thread)
    {
        thread->m_hThread = IntPtr.Zero;
    }

    internal static unsafe AFX_MSGMAP* BaseMessageMap()
    {
        return dialogMessageMap;
    }

    internal static unsafe CRuntimeClass* BaseRuntimeClass()
    {
        return dialogRuntimeClass;
    }

    /// <summary>CDialog::Create: keeps the template and the parent; the dialog then runs.</summary>
    internal static unsafe int CreateModeless(CDialog* dialog, ulong templateId, CWnd* parent)
    {
        dialog->m_lpszTemplateName = templateId;
        dialog->m_pParentWnd = parent;
        dialog->m_nModalResult = -1;
        return 1;
    }

    /// <summary>EndDialog on the dialog at that address.</summary>
    internal static unsafe void EndDialog(ulong dialog, int code)
    {
        ((CDialog*)dialog)->m_nModalResult = code;
    }

    /// <summary>True once the dialog at *dlg has ended (or there is none), waiting at most timeout ms.</summary>
    internal static unsafe bool WaitForDialogEnd(VidLib.CDynDialogEx** dlg, int timeout, long reserved)
    {
        Stopwatch waited = Stopwatch.StartNew();
        while (*dlg != null && ((CDialog*)*dlg)->m_nModalResult == -1)
        {
            if (waited.ElapsedMilliseconds >= timeout)
                return false;
            Thread.Sleep(1);
        }
        return true;
    }
}
