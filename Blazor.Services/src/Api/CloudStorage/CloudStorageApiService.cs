/*
 * Calls a cloud storage web API for usage figures, calibration library assets, calibration
 * matches, integration previews, captured image originals, export archives and file uploads. Most
 * public methods build a relative URL, send it through the injected client, check the status
 * through one of three paths, and read the JSON reply with the shared options. Downloads all pass
 * through one streaming helper that writes to disk and reports progress. Uploads run in three
 * steps: create a session on the API, PUT the bytes to the returned URL with a second client, then
 * finalize, aborting the session if a later step fails.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.CloudStorage.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.CloudStorage;
using Shared.Model.DTO.Scheduler;

namespace Blazor.Services.Api.CloudStorage
{
    /// <summary>
    /// API client for SupaManager cloud storage, cloud jobs, and cloud image viewer access.
    /// </summary>
    /// <param name="httpClient">SupaManager API HTTP client.</param>
    /// <param name="httpClientFactory">Factory used to create the unauthenticated object-storage upload client.</param>
    /// <param name="logger">Logger.</param>
    public class CloudStorageApiService : ICloudStorageApiService
    {
        /// <summary>
        /// Receives every API call. All its URLs are relative, so the client must already carry a
        /// base address or each request fails.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Named client "CloudObjectStorageUpload", created once in the constructor and used only
        /// for the PUT to the absolute upload URL that a created upload session returns.
        /// </summary>
        private readonly HttpClient _uploadHttpClient;
        private readonly ILogger<CloudStorageApiService> _logger;

        /// <summary>
        /// Options for reading every JSON reply and for the few request bodies that pass them
        /// explicitly: property names match in any case, are written in camelCase, and enums travel
        /// as their names. Calls that pass no options serialize their request body with the JSON
        /// extension defaults instead.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters =
            {
                new JsonStringEnumConverter()
            }
        };

        /// <summary>
        /// No enum converter here, so enums in the request are written as numbers. Only the
        /// calibration asset metadata update uses these options.
        /// </summary>
        private readonly JsonSerializerOptions _numericEnumWriteOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// Each dependency is checked, and a null one throws ArgumentNullException before any state
        /// is kept.
        /// </summary>
        public CloudStorageApiService(HttpClient httpClient,
            IHttpClientFactory httpClientFactory,
            ILogger<CloudStorageApiService> logger)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            // A null factory and a null client returned by the factory both end in the same
            // ArgumentNullException.
            _uploadHttpClient = httpClientFactory?.CreateClient("CloudObjectStorageUpload")
                                ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<CloudStorageUsageDto> GetUsageAsync()
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status. A literal JSON
            // null body becomes an ApplicationException, so callers never receive null.
            return await _httpClient.GetFromJsonAsync<CloudStorageUsageDto>("api/cloud-storage/usage", _jsonOptions)
                   ?? throw new ApplicationException("Cloud storage usage could not be loaded.");
        }

        public async Task<IReadOnlyList<CloudStorageTargetUsageDto>> GetStorageBreakdownAsync()
        {
            // A null payload is turned into an empty list instead of an error. The list readers
            // below follow the same pattern.
            return await _httpClient.GetFromJsonAsync<List<CloudStorageTargetUsageDto>>("api/cloud-storage/storage-breakdown", _jsonOptions)
                   ?? [];
        }

        public async Task<IReadOnlyList<CalibrationLibraryAssetDto>> GetCalibrationAssetsAsync(bool mastersOnly = false, bool enabledOnly = true)
        {
            // bool.ToString gives "True" or "False", so both flags are lowercased to
            // "true"/"false" for the query string.
            var url = $"api/cloud-storage/calibration-assets?mastersOnly={mastersOnly.ToString().ToLowerInvariant()}&enabledOnly={enabledOnly.ToString().ToLowerInvariant()}";
            return await _httpClient.GetFromJsonAsync<List<CalibrationLibraryAssetDto>>(url, _jsonOptions)
                   ?? [];
        }

        public async Task<CalibrationLibraryAssetDto> SetCalibrationAssetEnabledAsync(Guid assetId, bool isEnabled)
        {
            // The request body uses the default JSON settings, not _jsonOptions. Only the reply is
            // read with the shared options.
            var response = await _httpClient.PutAsJsonAsync($"api/cloud-storage/calibration-assets/{assetId}/enabled", new SetCalibrationAssetEnabledRequestDto
            {
                IsEnabled = isEnabled
            });
            // Fails with the plain status exception, which does not include the response body.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<CalibrationLibraryAssetDto>(_jsonOptions)
                   ?? throw new ApplicationException("Calibration asset state update returned no payload.");
        }

        public async Task<CalibrationLibraryAssetDto> UpdateCalibrationAssetMetadataAsync(
            Guid assetId,
            UpdateCalibrationAssetMetadataRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // Uses _numericEnumWriteOptions, so enum values in the metadata request reach the API
            // as numbers.
            using var response = await _httpClient.PutAsJsonAsync(
                $"api/cloud-storage/calibration-assets/{assetId}/metadata",
                request,
                _numericEnumWriteOptions,
                cancellationToken);

            // On failure the thrown message carries the status code, reason phrase and up to 600
            // characters of the response body.
            await EnsureSuccessWithDetailsAsync(response, "update calibration asset metadata", cancellationToken);

            return await response.Content.ReadFromJsonAsync<CalibrationLibraryAssetDto>(_jsonOptions, cancellationToken)
                   ?? throw new ApplicationException("Calibration asset metadata update returned no payload.");
        }

        public async Task<CalibrationAssetDownloadResult?> DownloadCalibrationAssetAsync(
            Guid assetId,
            string destinationPath,
            IProgress<CloudDownloadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // A 404 arrives as a null tuple and is passed on as null. Any other failure throws
            // from the shared download helper.
            var download = await DownloadFileToPathAsync(
                $"api/cloud-storage/calibration-assets/{assetId}/download",
                destinationPath,
                progress,
                cancellationToken);

            return download is null
                ? null
                : new CalibrationAssetDownloadResult(
                    download.Value.FilePath,
                    download.Value.FileName,
                    download.Value.ContentType,
                    download.Value.Size);
        }

        public async Task DeleteCalibrationAssetAsync(Guid assetId, CancellationToken cancellationToken = default)
        {
            using var response = await _httpClient.DeleteAsync($"api/cloud-storage/calibration-assets/{assetId}", cancellationToken);
            response.EnsureSuccessStatusCode();
        }

        public async Task<string?> GetCalibrationAssetPreviewImageDataUrlAsync(
            Guid assetId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The whole reply is buffered in memory, because it is turned into a single base64
                // string.
                using var response = await _httpClient.GetAsync($"api/cloud-storage/calibration-assets/{assetId}/preview", cancellationToken);
                // Checked before the success test, so a missing preview yields null rather than an
                // exception.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                // For other failures the message comes from the API's problem detail when the body
                // has one. That HttpRequestException is logged by the catch below and rethrown.
                await EnsureCloudStorageResponseSuccessAsync(response, "calibration asset preview");

                var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken);
                if (bytes.Length == 0)
                {
                    return null;
                }

                // Falls back to image/jpeg when no Content-Type header came back. For example, PNG
                // bytes with image/png give "data:image/png;base64,…".
                var contentType = response.Content.Headers.ContentType?.MediaType ?? "image/jpeg";
                return $"data:{contentType};base64,{Convert.ToBase64String(bytes)}";
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException is logged here. Cancellation and other exceptions pass
                // through without a log entry.
                _logger.LogWarning(ex, "Failed to load calibration asset preview {AssetId}", assetId);
                throw;
            }
        }

        public async Task<CloudJobEnqueueResultDto> RequestPreviewRegenerationAsync(
            Guid astroImageId,
            bool overwriteExistingPreviews = false,
            CancellationToken cancellationToken = default)
        {
            var request = new CloudPreviewRegenerationRequestDto
            {
                OverwriteExistingPreviews = overwriteExistingPreviews
            };

            // This request body is serialized with _jsonOptions, so any enums in it are sent as
            // names.
            using var response = await _httpClient.PostAsJsonAsync(
                $"api/cloud-storage/astro-images/{astroImageId}/regenerate-previews",
                request,
                _jsonOptions,
                cancellationToken);

            await EnsureCloudStorageResponseSuccessAsync(response, "preview regeneration");

            // An empty reply throws InvalidOperationException here, unlike the
            // ApplicationException used elsewhere.
            return await response.Content.ReadFromJsonAsync<CloudJobEnqueueResultDto>(_jsonOptions, cancellationToken)
                   ?? throw new InvalidOperationException("Preview regeneration response was empty.");
        }

        public async Task<IReadOnlyList<CapturedImageCalibrationMatchDto>> GetCalibrationMatchesAsync(int take = 100, bool manualOnly = false)
        {
            // take goes into the query string as given, with no clamping.
            var url = $"api/cloud-storage/calibration-matches?take={take}&manualOnly={manualOnly.ToString().ToLowerInvariant()}";
            return await _httpClient.GetFromJsonAsync<List<CapturedImageCalibrationMatchDto>>(url, _jsonOptions)
                   ?? [];
        }

        public async Task<CapturedImageCalibrationMatchDto?> GetCalibrationMatchAsync(Guid capturedImageId)
        {
            // A JSON null body returns null. A non-success status, including 404, still throws
            // from GetFromJsonAsync.
            return await _httpClient.GetFromJsonAsync<CapturedImageCalibrationMatchDto?>(
                $"api/cloud-storage/captured-images/{capturedImageId}/calibration-match",
                _jsonOptions);
        }

        public async Task<CapturedImageCalibrationMatchDto> OverrideCalibrationMatchAsync(
            Guid capturedImageId,
            OverrideCalibrationMatchRequestDto request)
        {
            var response = await _httpClient.PutAsJsonAsync(
                $"api/cloud-storage/captured-images/{capturedImageId}/calibration-match/override",
                request);
            // Plain status check with no body detail in the exception.
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<CapturedImageCalibrationMatchDto>(_jsonOptions)
                   ?? throw new ApplicationException("Calibration override returned no payload.");
        }

        public async Task<CloudJobEnqueueResultDto> RematchCalibrationAsync(Guid capturedImageId)
        {
            // POST with no body; the image id in the path is the only input.
            var response = await _httpClient.PostAsync(
                $"api/cloud-storage/captured-images/{capturedImageId}/rematch-calibration",
                content: null);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<CloudJobEnqueueResultDto>(_jsonOptions)
                   ?? throw new ApplicationException("Calibration re-match request returned no payload.");
        }

        public async Task<CloudCalibrationRematchBulkResultDto> RematchCalibrationBulkAsync(IReadOnlyCollection<Guid> capturedImageIds)
        {
            // Drops empty ids and duplicates. For example [a, Guid.Empty, a, b] becomes [a, b]. If
            // every id was empty, an empty list is still posted.
            var request = new RequestCalibrationRematchBulkDto
            {
                CapturedImageIds = capturedImageIds
                    .Where(id => id != Guid.Empty)
                    .Distinct()
                    .ToList()
            };

            var response = await _httpClient.PostAsJsonAsync(
                "api/cloud-storage/calibration-matches/rematch",
                request);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<CloudCalibrationRematchBulkResultDto>(_jsonOptions)
                   ?? new CloudCalibrationRematchBulkResultDto();
        }

        public async Task<IReadOnlyList<IntegrationPreviewDto>> GetIntegrationPreviewsAsync(
            Guid scheduledTargetId,
            Guid? imagingGoalId = null,
            int take = 5)
        {
            // take is clamped to 1..25, so 0 becomes 1 and 100 becomes 25. The Guid is written in
            // its default hyphenated form.
            var url = $"api/cloud-storage/integration-previews?scheduledTargetId={scheduledTargetId}&take={Math.Clamp(take, 1, 25)}";
            if (imagingGoalId.HasValue)
            {
                // The goal filter is appended only when a value is supplied, so leaving it out
                // queries across all goals of the target.
                url += $"&imagingGoalId={imagingGoalId.Value}";
            }

            return await _httpClient.GetFromJsonAsync<List<IntegrationPreviewDto>>(url, _jsonOptions) ?? [];
        }

        public async Task<CloudJobEnqueueResultDto> RequestIntegrationPreviewAsync(RequestIntegrationPreviewDto request)
        {
            var response = await _httpClient.PostAsJsonAsync("api/cloud-storage/integration-previews", request);
            // The error message comes from the problem detail in the body when present, otherwise
            // from the status.
            await EnsureCloudStorageResponseSuccessAsync(response, "integration preview request");

            return await response.Content.ReadFromJsonAsync<CloudJobEnqueueResultDto>(_jsonOptions)
                   ?? throw new ApplicationException("Integration preview request returned no payload.");
        }

        public async Task<IntegrationPreviewDto> CancelIntegrationPreviewAsync(Guid integrationPreviewId)
        {
            // POST with no body. The reply is the updated preview record.
            var response = await _httpClient.PostAsync($"api/cloud-storage/integration-previews/{integrationPreviewId}/cancel", content: null);
            await EnsureCloudStorageResponseSuccessAsync(response, "integration preview cancel");

            return await response.Content.ReadFromJsonAsync<IntegrationPreviewDto>(_jsonOptions)
                   ?? throw new ApplicationException("Integration preview cancel request returned no payload.");
        }

        public async Task DeleteIntegrationPreviewAsync(Guid integrationPreviewId)
        {
            // No reply body is read. Success is signalled by returning without an exception.
            var response = await _httpClient.DeleteAsync($"api/cloud-storage/integration-previews/{integrationPreviewId}");
            await EnsureCloudStorageResponseSuccessAsync(response, "integration preview delete");
        }

        public async Task<CloudImageContentResult?> GetIntegrationPreviewImageAsync(Guid integrationPreviewId)
        {
            try
            {
                using var response = await _httpClient.GetAsync($"api/cloud-storage/integration-previews/{integrationPreviewId}/image");
                // A missing preview maps to null, like an empty body below.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                // The failure label becomes "integration preview image" in the fallback message.
                await EnsureIntegrationPreviewResponseSuccessAsync(response, "image");

                var bytes = await response.Content.ReadAsByteArrayAsync();
                if (bytes.Length == 0)
                {
                    return null;
                }

                // Same image/jpeg default as the calibration asset preview.
                var contentType = response.Content.Headers.ContentType?.MediaType ?? "image/jpeg";
                return new CloudImageContentResult(bytes, contentType);
            }
            catch (HttpRequestException ex)
            {
                _logger.LogWarning(ex, "Failed to load integration preview image {IntegrationPreviewId}", integrationPreviewId);
                throw;
            }
        }

        public async Task<string?> GetIntegrationPreviewImageDataUrlAsync(Guid integrationPreviewId)
        {
            // Reuses the byte loader, so its 404, empty-body and logging behaviour carry over.
            // Null passes straight through.
            var result = await GetIntegrationPreviewImageAsync(integrationPreviewId);
            return result == null ? null : $"data:{result.ContentType};base64,{Convert.ToBase64String(result.Content)}";
        }

        public async Task<IntegrationPreviewLinearDataDto?> GetIntegrationPreviewLinearDataAsync(Guid integrationPreviewId)
        {
            try
            {
                // The reply body is raw pixel bytes, with the image dimensions and processing
                // settings carried in custom headers.
                using var response = await _httpClient.GetAsync($"api/cloud-storage/integration-previews/{integrationPreviewId}/linear-data");
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                await EnsureIntegrationPreviewResponseSuccessAsync(response, "linear data");

                var bytes = await response.Content.ReadAsByteArrayAsync();
                if (bytes.Length == 0)
                {
                    return null;
                }

                // A missing or unparsable width or height throws HttpRequestException inside the
                // try, so it is logged and rethrown like a transport failure.
                var width = ReadRequiredIntHeader(response, "X-Image-Width");
                var height = ReadRequiredIntHeader(response, "X-Image-Height");
                // Optional headers fall back to a scale of 25, the method "none" and no sigma when
                // absent or unparsable.
                var previewScalePercent = ReadOptionalIntHeader(response, "X-Preview-Scale-Percent") ?? 25;
                var rejectionMethod = ReadOptionalStringHeader(response, "X-Rejection-Method") ?? "none";
                var sigmaClipSigma = ReadOptionalDoubleHeader(response, "X-Sigma-Clip-Sigma");

                // Width and Height come from the headers as sent. PixelData length comes only from
                // the payload size divided by two.
                return new IntegrationPreviewLinearDataDto
                {
                    IntegrationPreviewId = integrationPreviewId,
                    Width = width,
                    Height = height,
                    PixelData = UnpackUInt16Pixels(bytes),
                    PreviewScalePercent = previewScalePercent,
                    RejectionMethod = rejectionMethod,
                    SigmaClipSigma = sigmaClipSigma
                };
            }
            catch (HttpRequestException ex)
            {
                _logger.LogWarning(ex, "Failed to load integration preview linear data {IntegrationPreviewId}", integrationPreviewId);
                throw;
            }
        }

        public async Task<CapturedImageOriginalDownloadResult?> DownloadCapturedImageOriginalAsync(
            Guid capturedImageId,
            string destinationPath,
            IProgress<CloudDownloadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // Same flow as the calibration asset download, pointed at the captured image's
            // original file.
            var download = await DownloadFileToPathAsync(
                $"api/cloud-storage/captured-images/{capturedImageId}/original",
                destinationPath,
                progress,
                cancellationToken);

            return download is null
                ? null
                : new CapturedImageOriginalDownloadResult(
                    download.Value.FilePath,
                    download.Value.FileName,
                    download.Value.ContentType,
                    download.Value.Size);
        }

        public async Task<CapturedImageOriginalDownloadResult?> DownloadCapturedImageOriginalVariantAsync(
            Guid capturedImageId,
            string destinationPath,
            IProgress<CloudDownloadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // Differs from the method above only in the "original-variant" path segment.
            var download = await DownloadFileToPathAsync(
                $"api/cloud-storage/captured-images/{capturedImageId}/original-variant",
                destinationPath,
                progress,
                cancellationToken);

            return download is null
                ? null
                : new CapturedImageOriginalDownloadResult(
                    download.Value.FilePath,
                    download.Value.FileName,
                    download.Value.ContentType,
                    download.Value.Size);
        }

        public async Task DeleteCloudCapturedImageAsync(
            Guid capturedImageId,
            CancellationToken cancellationToken = default)
        {
            using var response = await _httpClient.DeleteAsync(
                $"api/cloud-storage/captured-images/{capturedImageId}",
                cancellationToken);

            // Failure messages use the problem detail from the body, or this label with the
            // status.
            await EnsureCloudStorageResponseSuccessAsync(response, "cloud captured image delete");
        }

        /// <summary>
        /// Shared by the three download methods. It returns null on 404 and otherwise streams the
        /// body to destinationPath. The tuple carries the path, the server-suggested name, the
        /// media type and the bytes written.
        /// </summary>
        private async Task<(string FilePath, string FileName, string ContentType, long Size)?> DownloadFileToPathAsync(
            string requestUri,
            string destinationPath,
            IProgress<CloudDownloadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // ResponseHeadersRead lets headers be inspected and the body streamed instead of
            // buffering the whole file in memory.
            using var response = await _httpClient.GetAsync(
                requestUri,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken);

            // Returns before any directory or file is created, so a 404 leaves the disk untouched.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            // The same label is used for every caller, including calibration assets and export
            // archives.
            await EnsureCloudStorageResponseSuccessAsync(response, "captured image original download");

            // Prefers the RFC 5987 encoded name, then the plain name, then the destination's own
            // file name. The result is only reported back; the bytes always go to destinationPath.
            var fileName = response.Content.Headers.ContentDisposition?.FileNameStar
                           ?? response.Content.Headers.ContentDisposition?.FileName
                           ?? Path.GetFileName(destinationPath);
            // Content-Disposition file names can keep their surrounding quotes, so they are
            // stripped.
            fileName = fileName.Trim('"');
            var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";
            // May be null when the server sends no length, in which case progress is reported
            // without a percentage.
            var totalBytes = response.Content.Headers.ContentLength;

            // GetDirectoryName is empty for a bare file name, and the directory step is then
            // skipped.
            var parent = Path.GetDirectoryName(destinationPath);
            if (!string.IsNullOrWhiteSpace(parent))
            {
                Directory.CreateDirectory(parent);
            }

            try
            {
                await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
                // FileMode.Create overwrites an existing file. Both buffers are 131072 bytes (128
                // KiB).
                await using var destination = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 131072, useAsync: true);

                var buffer = new byte[131072];
                long bytesRead = 0;
                while (true)
                {
                    // A read of zero marks the end of the body.
                    var read = await source.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken);
                    if (read <= 0)
                    {
                        break;
                    }

                    await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    bytesRead += read;
                    // For example, 65536 of 262144 bytes gives 25. The clamp holds the value at
                    // 100 if more bytes arrive than Content-Length announced, and a zero or
                    // missing length gives null.
                    var percent = totalBytes is > 0 ? Math.Clamp(bytesRead / (double)totalBytes.Value * 100d, 0d, 100d) : (double?)null;
                    progress?.Report(new CloudDownloadProgressInfo(bytesRead, totalBytes, percent));
                }

                // Size is the count of bytes actually written, not the header length.
                return (destinationPath, fileName, contentType, bytesRead);
            }
            catch
            {
                // Runs on any failure, including cancellation. The streams were declared inside
                // the try and are already disposed by this point, so the partial file can be
                // deleted before the original exception is rethrown.
                try
                {
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }
                }
                catch
                {
                    // best effort cleanup
                }

                throw;
            }
        }

        public async Task<bool> ReplaceCapturedImageOriginalAsync(
            Guid capturedImageId,
            string sourceFilePath,
            string? contentType = null,
            CancellationToken cancellationToken = default)
        {
            // A blank path or missing file returns false without contacting the API.
            if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
            {
                return false;
            }

            try
            {
                // The file is opened read-only, allowing other readers, and streamed as the PUT
                // body rather than loaded into memory.
                await using var fileStream = new FileStream(
                    sourceFilePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 131072,
                    useAsync: true);

                using var content = new StreamContent(fileStream);
                // An unparsable contentType throws FormatException, which the catch below turns
                // into false.
                content.Headers.ContentType = MediaTypeHeaderValue.Parse(
                    string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);

                using var response = await _httpClient.PutAsync(
                    $"api/cloud-storage/captured-images/{capturedImageId}/original",
                    content,
                    cancellationToken);

                // Any non-success status yields false with no log entry, while exceptions are
                // logged below.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error replacing original content for captured image {CapturedImageId}", capturedImageId);
                return false;
            }
        }

        public async Task<CapturedImageCalibrationVariantInfoDto?> ApplyCloudCapturedImageCalibrationAsync(
            Guid capturedImageId,
            string calibratedFilePath,
            bool keepOriginalVariant,
            string? thumbnailBase64,
            string? microThumbnailBase64,
            string? calibrationSummaryJson,
            CancellationToken cancellationToken = default)
        {
            // A blank path or missing file returns null before any request is built.
            if (string.IsNullOrWhiteSpace(calibratedFilePath) || !File.Exists(calibratedFilePath))
            {
                return null;
            }

            try
            {
                await using var fileStream = new FileStream(
                    calibratedFilePath,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 131072,
                    useAsync: true);

                // Multipart form: the file part is named "calibratedFile", followed by the flag
                // and the optional text parts.
                using var form = new MultipartFormDataContent();
                using var fileContent = new StreamContent(fileStream);
                // The file part's media type is chosen from the file extension by
                // GuessContentType.
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(GuessContentType(calibratedFilePath));
                form.Add(fileContent, "calibratedFile", Path.GetFileName(calibratedFilePath));
                // Written as lowercase literals rather than bool.ToString, which would give "True"
                // or "False".
                form.Add(new StringContent(keepOriginalVariant ? "true" : "false"), "keepOriginalVariant");

                // Each optional part is added only when it is not blank, so the server sees no
                // field at all for empty values.
                if (!string.IsNullOrWhiteSpace(thumbnailBase64))
                {
                    form.Add(new StringContent(thumbnailBase64), "thumbnailBase64");
                }

                if (!string.IsNullOrWhiteSpace(microThumbnailBase64))
                {
                    form.Add(new StringContent(microThumbnailBase64), "microThumbnailBase64");
                }

                if (!string.IsNullOrWhiteSpace(calibrationSummaryJson))
                {
                    form.Add(new StringContent(calibrationSummaryJson), "calibrationSummaryJson");
                }

                using var response = await _httpClient.PostAsync(
                    $"api/cloud-storage/captured-images/{capturedImageId}/apply-calibration",
                    form,
                    cancellationToken);

                // A non-success status returns null without reading the body or logging.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                // A literal JSON null body also yields null.
                return await response.Content.ReadFromJsonAsync<CapturedImageCalibrationVariantInfoDto>(_jsonOptions, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error applying cloud calibration for captured image {CapturedImageId}", capturedImageId);
                return null;
            }
        }

        public async Task<IReadOnlyList<CloudExportArchiveDto>> GetExportArchivesAsync(int take = 20)
        {
            // take is clamped to 1..50, so 0 becomes 1 and 200 becomes 50.
            var url = $"api/cloud-storage/exports?take={Math.Clamp(take, 1, 50)}";
            return await _httpClient.GetFromJsonAsync<List<CloudExportArchiveDto>>(url, _jsonOptions) ?? [];
        }

        public async Task<CloudExportEstimateDto> GetExportArchiveEstimateAsync(RequestCloudExportDto request)
        {
            var response = await _httpClient.PostAsJsonAsync("api/cloud-storage/exports/estimate", request);
            response.EnsureSuccessStatusCode();

            // A null reply becomes an empty estimate object instead of an error.
            return await response.Content.ReadFromJsonAsync<CloudExportEstimateDto>(_jsonOptions)
                   ?? new CloudExportEstimateDto();
        }

        public async Task<CloudJobEnqueueResultDto> RequestExportArchiveAsync(RequestCloudExportDto request)
        {
            var response = await _httpClient.PostAsJsonAsync("api/cloud-storage/exports", request);
            response.EnsureSuccessStatusCode();

            // An empty reply is treated as an error, unlike the estimate above.
            return await response.Content.ReadFromJsonAsync<CloudJobEnqueueResultDto>(_jsonOptions)
                   ?? throw new ApplicationException("ZIP export request returned no payload.");
        }

        public async Task<CloudExportDownloadUrlDto?> GetExportArchiveDownloadUrlAsync(Guid exportArchiveId)
        {
            // The ":D" format writes the id as 32 hex digits with hyphens.
            using var response = await _httpClient.GetAsync($"api/cloud-storage/exports/{exportArchiveId:D}/download-url");
            // Checked before the success test, so a missing archive yields null.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }

            await EnsureCloudStorageResponseSuccessAsync(response, "export archive download URL");

            // A JSON null body also comes back as null.
            return await response.Content.ReadFromJsonAsync<CloudExportDownloadUrlDto>(_jsonOptions);
        }

        public async Task<CloudExportArchiveDownloadResult?> DownloadExportArchiveAsync(
            Guid exportArchiveId,
            string destinationPath,
            IProgress<CloudDownloadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // The archive is streamed straight to disk, so large archives are not held in memory.
            var result = await DownloadFileToPathAsync(
                $"api/cloud-storage/exports/{exportArchiveId:D}/download",
                destinationPath,
                progress,
                cancellationToken);

            return result is null
                ? null
                : new CloudExportArchiveDownloadResult(
                    result.Value.FilePath,
                    result.Value.FileName,
                    result.Value.ContentType,
                    result.Value.Size);
        }

        public async Task DeleteExportArchiveAsync(
            Guid exportArchiveId,
            CancellationToken cancellationToken = default)
        {
            // The id is formatted with its default hyphenated form here too.
            using var response = await _httpClient.DeleteAsync(
                $"api/cloud-storage/exports/{exportArchiveId}",
                cancellationToken);

            await EnsureCloudStorageResponseSuccessAsync(response, "export archive delete");
        }

        public async Task<CloudStorageScopeDeleteResultDto> DeleteStorageScopeAsync(DeleteCloudStorageScopeRequestDto request)
        {
            // Sent as a POST with a JSON body rather than as an HTTP DELETE.
            var response = await _httpClient.PostAsJsonAsync("api/cloud-storage/storage-scope/delete", request);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<CloudStorageScopeDeleteResultDto>(_jsonOptions)
                   ?? throw new ApplicationException("Cloud storage scope delete returned no payload.");
        }

        /// <summary>
        /// Uploads a calibration master to SupaManager cloud object storage.
        /// </summary>
        public async Task<CloudUploadSessionDto> UploadCalibrationMasterAsync(
            string fileName,
            string contentType,
            long size,
            Stream content,
            CloudCaptureMetadataDto metadata,
            bool replaceOlderCalibrationMastersForSameSetup = false,
            DateTime? effectiveFromUtc = null,
            DateTime? effectiveToUtc = null,
            IProgress<CloudUploadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // No target or image ids are set, and the source is ManualUpload. The media type
            // defaults to application/fits when blank.
            var sessionRequest = new CreateCloudUploadSessionRequestDto
            {
                FileName = fileName,
                ContentType = string.IsNullOrWhiteSpace(contentType) ? "application/fits" : contentType,
                ExpectedSize = size,
                SourceSystem = StorageSourceSystemDto.ManualUpload
            };

            // The calibration options are passed through unchanged to the shared upload pipeline.
            return await UploadFileAsync(
                sessionRequest,
                size,
                content,
                metadata,
                replaceOlderCalibrationMastersForSameSetup,
                effectiveFromUtc,
                effectiveToUtc,
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Uploads one already-captured FITS file to SupaManager cloud object storage for an existing desktop target/goal context.
        /// </summary>
        public async Task<CloudUploadSessionDto> UploadImportedCaptureAsync(
            Guid scheduledTargetId,
            Guid? imagingGoalId,
            Guid astroImageId,
            Guid capturedImageId,
            string fileName,
            string contentType,
            long size,
            Stream content,
            CloudCaptureMetadataDto metadata,
            IProgress<CloudUploadProgressInfo>? progress = null,
            CancellationToken cancellationToken = default)
        {
            // Links the upload to an existing target, optional goal, astro image and captured
            // image, so the finalize step can attach the file to those records.
            var sessionRequest = new CreateCloudUploadSessionRequestDto
            {
                ScheduledTargetId = scheduledTargetId,
                ImagingGoalId = imagingGoalId,
                ExistingAstroImageId = astroImageId,
                ExistingCapturedImageId = capturedImageId,
                FileName = fileName,
                ContentType = string.IsNullOrWhiteSpace(contentType) ? "application/fits" : contentType,
                ExpectedSize = size,
                SourceSystem = StorageSourceSystemDto.AstroManager
            };

            // The master-replacement flag is forced off and the validity window left empty,
            // because they apply only to calibration masters.
            return await UploadFileAsync(
                sessionRequest,
                size,
                content,
                metadata,
                replaceOlderCalibrationMastersForSameSetup: false,
                effectiveFromUtc: null,
                effectiveToUtc: null,
                progress,
                cancellationToken);
        }

        /// <summary>
        /// Progress moves through Preparing, Uploading, Finalizing and Completed.
        /// shouldAbortSession is true only between parsing the created session and a successful
        /// finalize, so only failures in that window abort the session on the server.
        /// </summary>
        private async Task<CloudUploadSessionDto> UploadFileAsync(
            CreateCloudUploadSessionRequestDto sessionRequest,
            long size,
            Stream content,
            CloudCaptureMetadataDto metadata,
            bool replaceOlderCalibrationMastersForSameSetup,
            DateTime? effectiveFromUtc,
            DateTime? effectiveToUtc,
            IProgress<CloudUploadProgressInfo>? progress,
            CancellationToken cancellationToken)
        {
            // Reported before any network call, with zero bytes and zero percent.
            progress?.Report(new CloudUploadProgressInfo(CloudUploadStage.Preparing, 0, size, 0));

            CloudUploadSessionDto? session = null;
            var shouldAbortSession = false;
            try
            {
                // The session request is serialized without _jsonOptions, while the reply is read
                // with them.
                using var createContent = JsonContent.Create(sessionRequest);
                var createResponse = await _httpClient.PostAsync("api/cloud-storage/upload-sessions", createContent, cancellationToken);
                // Failure here throws before a session exists, so nothing is aborted.
                await EnsureSuccessWithDetailsAsync(createResponse, "create cloud upload session", cancellationToken);

                session = await createResponse.Content.ReadFromJsonAsync<CloudUploadSessionDto>(_jsonOptions, cancellationToken)
                          ?? throw new ApplicationException("Cloud upload session creation returned no payload.");
                // From this point on, any exception makes the catch block abort the created
                // session.
                shouldAbortSession = true;

                // A session without an upload URL throws here, and that exception also triggers
                // the abort.
                if (string.IsNullOrWhiteSpace(session.UploadUrl))
                {
                    throw new ApplicationException("The cloud upload session did not contain an upload URL.");
                }

                progress?.Report(new CloudUploadProgressInfo(CloudUploadStage.Uploading, 0, size, 0));

                // The bytes go to the absolute UploadUrl through the separate upload client, not
                // the API client.
                using var uploadRequest = new HttpRequestMessage(HttpMethod.Put, session.UploadUrl)
                {
                    Content = new ProgressStreamContent(
                        content,
                        size,
                        bytesUploaded =>
                        {
                            // For example, 50 MB sent of 200 MB gives 25. A size of 0 reports 0
                            // instead of dividing by zero.
                            var percent = size > 0
                                ? Math.Clamp((double) bytesUploaded / size * 100d, 0d, 100d)
                                : 0d;
                            progress?.Report(new CloudUploadProgressInfo(CloudUploadStage.Uploading, bytesUploaded, size, percent));
                        })
                };

                // The media type comes from the session reply, with the same application/fits
                // fallback used when the request was built.
                uploadRequest.Content.Headers.ContentType = new MediaTypeHeaderValue(session.ContentType ?? "application/fits");
                HttpResponseMessage uploadResponse;
                try
                {
                    uploadResponse = await _uploadHttpClient.SendAsync(
                        uploadRequest,
                        HttpCompletionOption.ResponseHeadersRead,
                        cancellationToken);
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    // Transport errors are wrapped with the size and up to four inner messages.
                    // The filter lets cancellation exceptions pass through unwrapped.
                    throw BuildUploadStreamException(ex, size);
                }

                using (uploadResponse)
                {
                    // The operation label names calibration masters even when an imported capture
                    // is being uploaded.
                    await EnsureSuccessWithDetailsAsync(
                        uploadResponse,
                        "upload calibration master to object storage",
                        cancellationToken);
                }

                // ObservedSize is the caller's size argument, not a count of the bytes actually
                // streamed.
                var finalizeRequest = new FinalizeCloudUploadSessionRequestDto
                {
                    FinalizeToken = session.FinalizeToken,
                    ObservedSize = size,
                    ReplaceOlderCalibrationMastersForSameSetup = replaceOlderCalibrationMastersForSameSetup,
                    EffectiveFromUtc = effectiveFromUtc,
                    EffectiveToUtc = effectiveToUtc,
                    CaptureMetadata = metadata
                };

                // Reported as 100 percent before the finalize call, since all bytes have been sent
                // by then.
                progress?.Report(new CloudUploadProgressInfo(CloudUploadStage.Finalizing, size, size, 100));
                using var finalizeContent = JsonContent.Create(finalizeRequest);
                var finalizeResponse = await _httpClient.PostAsync(
                    $"api/cloud-storage/upload-sessions/{session.Id}/finalize",
                    finalizeContent,
                    cancellationToken);
                await EnsureSuccessWithDetailsAsync(
                    finalizeResponse,
                    "finalize cloud upload session",
                    cancellationToken);

                progress?.Report(new CloudUploadProgressInfo(CloudUploadStage.Completed, size, size, 100));
                // Cleared before reading the reply, so a deserialization failure after a
                // successful finalize does not abort the now-finished session.
                shouldAbortSession = false;

                return await finalizeResponse.Content.ReadFromJsonAsync<CloudUploadSessionDto>(_jsonOptions, cancellationToken)
                       ?? throw new ApplicationException("Cloud upload finalize returned no payload.");
            }
            catch
            {
                // The abort never throws, so the original exception is the one rethrown.
                if (shouldAbortSession && session is not null)
                {
                    await AbortUploadSessionQuietlyAsync(session.Id);
                }

                throw;
            }
        }

        /// <summary>
        /// Tells the API to discard a session that failed partway. It never throws: failures and
        /// non-success statuses are only logged as warnings.
        /// </summary>
        private async Task AbortUploadSessionQuietlyAsync(Guid sessionId)
        {
            try
            {
                // Uses its own 10-second timeout instead of the caller's token, so the abort is
                // still sent after the caller has cancelled.
                using var abortCts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                using var abortResponse = await _httpClient.PostAsync(
                    $"api/cloud-storage/upload-sessions/{sessionId}/abort",
                    content: null,
                    cancellationToken: abortCts.Token);

                if (!abortResponse.IsSuccessStatusCode)
                {
                    _logger.LogWarning(
                        "Cloud upload session abort returned {StatusCode} for session {SessionId}",
                        abortResponse.StatusCode,
                        sessionId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not abort failed cloud upload session {SessionId}", sessionId);
            }
        }

        /// <summary>
        /// Builds the message from the formatted size plus exception details. For 1572864 bytes it
        /// reads "Cloud upload failed while streaming 1.5 MB to object storage." with details
        /// appended. The original exception is kept as inner.
        /// </summary>
        private static ApplicationException BuildUploadStreamException(Exception exception, long size)
        {
            var details = BuildExceptionDetails(exception);
            var detailSuffix = string.IsNullOrWhiteSpace(details)
                ? string.Empty
                : " " + details;

            return new ApplicationException(
                $"Cloud upload failed while streaming {FormatBytesForMessage(size)} to object storage.{detailSuffix}",
                exception);
        }

        /// <summary>
        /// Walks the exception and its inner chain, taking at most four non-blank messages.
        /// Repeated messages are dropped and the rest are joined with " -&gt; ". If every message
        /// is blank, it returns an empty string and the caller adds no suffix.
        /// </summary>
        private static string BuildExceptionDetails(Exception exception)
        {
            var messages = new List<string>();
            var current = exception;
            while (current is not null && messages.Count < 4)
            {
                if (!string.IsNullOrWhiteSpace(current.Message))
                {
                    messages.Add(current.Message.Trim());
                }

                current = current.InnerException;
            }

            return messages.Count == 0
                ? string.Empty
                : "Details: " + string.Join(" -> ", messages.Distinct());
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the unit reaches TB. For example
        /// 1572864 gives 1536 and then 1.5, printed "1.5 MB". Negative input prints "0 B". The
        /// decimal separator follows the current culture.
        /// </summary>
        private static string FormatBytesForMessage(long bytes)
        {
            string[] units = ["B", "KB", "MB", "GB", "TB"];
            var value = (double)Math.Max(0, bytes);
            var unitIndex = 0;
            while (value >= 1024 && unitIndex < units.Length - 1)
            {
                value /= 1024;
                unitIndex++;
            }

            return $"{value:0.##} {units[unitIndex]}";
        }

        /// <summary>
        /// Used by the upload steps and the metadata update. It produces messages such as "Failed
        /// to finalize cloud upload session: 409 (Conflict)." followed by the trimmed body, and the
        /// exception carries the status code.
        /// </summary>
        private static async Task EnsureSuccessWithDetailsAsync(
            HttpResponseMessage response,
            string operation,
            CancellationToken cancellationToken)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // Returns null when the body is blank or cannot be read, and the message then ends
            // after the reason phrase.
            var responseBody = await SafeReadResponseBodyAsync(response, cancellationToken);
            var suffix = string.IsNullOrWhiteSpace(responseBody)
                ? $"Failed to {operation}: {(int)response.StatusCode} ({response.ReasonPhrase})."
                : $"Failed to {operation}: {(int)response.StatusCode} ({response.ReasonPhrase}). {responseBody}";

            throw new HttpRequestException(suffix, null, response.StatusCode);
        }

        /// <summary>
        /// Never throws. Any read failure, including cancellation, becomes null so the caller can
        /// still build its status message.
        /// </summary>
        private static async Task<string?> SafeReadResponseBodyAsync(
            HttpResponseMessage response,
            CancellationToken cancellationToken)
        {
            try
            {
                var body = await response.Content.ReadAsStringAsync(cancellationToken);
                if (string.IsNullOrWhiteSpace(body))
                {
                    return null;
                }

                body = body.Trim();
                // Caps the body at 600 characters plus "...". For example, a 1000-character body
                // becomes 603 characters.
                if (body.Length > 600)
                {
                    body = body[..600] + "...";
                }

                // Line breaks become spaces so the exception message stays on one line.
                return body.ReplaceLineEndings(" ");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A missing header and an unparsable one both throw the same "Missing required response
        /// header" message.
        /// </summary>
        private static int ReadRequiredIntHeader(HttpResponseMessage response, string headerName)
        {
            var value = ReadOptionalIntHeader(response, headerName);
            if (!value.HasValue)
            {
                throw new HttpRequestException($"Missing required response header '{headerName}'.");
            }

            return value.Value;
        }

        /// <summary>
        /// A null value fails TryParse, so an absent header gives null. No culture is passed, so
        /// parsing uses the current culture.
        /// </summary>
        private static int? ReadOptionalIntHeader(HttpResponseMessage response, string headerName)
        {
            var value = ReadOptionalStringHeader(response, headerName);
            return int.TryParse(value, out var parsed) ? parsed : null;
        }

        private static double? ReadOptionalDoubleHeader(HttpResponseMessage response, string headerName)
        {
            var value = ReadOptionalStringHeader(response, headerName);
            // Invariant culture makes "2.5" parse the same on every locale. NumberStyles.Float
            // allows signs, decimals and exponents but not thousands separators.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;
        }

        /// <summary>
        /// Looks in the response headers first and then in the content headers, returning the first
        /// value found, or null if neither has it.
        /// </summary>
        private static string? ReadOptionalStringHeader(HttpResponseMessage response, string headerName)
        {
            if (response.Headers.TryGetValues(headerName, out var values))
            {
                return values.FirstOrDefault();
            }

            if (response.Content.Headers.TryGetValues(headerName, out values))
            {
                return values.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Reads each pair of bytes as one little-endian unsigned 16-bit value. For example bytes
        /// 0x34, 0x12 become 0x1234, which is 4660.
        /// </summary>
        private static ushort[] UnpackUInt16Pixels(byte[] bytes)
        {
            // An empty input gives an empty array. The linear-data caller has already returned
            // null for an empty body before getting here.
            if (bytes.Length == 0)
            {
                return Array.Empty<ushort>();
            }

            if (bytes.Length % 2 != 0)
            {
                // An odd byte count cannot form whole pixels. The HttpRequestException is logged
                // and rethrown by the linear-data loader.
                throw new HttpRequestException("The integration preview linear data payload was not aligned to 16-bit pixels.");
            }

            var pixelData = new ushort[bytes.Length / 2];
            for (var index = 0; index < pixelData.Length; index++)
            {
                pixelData[index] = BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(index * 2, 2));
            }

            return pixelData;
        }

        private static Task EnsureIntegrationPreviewResponseSuccessAsync(
            HttpResponseMessage response,
            string payloadKind)
        {
            // Prefixes the kind, so a failed image load without detail reads "integration preview
            // image failed with status 500 (InternalServerError).".
            return EnsureCloudStorageResponseSuccessAsync(response, $"integration preview {payloadKind}");
        }

        /// <summary>
        /// Used by most API calls other than the upload steps. When the body yields a detail, that
        /// text alone becomes the message. Otherwise the operation name and status are used, and
        /// the status code is kept on the exception either way.
        /// </summary>
        private static async Task EnsureCloudStorageResponseSuccessAsync(
            HttpResponseMessage response,
            string operationName)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // Reads the body without a cancellation token, so this read cannot be cancelled by the
            // caller.
            var responseBody = await response.Content.ReadAsStringAsync();
            var detail = TryExtractProblemDetail(responseBody);
            var message = string.IsNullOrWhiteSpace(detail)
                ? $"{operationName} failed with status {(int) response.StatusCode} ({response.StatusCode})."
                : detail;

            throw new HttpRequestException(message, null, response.StatusCode);
        }

        /// <summary>
        /// Turns an error body into text. A blank body gives null. A body that is not JSON, or is
        /// JSON but not an object, is returned trimmed as-is. An object yields its string title,
        /// detail and error fields joined by ": ".
        /// </summary>
        private static string? TryExtractProblemDetail(string? responseBody)
        {
            if (string.IsNullOrWhiteSpace(responseBody))
            {
                return null;
            }

            try
            {
                using var document = JsonDocument.Parse(responseBody);
                var root = document.RootElement;
                // Arrays or bare JSON values have no named fields, so the raw trimmed text is used
                // instead.
                if (root.ValueKind != JsonValueKind.Object)
                {
                    return responseBody.Trim();
                }

                var detail = root.TryGetProperty("detail", out var detailElement) &&
                             detailElement.ValueKind == JsonValueKind.String
                    ? detailElement.GetString()
                    : null;
                var title = root.TryGetProperty("title", out var titleElement) &&
                            titleElement.ValueKind == JsonValueKind.String
                    ? titleElement.GetString()
                    : null;
                var error = root.TryGetProperty("error", out var errorElement) &&
                            errorElement.ValueKind == JsonValueKind.String
                    ? errorElement.GetString()
                    : null;

                // Blank or non-string fields are skipped. For example
                // {"title":"Conflict","detail":"Quota exceeded"} gives "Conflict: Quota exceeded".
                // An object with none of the three gives an empty string, and the caller then
                // falls back to the status message.
                return string.Join(": ", new[] { title, detail, error }.Where(value => !string.IsNullOrWhiteSpace(value)));
            }
            catch (JsonException)
            {
                // Invalid JSON, such as an HTML error page, is returned trimmed as the message.
                return responseBody.Trim();
            }
        }

        private static string GuessContentType(string filePath)
        {
            // The extension is lowercased, so ".FITS" matches like ".fits". Anything not listed,
            // including ".xisf" and files with no extension, maps to application/octet-stream.
            return Path.GetExtension(filePath).ToLowerInvariant() switch
            {
                ".fit" or ".fits" or ".fts" => "image/fits",
                ".xisf" => "application/octet-stream",
                ".tif" or ".tiff" => "image/tiff",
                _ => "application/octet-stream"
            };
        }
    }
}
