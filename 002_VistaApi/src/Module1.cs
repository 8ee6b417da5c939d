using System.Runtime.InteropServices;

/// <summary>
/// The module-level functions the code calls: the C runtime's malloc and mbtowc, and the
/// assignment and copy of the std helper structs.
/// </summary>
internal static unsafe class Module1
{
    // Like the C runtime's malloc, the memory is not zeroed.
    internal static void* malloc(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    // The C runtime's mbtowc in the "C" locale: one byte gives one character of the same value.
    internal static int mbtowc(char* wc, sbyte* mb, uint n)
    {
        *wc = (char)(byte)*mb;
        return (*mb == 0) ? 0 : 1;
    }

    internal static void za(std.NativeAssignOps* target, std.NativeAssignOps* source)
    {
        *target = *source;
    }

    internal static void ady(std.NativeCopyOps* target, std.NativeCopyOps* source)
    {
        *target = *source;
    }
}
