/*
 * Shows a client's night reports as a paged, filterable list and lets the user generate a report
 * for a chosen night, download or email a report's PDF, delete a report, and edit the client's
 * auto-generate setting. All state is tied to ClientLicenseId: when that id changes,
 * OnParametersSetAsync clears the list, the expanded rows and the settings, then loads the first
 * page and the settings in that order. LoadReports always refetches the first page with the
 * current year/month filter, and LoadMoreReports appends further pages, so the two share _reports
 * and _hasMoreReports. Loading, saving, generating and deleting each set a busy flag that is
 * cleared in a finally block.
 */
using Blazor.UI.RCL.Components.Common;
using Blazor.UI.RCL.LocalizationResources;
using Blazor.UI.RCL.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Shared.Model.Common;
using Shared.Model.DTO.Client;
using Shared.Services.Helper;

namespace Blazor.UI.RCL.Components.Client;

public partial class NightReportViewer : ApplicationComponentBase
{
    [Parameter]
    public Guid ClientLicenseId { get; set; }
    
    [Parameter]
    public string ClientName { get; set; }
    
    [Parameter]
    public string? EmailRecipient { get; set; }

    [Parameter]
    public string? ObservatoryTimezone { get; set; }

    [Parameter]
    public bool UseInternalScroll { get; set; } = false;
    
    /// <summary>
    /// Null means nothing has been loaded for the current client; OnParametersSetAsync uses that to
    /// trigger a load, and LoadMoreReports refuses to run while it is null.
    /// </summary>
    private List<NightReportDto> _reports;
    private bool _isLoading;
    private bool _isLoadingMore;
    private bool _isGenerating;

    private bool _showSettings = false;
    private bool _isSavingSettings;

    private NightReportSettingsDto _settings = new NightReportSettingsDto();

    private DateTime _selectedNightDate = DateTime.Today;
    private int? _filterYear;
    private int? _filterMonth;

    /// <summary>
    /// Ids of rows shown expanded; cleared on client change, and a deleted report's id is removed
    /// from it.
    /// </summary>
    private HashSet<Guid> _expandedReports = new();
    private bool _isDeletingReport;
    /// <summary>
    /// Page size for both the first page and each further page; a full page sets _hasMoreReports,
    /// e.g. 20 rows gives true and 19 gives false.
    /// </summary>
    private int _pageSize = 20;
    private bool _hasMoreReports = true;
    private DialogYesNo? _deleteReportDialog;
    /// <summary>
    /// Holds the report chosen for deletion between opening the confirmation dialog and its close
    /// callback.
    /// </summary>
    private Guid? _reportToDeleteId;
    private string _deleteReportDialogContent = string.Empty;

    private string? _generateError;

    // Track which client's data we've loaded
    private Guid _loadedClientId = Guid.Empty;
    
    protected override Task OnInitializedAsync()
    {
        // Defer loading to OnParametersSetAsync where we have the clientLicenseId
        return Task.CompletedTask;
    }
    
    protected override async Task OnParametersSetAsync()
    {
        // With no client id nothing is loaded, and any earlier list stays on screen.
        if (ClientLicenseId == Guid.Empty)
            return;
        
        // Only reload if the client changed or we haven't loaded yet
        if (_loadedClientId != ClientLicenseId)
        {
            // Recorded before the awaits, so a parameter update arriving during loading with the
            // same id does not start a second full reset.
            _loadedClientId = ClientLicenseId;
            _expandedReports.Clear();
            _reports = null;
            _hasMoreReports = true;
            _settings = new NightReportSettingsDto();
            await LoadReports();
            await LoadSettings();
        }
        else if (_reports == null && !_isLoading)
        {
            await LoadReports();
        }
    }
    
    private void ToggleSettings()
    {
        _showSettings = !_showSettings;
        StateHasChanged();
    }
    
    private void ToggleReportExpand(Guid reportId)
    {
        if (_expandedReports.Contains(reportId))
            _expandedReports.Remove(reportId);
        else
            _expandedReports.Add(reportId);
        
        StateHasChanged();
    }
    
    private void ToggleAutoGenerate()
    {
        // Changes only the local copy; the setting is persisted only when SaveSettings runs.
        _settings.AutoGenerateReport = !_settings.AutoGenerateReport;
        StateHasChanged();
    }
    
    private async Task LoadSettings()
    {
        if (ClientLicenseId == Guid.Empty)
            return;
        
        try
        {
            var settings = await ReportService.GetSettingsAsync(ClientLicenseId);
            // A null response keeps the current settings, which after a client change are the
            // fresh defaults.
            if (settings != null)
                _settings = settings;
        }
        catch (Exception ex)
        {
            // Failures are only written to the console, so the panel silently shows defaults.
            Console.WriteLine($"Error loading settings: {ex.Message}");
        }
    }
    
    private async Task SaveSettings()
    {
        if (ClientLicenseId == Guid.Empty)
            return;
        
        _isSavingSettings = true;
        StateHasChanged();
        
        try
        {
            // Stamps the current client onto the DTO so the saved settings match the id in the
            // call.
            _settings.ClientLicenseId = ClientLicenseId;
            await ReportService.UpdateSettingsAsync(ClientLicenseId, _settings);
            // Closes the panel only on success; on failure it stays open with the user's edits.
            _showSettings = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error saving settings: {ex.Message}");
        }
        finally
        {
            _isSavingSettings = false;
            StateHasChanged();
        }
    }
    
    /// <summary>
    /// Returns true only when the service returned a list. With preserveExistingOnFailure, a null
    /// result or exception leaves the current list in place instead of replacing it with an empty
    /// one; deletion uses this so a failed refresh keeps the pruned list.
    /// </summary>
    private async Task<bool> LoadReports(bool preserveExistingOnFailure = false)
    {
        if (ClientLicenseId == Guid.Empty)
            return false;
        
        _isLoading = true;
        StateHasChanged();
        
        try
        {
            // Load first page - filter by year/month if selected
            var reports = await ReportService.GetClientReportsAsync(ClientLicenseId, _pageSize, 0, _filterYear, _filterMonth);
            if (reports == null)
            {
                if (!preserveExistingOnFailure)
                {
                    _reports = new List<NightReportDto>();
                }

                _hasMoreReports = false;
                return false;
            }

            _reports = reports;
            // A page shorter than _pageSize means the server has no more rows for this filter.
            _hasMoreReports = _reports.Count >= _pageSize;
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading reports: {ex.Message}");
            if (!preserveExistingOnFailure)
            {
                _reports = new List<NightReportDto>();
            }

            _hasMoreReports = false;
            return false;
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }
    
    private async Task LoadMoreReports()
    {
        if (ClientLicenseId == Guid.Empty || _reports == null)
            return;
        
        _isLoadingMore = true;
        StateHasChanged();
        
        try
        {
            // The offset is the number of rows already held, e.g. with 40 loaded it asks for 20
            // rows starting at 40.
            var moreReports = await ReportService.GetClientReportsAsync(ClientLicenseId, _pageSize, _reports.Count, _filterYear, _filterMonth);
            if (moreReports != null && moreReports.Any())
            {
                _reports.AddRange(moreReports);
                _hasMoreReports = moreReports.Count >= _pageSize; // Still has more if we got a full page
            }
            else
            {
                // A null or empty page ends paging.
                _hasMoreReports = false;
            }
        }
        catch (Exception ex)
        {
            // On an exception _hasMoreReports is left unchanged, so the user can try again.
            Console.WriteLine($"Error loading more reports: {ex.Message}");
        }
        finally
        {
            _isLoadingMore = false;
            StateHasChanged();
        }
    }
    
    private async Task ApplyFilter()
    {
        // Reloads only the first page with the current filter values, dropping any pages appended
        // earlier.
        await LoadReports();
    }
    
    private async Task ClearFilter()
    {
        _filterYear = null;
        _filterMonth = null;
        await LoadReports();
    }
    
    private async Task GenerateReport()
    {
        if (ClientLicenseId == Guid.Empty)
        {
            _generateError = "No client selected";
            return;
        }
        
        _isGenerating = true;
        _generateError = null;
        StateHasChanged();
        
        try
        {
            // Only the date part is sent, with an unspecified kind, so the night is passed as a
            // calendar date with no UTC or local marking.
            var request = new GenerateNightReportDto
            {
                ClientLicenseId = ClientLicenseId,
                NightDate = DateTime.SpecifyKind(_selectedNightDate.Date, DateTimeKind.Unspecified)
            };
            
            var (report, errorMessage) = await ReportService.GenerateReportAsync(request);
            
            if (report != null)
            {
                // On success the first page is refetched rather than inserting the new report
                // locally.
                await LoadReports();
            }
            else
            {
                // Without a service message the error names the night, formatted as short month,
                // two-digit day and year.
                _generateError = errorMessage ?? $"No data for {_selectedNightDate:MMM dd, yyyy}";
            }
        }
        catch (Exception ex)
        {
            _generateError = ex.Message;
        }
        finally
        {
            _isGenerating = false;
            StateHasChanged();
        }
    }
    
    [Inject]
    private IStringLocalizer<AppRes> localizer { get; set; }

    [Inject]
    private Blazor.Services.View.Events.Interfaces.INotificationEventService NotificationService { get; set; } = null!;

    [Inject]
    private Blazor.UI.RCL.Services.IFileDownloadService FileDownloadService { get; set; } = null!;
    
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    
    [Inject]
    private Blazor.Services.Api.Client.Interfaces.INightReportApiService ReportService { get; set; } = null!;

    /// <summary>
    /// Builds the file name from the sanitized client name and the night date, e.g. "North Site"
    /// gives NightReport_North-Site_yyyy-MM-dd.pdf.
    /// </summary>
    private async Task DownloadPdf(Guid reportId)
    {
        try
        {
            var pdfBytes = await ReportService.DownloadPdfAsync(reportId);
            if (pdfBytes != null)
            {
                var report = _reports?.FirstOrDefault(r => r.Id == reportId);
                // If the report is not in the loaded list, today's date is used in the name.
                var nightDate = report?.NightDate ?? DateTime.Today;
                var clientNamePrefix = !string.IsNullOrEmpty(ClientName) ? SanitizeFileName(ClientName) + "_" : "";
                var fileName = $"NightReport_{clientNamePrefix}{nightDate:yyyy-MM-dd}.pdf";

                // In the browser the bytes go straight to the JS downloadFile function as base64;
                // elsewhere the native save is tried first, falling back to JS when it returns
                // false.
                if (OperatingSystem.IsBrowser() || !await FileDownloadService.SaveAndOpenFileAsync(fileName, pdfBytes, "application/pdf"))
                {
                    var base64 = Convert.ToBase64String(pdfBytes);
                    await JSRuntime.InvokeVoidAsync("downloadFile", fileName, base64, "application/pdf");
                }
            }
            else
            {
                NotificationService.ShowToast(EToastType.Error, "Failed to download night report PDF.", "Night Reports", 5000);
            }
        }
        catch (Exception ex)
        {
            NotificationService.ShowToast(EToastType.Error, ex.Message, "Night Reports", 5000);
        }
    }

    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Splitting on invalid characters and joining the pieces drops those characters, then
        // spaces become hyphens, e.g. "A/B Obs" becomes "AB-Obs".
        return string.Join("", name.Split(invalid, StringSplitOptions.RemoveEmptyEntries)).Replace(" ", "-");
    }
    
    private async Task SendEmail(Guid reportId)
    {
        // Without a recipient the call returns with no message to the user.
        if (string.IsNullOrEmpty(EmailRecipient))
            return;
        
        try
        {
            await ReportService.SendEmailAsync(reportId, EmailRecipient);
        }
        catch (Exception ex)
        {
            // Errors are only logged; no toast is shown.
            Console.WriteLine($"Error sending email: {ex.Message}");
        }
    }

    /// <summary>
    /// Records the target and the dialog text; the user's answer arrives in
    /// OnDeleteReportDialogClosed, and nothing is shown if the dialog reference is not yet set.
    /// </summary>
    private async Task ConfirmDeleteReportAsync(NightReportDto report)
    {
        _reportToDeleteId = report.Id;
        _deleteReportDialogContent = $"Delete the night report for {report.NightDate:MMM dd, yyyy}? This cannot be undone.";

        if (_deleteReportDialog is not null)
        {
            await _deleteReportDialog.Show();
        }
    }

    private async Task OnDeleteReportDialogClosed(bool confirmed)
    {
        // A cancel, or a close with no pending id, clears the pending state and stops there.
        if (!confirmed || !_reportToDeleteId.HasValue)
        {
            _reportToDeleteId = null;
            _deleteReportDialogContent = string.Empty;
            return;
        }

        // A second confirmation while a delete is running is ignored; this return comes before the
        // try, so the pending state is left for the running delete to clear.
        if (_isDeletingReport)
        {
            return;
        }

        try
        {
            _isDeletingReport = true;

            var reportId = _reportToDeleteId.Value;
            var deleted = await ReportService.DeleteReportAsync(reportId);

            if (!deleted)
            {
                NotificationService.ShowToast(EToastType.Error, "That night report could not be deleted.", "Night Reports", 5000);
                return;
            }

            if (_reports != null)
            {
                // The row is removed locally first, so it disappears even if the later reload
                // fails.
                _reports = _reports.Where(r => r.Id != reportId).ToList();
            }

            _expandedReports.Remove(reportId);
            // Renders the pruned list before the reload's await.
            await InvokeAsync(StateHasChanged);

            // Refreshes from the server so paging offsets and counts match what remains.
            var reloaded = await LoadReports(preserveExistingOnFailure: true);

            if (!reloaded)
            {
                NotificationService.ShowToast(EToastType.Warning, "Night report deleted, but the refreshed list could not be fully reloaded.", "Night Reports", 5000);
                return;
            }

            NotificationService.ShowToast(EToastType.Success, "Night report deleted.", "Night Reports", 5000);
        }
        catch (Exception e)
        {
            NotificationService.ShowToast(EToastType.Error, e.Message, "Night Reports", 5000);
            return;
        }
        finally
        {
            // Runs on every path inside the try, including the early returns, so the dialog state
            // is always reset.
            _isDeletingReport = false;
            _reportToDeleteId = null;
            _deleteReportDialogContent = string.Empty;
            await InvokeAsync(StateHasChanged);
        }
    }
    
    private string GetSuccessRateColor(double rate)
    {
        // Thresholds on a percentage: 95 is green, 75 is yellow, 69.9 is red.
        return rate switch
        {
            >= 90 => "text-green-600",
            >= 70 => "text-yellow-600",
            _ => "text-red-600"
        };
    }

    /// <summary>
    /// Convert any input datetime to the observatory timezone for display
    /// </summary>
    private DateTime ToObservatoryTime(DateTime inputTime)
    {
        // Delegates to TimezoneHelper.ToDisplayTime, passing ObservatoryTimezone, which may be
        // null.
        return TimezoneHelper.ToDisplayTime(inputTime, ObservatoryTimezone);
    }
}
