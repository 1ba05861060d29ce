namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    // Module initializer to force the runtime to load first.
    internal class AutoInitialize
    {
        /// <summary>
        /// Module initializers run before any other code in this assembly, so the runtime is loaded
        /// before any WinRT activation.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    // This code will be executed in the main module app initialization (as a module initializer) so it'll happen prior to any WinRT component activation. 
    // This allow us to forcefully call WindowsAppSDK, so the runtime will be able to be loaded (use the framework package declared on the application manifest).
    // In order to force the runtime to load as a self-contained and to utilize this module you need to: 
    //  - Edit the .csproj `$(WindowsSdkPackageVersion)` property to set a fixed version number instead of a wildcard.
    //  - Add the module initializer to your application project. Initializers defined in reference projects will not be executed.
    //  - Stop using the framework reference by:
    //      - Edit the .csproj 
    //      - Remove `$(WindowsSdkPackageVersion)` from the value of the `RuntimeHostConfigurationOption` item named `Microsoft.Windows.ApplicationModel.DynamicDependency.Bootstrap`"
    //      - Remove the `TargetPlatformVersion` property
    //      - Remove the framework package reference: `<FrameworkReference Include="Microsoft.WindowsAppRuntime.$(WindowsSdkPackageVersion)" />`
    //      - Edit the application manifest to remove the `<maxversiontested>` node entry
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // Points the runtime at the application's own directory so it is loaded from there
            // rather than from an installed framework package; this must precede the load call.
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
