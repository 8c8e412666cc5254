// Stand-in for the C runtime (msvcrt) functions that Module1 imports: memory, character classes,
// wide-char formatting and exit functions, done in C#.
using System;
using System.Runtime.InteropServices;
using System.Text;

internal partial class Module1
{
    internal static unsafe void* malloc(ulong size)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
    }

    internal static unsafe void free(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static unsafe void* memmove(void* dst, void* src, ulong size)
    {
        byte* to = (byte*)dst, from = (byte*)src;
        if (to < from)
            for (ulong i = 0; i < size; i++)
                to[i] = from[i];
        else
            for (ulong i = size; i-- > 0;)
                to[i] = from[i];
        return dst;
    }

    internal static int isalpha(int c)
    {
        return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') ? 1 : 0;
    }

    internal static int isdigit(int c)
    {
        return c >= '0' && c <= '9' ? 1 : 0;
    }

    /// <summary>
    /// Formats into s at most count chars with the closing 0. Each argument is an 8-byte slot at
    /// argptr: %s a wide string, %d an int, %f a double; %% is a percent sign.
    /// </summary>
    internal static unsafe int c99_vsnprintfW(char* s, ulong count, char* format, sbyte* argptr)
    {
        StringBuilder text = new StringBuilder();
        for (char* f = format; *f != 0; f++)
        {
            if (*f != '%' || f[1] == '%')
            {
                text.Append(*f);
                if (*f == '%')
                    f++;
                continue;
            }
            f++;
            if (*f == 's')
                text.Append(new string(*(char**)argptr));
            else if (*f == 'd')
                text.Append(*(int*)argptr);
            else if (*f == 'f')
                text.Append((*(double*)argptr).ToString("F6", System.Globalization.CultureInfo.InvariantCulture));
            argptr += 8;
        }
        if (count == 0)
            return 0;
        int written = (int)Math.Min((ulong)text.Length, count - 1);
        for (int i = 0; i < written; i++)
            s[i] = text[i];
        s[written] = '\0';
        return written;
    }

    internal static unsafe int _atexit_m(delegate*<void> f)
    {
        IntPtr function = (IntPtr)f;
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => ((delegate*<void>)function)();
        return 0;
    }
}
