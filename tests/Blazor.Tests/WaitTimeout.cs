using System.Runtime.CompilerServices;
using Bunit;

namespace Blazor.Tests;

internal static class WaitTimeout
{
    /// <summary>Renders that wait for a service's answer get time enough on a busy or two-core machine.</summary>
    [ModuleInitializer]
    internal static void Lengthen() => BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
}
