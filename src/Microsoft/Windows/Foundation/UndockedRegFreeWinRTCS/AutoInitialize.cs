/*
 * Module initializer that sets an environment variable to the app's base directory, then calls a
 * native method to load the Windows App runtime.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

class AutoInitialize
{
    // Workaround for https://github.com/microsoft/WindowsAppSDK/issues/1999
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    internal static void AccessWindowsAppSDK()
    {
        Environment.SetEnvironmentVariable($"MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);
        NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
    }
}
