/*
 * Shows error log entries fetched from the error log API service and lets the user view one in a
 * details dialog, delete one, or clear them all. The list loads on initialization. Delete and
 * clear first ask for a browser confirmation, then call the service and reload the whole list.
 * Failures are only logged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Blazor.UI.RCL.Services;
using Blazor.UI.RCL.LocalizationResources;
using Shared.Model.DTO.Admin;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using Blazor.Services.Api.Admin.Interfaces;

namespace Blazor.UI.RCL.Components.Pages.Settings.Admin;

public partial class AdminErrorLogsPanel : ApplicationComponentBase
{
    [Parameter]
    public bool Embedded { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject]
    private ILogger<AdminErrorLogsPanel> Logger { get; set; } = default!;
    [Inject]
    private IErrorLogApiService ErrorLogService { get; set; } = default!;
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Stays null until a load succeeds; a failed reload keeps the previous list.
    /// </summary>
    private List<ErrorLogDto>? logs;
    /// <summary>
    /// Starts true because the first render can happen before the initial load finishes.
    /// </summary>
    private bool isLoading = true;
    private bool showDetailsDialog = false;
    private ErrorLogDto? selectedLog;

    protected override async Task OnInitializedAsync()
    {
        await LoadLogs();
    }

    private async Task LoadLogs()
    {
        isLoading = true;
        try
        {
            logs = await ErrorLogService.GetLogsAsync(500);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load error logs");
        }
        finally
        {
            // Runs even when the fetch throws, so the loading state always ends.
            isLoading = false;
        }
    }

    private void ViewDetails(ErrorLogDto log)
    {
        if (log == null) return;
        selectedLog = log;
        showDetailsDialog = true;
    }

    private void CloseDetailsDialog()
    {
        showDetailsDialog = false;
        selectedLog = null;
    }

    private async Task DeleteLog(ErrorLogDto log)
    {
        if (log == null) return;
        // Calls the browser's window.confirm through JS interop, which returns false on Cancel.
        var confirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Delete this error log?");
        if (!confirmed) return;

        try
        {
            await ErrorLogService.DeleteLogAsync(log.Id);
            // Reloads from the server instead of removing the row locally. LoadLogs catches its
            // own errors, so the catch below sees only delete failures.
            await LoadLogs();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to delete error log {Id}", log.Id);
        }
    }

    private async Task ClearAllLogs()
    {
        var confirmed = await JSRuntime.InvokeAsync<bool>("confirm", "Are you sure you want to delete ALL error logs? This cannot be undone.");
        if (!confirmed) return;

        try
        {
            await ErrorLogService.ClearLogsAsync();
            // Reloads to show the now-empty server state.
            await LoadLogs();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to clear error logs");
        }
    }
}
