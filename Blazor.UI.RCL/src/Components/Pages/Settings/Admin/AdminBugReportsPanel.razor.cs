/*
 * Loads the bug reports when the component initializes, lets a user open one in a details dialog,
 * and marks the selected report solved through the bug report API service. OpenDetails resets the
 * email and notification choices and the resolution status each time a report is opened, so one
 * report's outcome does not show on the next. Resolving swaps the server's returned copy into the
 * list, re-sorts it, and builds a status message from the deliveries the server reports as sent.
 * isResolvingReport blocks a second resolve while one is running.
 */
using Blazor.Services.Api.AUser.Interfaces;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Users;
using System.Linq;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;


namespace Blazor.UI.RCL.Components.Pages.Settings.Admin;

/// <summary>
/// Admin panel component for viewing beta bug reports
/// </summary>
public partial class AdminBugReportsPanel : ApplicationComponentBase
{
    [Parameter] public bool Embedded { get; set; }
    [Inject] private ILogger<AdminBugReportsPanel> Logger { get; set; } = default!;
    [Inject] private IBugReportApiService BugReportApiService { get; set; } = default!;
    [Inject] IStringLocalizer<AppRes> localizer { get; set; } = default!;

    /// <summary>
    /// Starts empty so the list is never null before or after a failed load.
    /// </summary>
    private List<BugReportDto> reports = [];
    /// <summary>
    /// Starts true, matching the load that OnInitializedAsync begins straight away.
    /// </summary>
    private bool isLoading = true;
    private bool showDetailsDialog;
    private bool sendSolvedEmail = true;
    private bool sendSolvedNotification = true;
    private bool isResolvingReport;
    private bool resolutionActionFailed;
    private string? resolutionStatusMessage;
    private BugReportDto? selectedReport;

    protected override async Task OnInitializedAsync()
    {
        await LoadReportsAsync();
    }

    private async Task LoadReportsAsync()
    {
        isLoading = true;
        try
        {
            reports = await BugReportApiService.GetBugReportsAsync(1000);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to load bug reports");
            // On failure the list falls back to empty instead of keeping earlier entries.
            reports = new List<BugReportDto>();
        }
        finally
        {
            // Cleared on both success and failure so the loading state always ends.
            isLoading = false;
        }
    }

    private void OpenDetails(BugReportDto report)
    {
        if (report == null)
        {
            return;
        }

        selectedReport = report;
        sendSolvedEmail = true;
        sendSolvedNotification = true;
        isResolvingReport = false;
        resolutionActionFailed = false;
        resolutionStatusMessage = null;
        showDetailsDialog = true;
    }

    private void CloseDetails()
    {
        showDetailsDialog = false;
        selectedReport = null;
        resolutionStatusMessage = null;
        resolutionActionFailed = false;
    }

    private async Task MarkSelectedReportSolvedAsync()
    {
        // Does nothing when no report is selected, a resolve is already running, or the report is
        // already resolved.
        if (selectedReport == null || isResolvingReport || selectedReport.IsResolved)
        {
            return;
        }

        isResolvingReport = true;
        resolutionActionFailed = false;
        resolutionStatusMessage = null;

        try
        {
            var result = await BugReportApiService.ResolveBugReportAsync(
                selectedReport.Id,
                new ResolveBugReportRequestDto
                {
                    SendEmail = sendSolvedEmail,
                    SendInAppNotification = sendSolvedNotification
                });

            // A null result or a missing BugReport counts as a failure, and selectedReport keeps
            // its old value.
            if (result?.BugReport == null)
            {
                resolutionActionFailed = true;
                resolutionStatusMessage = "The bug report could not be marked as solved.";
                return;
            }

            // The server's copy replaces the local one so IsResolved and other fields match the
            // server.
            selectedReport = result.BugReport;

            if (reports != null)
            {
                var reportIndex = reports.FindIndex(r => r.Id == selectedReport.Id);
                if (reportIndex >= 0)
                {
                    reports[reportIndex] = selectedReport;
                    // Unresolved reports sort first because false orders before true, with the
                    // newest first in each group, so the just-resolved report moves below every
                    // unresolved one.
                    reports = reports
                        .OrderBy(r => r.IsResolved)
                        .ThenByDescending(r => r.CreatedAt)
                        .ToList();
                }
            }

            var deliveryParts = new List<string>();
            if (result.EmailSent)
            {
                deliveryParts.Add("email");
            }

            if (result.NotificationSent)
            {
                deliveryParts.Add("in-app notification");
            }

            // For example, with both email and notification sent, the message ends "sent via email
            // and in-app notification."
            resolutionStatusMessage = deliveryParts.Count switch
            {
                0 => "Bug report marked as solved.",
                1 => $"Bug report marked as solved and sent via {deliveryParts[0]}.",
                _ => $"Bug report marked as solved and sent via {string.Join(" and ", deliveryParts)}."
            };

            if (!string.IsNullOrWhiteSpace(result.WarningMessage))
            {
                // A warning from the server is appended after a space, even when the resolve
                // succeeded.
                resolutionStatusMessage += $" {result.WarningMessage}";
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to resolve bug report {BugReportId}", selectedReport.Id);
            resolutionActionFailed = true;
            // The exception's own message is shown to the user, with generic text only when it is
            // blank.
            resolutionStatusMessage = string.IsNullOrWhiteSpace(ex.Message)
                ? "Failed to mark the bug report as solved."
                : ex.Message;
        }
        finally
        {
            // Cleared on every path so the resolve action can be used again.
            isResolvingReport = false;
        }
    }
}
