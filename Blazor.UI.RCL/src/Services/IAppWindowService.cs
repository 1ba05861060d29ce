/*
 * Reports whether more app windows are supported and opens one.
 */
using Blazor.UI.RCL.Services.Auth;

namespace Blazor.UI.RCL.Services;

public interface IAppWindowService
{
    bool CanOpenAdditionalWindows { get; }

    Task OpenNewWindowAsync();
}
