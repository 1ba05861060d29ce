/*
 * Declares night-report operations: listing, fetching, generating, downloading a PDF, deleting,
 * emailing, per-license settings, and backfilling images from history.
 */
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client.Interfaces;

public interface INightReportApiService
{
    Task<List<NightReportDto>?> GetReportsAsync();
    Task<NightReportDto?> GetReportAsync(Guid reportId);
    /// <summary>
    /// Returns a tuple of a nullable report and a nullable error string, not a single nullable
    /// result.
    /// </summary>
    Task<(NightReportDto? Report, string? Error)> GenerateReportAsync(GenerateNightReportDto request);
    Task<byte[]?> DownloadPdfAsync(Guid reportId);
    Task<bool> DeleteReportAsync(Guid reportId);
    Task<bool> SendEmailAsync(Guid reportId, string recipientEmail);
    Task<NightReportSettingsDto?> GetSettingsAsync(Guid clientLicenseId);
    Task<NightReportSettingsDto?> UpdateSettingsAsync(Guid clientLicenseId, NightReportSettingsDto settings);
    /// <summary>
    /// The take parameter defaults to 30 and skip to 0. Year and month are optional nullable
    /// values.
    /// </summary>
    Task<List<NightReportDto>?> GetClientReportsAsync(Guid clientLicenseId,int take = 30,int skip = 0,int? year = null,int? month = null);
    Task<int> BackfillImagesFromHistoryAsync(Guid clientLicenseId);
}
