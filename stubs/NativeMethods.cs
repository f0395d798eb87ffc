// Stand-in for the Windows App Runtime loader (WindowsAppRuntime_EnsureIsLoaded of the Windows App
// SDK), which exists only on Windows. There is no runtime to load here, so it does nothing and
// returns 0 (S_OK), which lets AutoInitialize and the program start.
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
    internal static int WindowsAppRuntime_EnsureIsLoaded() => 0;
}
