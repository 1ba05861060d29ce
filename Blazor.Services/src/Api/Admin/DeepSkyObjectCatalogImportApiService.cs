/*
 * Client-side wrapper that asks the server to import deep sky object catalogs, either one catalog
 * pattern at a time or every configured catalog, and returns the server's CatalogImportDto counts.
 * Both methods follow the same sequence: report the start to the optional progress sink and the
 * log, send a POST, and turn a non-success status into an HttpRequestException carrying the
 * response body. They then deserialize the result with the shared case-insensitive, string-enum
 * options and report the new, updated and skipped counts. Other failures are logged, reported and
 * rethrown unchanged.
 */
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Admin.Interfaces;

using Shared.Model.DTO.Master;

using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Blazor.Services.Api.Admin;

/// <summary>
/// Service for importing Deep Sky Object catalogs through the API
/// </summary>
public class DeepSkyObjectCatalogImportApiService : IDeepSkyObjectCatalogImportApiService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<DeepSkyObjectCatalogImportApiService> _logger;
    /// <summary>
    /// Passed only to ReadFromJsonAsync when reading responses; the request body in
    /// ImportObjectsByCatalogAsync is serialized by PostAsJsonAsync without these options.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public DeepSkyObjectCatalogImportApiService(HttpClient httpClient, ILogger<DeepSkyObjectCatalogImportApiService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // Case-insensitive matching lets server property names differ in casing from the DTO, and
        // the string enum converter accepts enum values sent as names as well as numbers.
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Import objects from a specific catalog
    /// </summary>
    /// <param name="importDto">Import options and catalog pattern</param>
    /// <param name="progress">Progress reporting</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Import results with summary statistics</returns>
    /// <exception cref="OperationCanceledException">Thrown when operation is cancelled</exception>
    /// <exception cref="HttpRequestException">Thrown when API request fails</exception>
    public async Task<CatalogImportDto> ImportObjectsByCatalogAsync(
        CatalogImportDto importDto,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            progress?.Report($"Starting import for catalog pattern: {importDto.CatalogPattern}");
            _logger.LogInformation("Starting import for catalog pattern: {CatalogPattern}", importDto.CatalogPattern);

            var response = await _httpClient.PostAsJsonAsync("api/DeepSkyObjectCatalogImport/catalog", importDto);

            if (!response.IsSuccessStatusCode)
            {
                // The body is read before throwing so that the server's error text ends up in both
                // the log entry and the exception message.
                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Error importing catalog {CatalogPattern}. Status: {StatusCode}, Error: {Error}",
                    importDto.CatalogPattern, response.StatusCode, errorContent);
                progress?.Report($"Error importing catalog: {response.StatusCode}");
                // Thrown inside the try, but the catch filter below excludes HttpRequestException,
                // so this failure is logged once here and not again.
                throw new HttpRequestException($"Error importing catalog: {response.StatusCode}. {errorContent}");
            }

            var result = await response.Content.ReadFromJsonAsync<CatalogImportDto>(_jsonOptions, cancellationToken);

            progress?.Report($"Import complete: {result!.ImportedCount} new, {result.UpdatedCount} updated, {result.SkippedCount} skipped");
            _logger.LogInformation("Import complete for catalog {CatalogPattern}: {ImportedCount} new, {UpdatedCount} updated, {SkippedCount} skipped",
                importDto.CatalogPattern, result.ImportedCount, result.UpdatedCount, result.SkippedCount);
            return result;
        }
        catch (Exception ex) when (ex is not HttpRequestException)
        {
            // Reached for every exception except HttpRequestException, such as cancellation or a
            // JSON deserialization failure; these are logged and reported with their message, then
            // rethrown with the original stack. An HttpRequestException raised by the client
            // itself also skips this block.
            _logger.LogError(ex, "Error importing catalog {CatalogPattern}", importDto.CatalogPattern);
            progress?.Report($"Error: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Import all configured catalogs
    /// </summary>
    /// <param name="forceUpdate">Whether to force update existing objects</param>
    /// <param name="progress">Progress reporting</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Import results with summary statistics</returns>
    /// <exception cref="OperationCanceledException">Thrown when operation is cancelled</exception>
    /// <exception cref="HttpRequestException">Thrown when API request fails</exception>
    public async Task<CatalogImportDto> ImportAllConfiguredCatalogsAsync(
        bool forceUpdate = false,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            progress?.Report($"Starting import for all configured catalogs");
            _logger.LogInformation("Starting import for all configured catalogs");

            // The bool is formatted by interpolation, so the query reads forceUpdate=True or
            // forceUpdate=False.
            var requestUrl = $"api/DeepSkyObjectCatalogImport/all?forceUpdate={forceUpdate}";
            // Null content sends a POST with no body; the only option travels in the query string.
            var response = await _httpClient.PostAsync(requestUrl, null, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger.LogError("Error importing all catalogs. Status: {StatusCode}, Error: {Error}",
                    response.StatusCode, errorContent);
                progress?.Report($"Error importing all catalogs: {response.StatusCode}");
                throw new HttpRequestException($"Error importing all catalogs: {response.StatusCode}. {errorContent}");
            }

            var result = await response.Content.ReadFromJsonAsync<CatalogImportDto>(_jsonOptions, cancellationToken);

            progress?.Report($"Import complete: {result!.ImportedCount} new, {result.UpdatedCount} updated, {result.SkippedCount} skipped");
            _logger.LogInformation("Import complete for all catalogs: {ImportedCount} new, {UpdatedCount} updated, {SkippedCount} skipped",
                result.ImportedCount, result.UpdatedCount, result.SkippedCount);
            return result;
        }
        catch (Exception ex) when (ex is not HttpRequestException)
        {
            _logger.LogError(ex, "Error importing all catalogs");
            progress?.Report($"Error: {ex.Message}");
            throw;
        }
    }
}
