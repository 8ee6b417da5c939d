/*
 * Two native-layout structs each have a static member that takes target and source pointers and
 * passes both, in that order, to Module1.za and Module1.ady respectively.
 */
namespace std
{
    using System.Runtime.CompilerServices;
    using Microsoft.VisualC;

    [NativeCppClass(), MiscellaneousBits(0x40), DebugInfoInPDB()]
    internal struct NativeAssignOps
    {
        [SpecialName]
        public static unsafe void AssignFrom(NativeAssignOps* target, NativeAssignOps* source)
        {
            Module1.za(target, source);
        }
    }

    [NativeCppClass(), MiscellaneousBits(0x40), DebugInfoInPDB()]
    internal struct NativeCopyOps
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeCopyOps* target, NativeCopyOps* source)
        {
            Module1.ady(target, source);
        }
    }
}
