using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Client.Interfaces;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// API client for night report endpoints
/// </summary>
public class NightReportApiService : INightReportApiService
{
	private readonly HttpClient _httpClient;
	private readonly ILogger<NightReportApiService> _logger;

	public NightReportApiService(HttpClient httpClient, ILogger<NightReportApiService> logger)
	{
		_httpClient = httpClient;
		_logger = logger;
	}

	/// <summary>
	/// Get night reports from the last 30 days
	/// </summary>
	public async Task<List<NightReportDto>?> GetReportsAsync()
	{
		try
		{
			// Any failure, including a non-success status thrown by GetFromJsonAsync, is logged
			// and mapped to null.
			return await _httpClient.GetFromJsonAsync<List<NightReportDto>>("api/client/night-reports");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting night reports");
			return null;
		}
	}

	/// <summary>
	/// Get night reports for a specific client
	/// </summary>
	public async Task<List<NightReportDto>?> GetClientReportsAsync(Guid clientLicenseId, int take = 30, int skip = 0, int? year = null, int? month = null)
	{
		try
		{
			// take and skip are passed through unchecked; paging limits are left to the server.
			var url = $"api/night-reports/{clientLicenseId}?take={take}&skip={skip}";
			if (year.HasValue) url += $"&year={year.Value}";
			if (month.HasValue) url += $"&month={month.Value}";
			
			// Optional filters are appended only when given, so omitting year or month leaves the
			// server default in force.
			return await _httpClient.GetFromJsonAsync<List<NightReportDto>>(url);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting client night reports");
			return null;
		}
	}

	/// <summary>
	/// Get a specific night report by ID
	/// </summary>
	public async Task<NightReportDto?> GetReportAsync(Guid reportId)
	{
		try
		{
			return await _httpClient.GetFromJsonAsync<NightReportDto>($"api/night-reports/report/{reportId}");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting night report {ReportId}", reportId);
			return null;
		}
	}

	/// <summary>
	/// Generate a new night report
	/// </summary>
	public async Task<(NightReportDto? Report, string? Error)> GenerateReportAsync(GenerateNightReportDto request)
	{
		try
		{
			_logger.LogInformation("Calling GenerateReportAsync: ClientLicenseId={ClientId}, NightDate={NightDate}", 
				request.ClientLicenseId, request.NightDate);
			var response = await _httpClient.PostAsJsonAsync("api/night-reports/generate", request);
			_logger.LogInformation("GenerateReportAsync response: {StatusCode}", response.StatusCode);
			
			if (response.IsSuccessStatusCode)
			{
				var report = await response.Content.ReadFromJsonAsync<NightReportDto>();
				_logger.LogInformation("Report generated successfully: {ReportId}", report?.Id);
				return (report, null);
			}
			
			var error = await response.Content.ReadAsStringAsync();
			_logger.LogWarning("Generate report failed: {StatusCode} - {Error}", response.StatusCode, error);
			// Failure text is cut to its first 100 characters so a long server error body stays
			// short for the caller; the full body is logged just above.
			return (null, error.Length > 100 ? error.Substring(0, 100) : error);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error generating night report");
			// Transport or JSON failures come back as the exception message in the Error slot, so
			// callers always get either a report or an error string.
			return (null, ex.Message);
		}
	}

	/// <summary>
	/// Download PDF for a night report
	/// </summary>
	public async Task<byte[]?> DownloadPdfAsync(Guid reportId)
	{
		try
		{
			var response = await _httpClient.GetAsync($"api/night-reports/report/{reportId}/pdf");
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadAsByteArrayAsync();
			}
			// A non-success status returns null without logging, unlike the exception path.
			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error downloading night report PDF");
			return null;
		}
	}

	/// <summary>
	/// Delete a night report
	/// </summary>
	public async Task<bool> DeleteReportAsync(Guid reportId)
	{
		try
		{
			var response = await _httpClient.DeleteAsync($"api/night-reports/report/{reportId}");
			return response.IsSuccessStatusCode;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error deleting night report {ReportId}", reportId);
			return false;
		}
	}

	/// <summary>
	/// Send night report PDF via email
	/// </summary>
	public async Task<bool> SendEmailAsync(Guid reportId, string recipientEmail)
	{
		try
		{
			var response = await _httpClient.PostAsJsonAsync($"api/night-reports/report/{reportId}/send-email", 
				new { recipientEmail });
			return response.IsSuccessStatusCode;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error sending night report email");
			return false;
		}
	}

	/// <summary>
	/// Get night report settings for a client
	/// </summary>
	public async Task<NightReportSettingsDto?> GetSettingsAsync(Guid clientLicenseId)
	{
		try
		{
			return await _httpClient.GetFromJsonAsync<NightReportSettingsDto>($"api/night-reports/{clientLicenseId}/settings");
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting night report settings");
			return null;
		}
	}

	/// <summary>
	/// Update night report settings for a client
	/// </summary>
	public async Task<NightReportSettingsDto?> UpdateSettingsAsync(Guid clientLicenseId, NightReportSettingsDto settings)
	{
		try
		{
			var response = await _httpClient.PutAsJsonAsync($"api/night-reports/{clientLicenseId}/settings", settings);
			if (response.IsSuccessStatusCode)
			{
				// Check if there's actual content to deserialize
				if (response.Content?.Headers?.ContentLength == 0)
				{
					// No content returned, return the settings we sent
					return settings; 
				}

				try 
				{
					// A JSON null body also falls back to the sent settings, so a successful PUT
					// never yields null.
					return await response.Content.ReadFromJsonAsync<NightReportSettingsDto>() ?? settings;
				}
				catch
				{
					// If deserialization fails, just return what we sent
					return settings;
				}
			}
			// Null here means the server rejected the update; callers cannot tell it apart from a
			// thrown exception.
			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error updating night report settings");
			return null;
		}
	}

	/// <summary>
	/// Backfill night report images from session history
	/// </summary>
	public async Task<int> BackfillImagesFromHistoryAsync(Guid clientLicenseId)
	{
		try
		{
			var response = await _httpClient.PostAsync($"api/night-reports/{clientLicenseId}/backfill-images", null);
			if (response.IsSuccessStatusCode)
			{
				// The body is read as a bare JSON integer; zero is also what any failure returns,
				// so zero cannot distinguish "nothing backfilled" from an error.
				return await response.Content.ReadFromJsonAsync<int>();
			}
			return 0;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error backfilling images from history");
			return 0;
		}
	}
}
