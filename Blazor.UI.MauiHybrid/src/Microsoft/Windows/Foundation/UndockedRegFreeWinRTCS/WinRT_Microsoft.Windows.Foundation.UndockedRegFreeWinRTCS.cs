/*
 * Declares a native call into Microsoft.WindowsAppRuntime.dll that takes no arguments and returns
 * an int. It binds to that exact entry name, with Unicode marshalling.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using global::System;
    using global::System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
