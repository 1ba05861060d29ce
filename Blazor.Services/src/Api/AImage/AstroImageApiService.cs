/*
 * Wraps the image REST API behind typed async methods. Each remote call sends a request under
 * api/astroimage through the injected HttpClient, reads the JSON body with one shared options
 * object, and returns DTOs, lists or scalars. Most methods share one error pattern: a non-success
 * status becomes HttpRequestException through EnsureSuccessStatusCode, and unreadable JSON becomes
 * JsonException; both are logged and rethrown as ApplicationException with a user-facing message.
 * Single-image lookups, update and delete treat 404 as "absent", not as an error. The class keeps
 * no per-call state beyond the client, logger and options, so its methods can be called in any
 * order. FormatExposureTime runs locally without a request.
 */
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.AImage;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazor.Services.Api.AImage.Interfaces;
using Shared.Model.Common;

namespace Blazor.Services.Api.AImage
{
    /// <summary>
    /// Client-side implementation of IAstroImageApiService. Callers should expect
    /// ApplicationException for most failures. They should also expect InvalidOperationException
    /// for a duplicate create and null or false for missing records.
    /// </summary>
    public class AstroImageApiService : IAstroImageApiService
    {
        /// <summary>
        /// All request paths are relative, such as "api/astroimage/count", so this client must have
        /// a BaseAddress; HttpClient rejects a relative URI without one.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger<AstroImageApiService> _logger;
        /// <summary>
        /// Built once in the constructor and passed to every serialize and deserialize call, so
        /// request bodies and response parsing always use the same naming and enum rules.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;

        public AstroImageApiService(HttpClient httpClient, ILogger<AstroImageApiService> logger)
        {
            // Null checks fail at construction, so no method later needs to guard against a
            // missing client or logger.
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Case-insensitive reading lets responses in any property casing bind to the DTOs.
            // CamelCase only affects bodies this class writes through PostAsJsonAsync and
            // PutAsJsonAsync. The string enum converter reads and writes enums by name rather than
            // number in both directions.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                Converters = { new JsonStringEnumConverter() }
            };
        }

        /// <summary>
        /// Fetches every image in one request. A literal JSON null body yields an empty array
        /// instead of null, so callers can enumerate the result directly.
        /// </summary>
        public async Task<IEnumerable<AstroImageDto>> GetAllImagesAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage");
                // Any non-2xx status throws HttpRequestException here, which the first catch logs
                // and wraps.
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var images = JsonSerializer.Deserialize<IEnumerable<AstroImageDto>>(content, _jsonOptions);
                
                // Deserialize returns null only when the body is the JSON literal null; an empty
                // or malformed body throws JsonException instead.
                return images ?? Array.Empty<AstroImageDto>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving images");
                throw new ApplicationException("Failed to retrieve images. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing images");
                throw new ApplicationException("Error processing image data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Same request, parse and wrap sequence as GetAllImagesAsync, against the library
        /// endpoint, with its own log and error messages.
        /// </summary>
        public async Task<IEnumerable<AstroImageDto>> GetLibraryImagesAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/library");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var images = JsonSerializer.Deserialize<IEnumerable<AstroImageDto>>(content, _jsonOptions);

                return images ?? Array.Empty<AstroImageDto>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving image library summaries");
                throw new ApplicationException("Failed to retrieve image library summaries. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing image library summaries");
                throw new ApplicationException("Error processing image library data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Returns null when the server answers 404, so callers can tell "no such image" apart from
        /// a failed request, which still throws ApplicationException.
        /// </summary>
        public async Task<AstroImageDto?> GetImageByIdAsync(Guid id)
        {
            try
            {
                var response = await _httpClient.GetAsync($"api/astroimage/{id}");

                // The 404 check must come before EnsureSuccessStatusCode, which would otherwise
                // turn this case into an exception.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                // A JSON null body also yields null here, so a null result does not strictly prove
                // a 404.
                var image = JsonSerializer.Deserialize<AstroImageDto>(content, _jsonOptions);
                
                return image;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving image with ID: {ImageId}", id);
                throw new ApplicationException($"Failed to retrieve image with ID {id}. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing image with ID: {ImageId}", id);
                throw new ApplicationException("Error processing image data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Posts one image and returns the server's created copy. A 409 response becomes
        /// InvalidOperationException carrying the server's message, so callers can report a
        /// duplicate import separately from transport or parse errors, which become
        /// ApplicationException.
        /// </summary>
        public async Task<AstroImageDto> CreateImageAsync(AstroImageDto imageDto)
        {
            if (imageDto == null)
                throw new ArgumentNullException(nameof(imageDto));

            try
            {
                // The body is written with the shared options, so property names go out
                // camel-cased and enums as names.
                var response = await _httpClient.PostAsJsonAsync("api/astroimage", imageDto, _jsonOptions);

                // Handle duplicate import conflict
                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    // The conflict body is read as a flat JSON object of string values. A body of
                    // another shape raises JsonException, which the JsonException handler below
                    // turns into an ApplicationException.
                    var errorContent = await response.Content.ReadAsStringAsync();
                    var errorResponse = JsonSerializer.Deserialize<Dictionary<string, string>>(errorContent, _jsonOptions);
                    // The server's "error" value is used as the message when present. For example,
                    // a body of {"error":"Already imported"} gives that text; a missing key or a
                    // null body gives the fixed fallback message.
                    throw new InvalidOperationException(errorResponse?.ContainsKey("error") == true ? errorResponse["error"] : "This image has already been imported.");
                }

                // Reached only for non-409 statuses; any other failure status throws
                // HttpRequestException and is logged below.
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var createdImage = JsonSerializer.Deserialize<AstroImageDto>(content, _jsonOptions);
                
                return createdImage!;
            }
            catch (InvalidOperationException)
            {
                // Re-throw duplicate import exceptions without additional logging
                throw;
            }
            catch (HttpRequestException ex)
            {
                // The InvalidOperationException handler above rethrows unchanged and unlogged.
                // This applies to the conflict case and to any other InvalidOperationException
                // raised inside the try.
                _logger.LogError(ex, "Error creating image");
                throw new ApplicationException("Failed to create image. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error serializing/deserializing image data");
                throw new ApplicationException("Error processing image data. Please check your input and try again.", ex);
            }
        }

        /// <summary>
        /// Sends all images in one batch request. A null or empty batch-result body becomes a fresh
        /// result object rather than null.
        /// </summary>
        public async Task<AstroImageBatchCreateResultDto> CreateImagesAsync(IEnumerable<AstroImageDto> imageDtos)
        {
            if (imageDtos == null)
                throw new ArgumentNullException(nameof(imageDtos));

            try
            {
                // ToList enumerates the input once, so a lazy sequence is not re-run during
                // serialization. An empty input is still posted as an empty list.
                var request = new AstroImageBatchCreateRequestDto
                {
                    Images = imageDtos.ToList()
                };

                var response = await _httpClient.PostAsJsonAsync("api/astroimage/batch", request, _jsonOptions);

                // Unlike the other methods, failure statuses are handled without
                // EnsureSuccessStatusCode. They throw ApplicationException directly and are not
                // logged.
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    // The error body is read before this check but used only for other statuses; a
                    // 413 gets a fixed message instead.
                    if (response.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                    {
                        throw new ApplicationException("Failed to create images: batch request was too large for the server.");
                    }

                    // The server's raw error text becomes part of the message. For example, a 400
                    // with body "Missing file path" gives "Failed to create images: Missing file
                    // path", while a 500 with an empty or whitespace body gives the generic
                    // message.
                    throw new ApplicationException(string.IsNullOrWhiteSpace(errorContent)
                        ? "Failed to create images. Please try again later."
                        : $"Failed to create images: {errorContent}");
                }

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonSerializer.Deserialize<AstroImageBatchCreateResultDto>(content, _jsonOptions);
                return result ?? new AstroImageBatchCreateResultDto();
            }
            catch (ApplicationException)
            {
                // Rethrows as is, so the ApplicationExceptions raised above reach the caller with
                // their original message.
                throw;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error creating images in batch");
                throw new ApplicationException("Failed to create images. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error serializing/deserializing batched image data");
                throw new ApplicationException("Error processing image data. Please check your input and try again.", ex);
            }
        }

        /// <summary>
        /// Puts the image to the route built from its own Id. Returns null on 404 so callers can
        /// tell a missing record from a failure.
        /// </summary>
        public async Task<AstroImageDto?> UpdateImageAsync(AstroImageDto imageDto)
        {
            if (imageDto == null)
                throw new ArgumentNullException(nameof(imageDto));

            try
            {
                // The route Id comes from the DTO itself, so the DTO's Id must already identify
                // the stored record.
                var response = await _httpClient.PutAsJsonAsync($"api/astroimage/{imageDto.Id}", imageDto, _jsonOptions);
                
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var updatedImage = JsonSerializer.Deserialize<AstroImageDto>(content, _jsonOptions);
                
                // The server's updated copy is returned, not the DTO that was passed in, so
                // callers should use this value for any server-side changes.
                return updatedImage;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error updating image with ID: {ImageId}", imageDto.Id);
                throw new ApplicationException($"Failed to update image with ID {imageDto.Id}. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error serializing/deserializing image data for update");
                throw new ApplicationException("Error processing image data. Please check your input and try again.", ex);
            }
        }

        /// <summary>
        /// Returns false on 404 and true on any other success status. Only transport and status
        /// errors are caught, since no body is read.
        /// </summary>
        public async Task<bool> DeleteImageAsync(Guid id)
        {
            try
            {
                var response = await _httpClient.DeleteAsync($"api/astroimage/{id}");
                
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }

                // Any status other than 404 that is not 2xx throws here and becomes
                // ApplicationException below.
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error deleting image with ID: {ImageId}", id);
                throw new ApplicationException($"Failed to delete image with ID {id}. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Asks the server to prepare the given images for reimport. Only HttpRequestException is
        /// wrapped; a JsonException from reading the result reaches the caller as is. A null id
        /// sequence throws ArgumentNullException from Where before any request is made.
        /// </summary>
        public async Task<PrepareAstroImagesForReimportResultDto> PrepareImagesForReimportAsync(IEnumerable<Guid> astroImageIds)
        {
            try
            {
                // Empty Guids are dropped and duplicates removed before sending. For example, [a,
                // Guid.Empty, a, b] is sent as [a, b].
                var request = new PrepareAstroImagesForReimportRequestDto
                {
                    AstroImageIds = astroImageIds.Where(id => id != Guid.Empty).Distinct().ToList()
                };

                var response = await _httpClient.PostAsJsonAsync("api/astroimage/prepare-reimport", request, _jsonOptions);
                response.EnsureSuccessStatusCode();

                // ReadFromJsonAsync returns null only for a JSON null body. The fallback then
                // reports just the count that was sent, which is 2 in the example above.
                return await response.Content.ReadFromJsonAsync<PrepareAstroImagesForReimportResultDto>(_jsonOptions)
                    ?? new PrepareAstroImagesForReimportResultDto { RequestedCount = request.AstroImageIds.Count };
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error preparing images for reimport");
                throw new ApplicationException("Failed to prepare selected images for reimport. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Lists images linked to one target. A JSON null body becomes an empty array, and a
        /// non-success status becomes ApplicationException.
        /// </summary>
        public async Task<IEnumerable<AstroImageDto>> GetImagesByTargetAsync(Guid targetId)
        {
            try
            {
                var response = await _httpClient.GetAsync($"api/astroimage/target/{targetId}");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var images = JsonSerializer.Deserialize<IEnumerable<AstroImageDto>>(content, _jsonOptions);
                
                return images ?? Array.Empty<AstroImageDto>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving images for target ID: {TargetId}", targetId);
                throw new ApplicationException($"Failed to retrieve images for target ID {targetId}. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing images for target ID: {TargetId}", targetId);
                throw new ApplicationException("Error processing image data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Looks up one image by file path, checksum or both. Returns null on 404. Empty or null
        /// arguments are left out of the query rather than sent as blank values.
        /// </summary>
        public async Task<AstroImageDto?> GetImageByFilePathOrChecksumAsync(string? filePath, string? checksum)
        {
            try
            {
                // ParseQueryString on an empty string gives a collection whose ToString
                // URL-encodes each key and value, so path characters such as spaces and slashes
                // are escaped safely.
                var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                if (!string.IsNullOrEmpty(filePath))
                {
                    queryString["filePath"] = filePath;
                }
                if (!string.IsNullOrEmpty(checksum))
                {
                    queryString["checksum"] = checksum;
                }

                // When both arguments are null or empty, the query string is empty and the request
                // goes to "api/astroimage/file?" with no parameters.
                var response = await _httpClient.GetAsync($"api/astroimage/file?{queryString}");

                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var image = JsonSerializer.Deserialize<AstroImageDto>(content, _jsonOptions);
                
                return image;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error retrieving image by file path or checksum");
                throw new ApplicationException("Failed to retrieve image by file path or checksum. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing image data");
                throw new ApplicationException("Error processing image data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Asks the server whether a file has been imported. filePath is always set; checksum is
        /// added only when it is non-empty.
        /// </summary>
        public async Task<bool> IsFileAlreadyImportedAsync(string filePath, string? checksum = null)
        {
            try
            {
                var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                queryString["filePath"] = filePath;
                if (!string.IsNullOrEmpty(checksum))
                {
                    queryString["checksum"] = checksum;
                }

                var response = await _httpClient.GetAsync($"api/astroimage/check-import?{queryString}");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                // The body must be a JSON boolean. Text such as "yes", or a JSON null, throws
                // JsonException and becomes ApplicationException.
                var result = JsonSerializer.Deserialize<bool>(content, _jsonOptions);
                
                return result;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error checking if file is already imported: {FilePath}", filePath);
                throw new ApplicationException("Failed to check if file is already imported. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing response data");
                throw new ApplicationException("Error processing response data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Returns the server's image count. A body that is not a JSON number, including null,
        /// throws JsonException and is wrapped.
        /// </summary>
        public async Task<int> GetImageCountAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/count");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var count = JsonSerializer.Deserialize<int>(content, _jsonOptions);
                
                return count;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting image count");
                throw new ApplicationException("Failed to get image count. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing image count");
                throw new ApplicationException("Error processing image count data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Requests one page with the given sort. The values are not checked here, so range checks
        /// such as page numbers below 1 are left to the server.
        /// </summary>
        public async Task<PaginatedList<AstroImageDto>> GetImagesPaginatedAsync(int pageNumber = 1, int pageSize = 20, string sortBy = "CaptureDate", bool sortDescending = true)
        {
            try
            {
                var queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                queryString["pageNumber"] = pageNumber.ToString();
                queryString["pageSize"] = pageSize.ToString();
                queryString["sortBy"] = sortBy;
                // bool.ToString gives "True" or "False". With the defaults, the query is
                // pageNumber=1&pageSize=20&sortBy=CaptureDate&sortDescending=True.
                queryString["sortDescending"] = sortDescending.ToString();

                var response = await _httpClient.GetAsync($"api/astroimage/paginated?{queryString}");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var paginatedResult = JsonSerializer.Deserialize<PaginatedList<AstroImageDto>>(content, _jsonOptions);
                
                // A JSON null body passes through as null despite the non-nullable return type, so
                // the server is expected to always send a page object.
                return paginatedResult!;
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting paginated images");
                throw new ApplicationException("Failed to get paginated images. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing paginated images");
                throw new ApplicationException("Error processing paginated image data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Returns the distinct filter names reported by the server. A JSON null body becomes an
        /// empty list, so a dropdown bound to it never sees null.
        /// </summary>
        public async Task<List<string>> GetUniqueFiltersAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/filters");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var filters = JsonSerializer.Deserialize<List<string>>(content, _jsonOptions);
                
                return filters ?? new List<string>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting unique filters");
                throw new ApplicationException("Failed to get unique filters. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing unique filters");
                throw new ApplicationException("Error processing filter data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Same pattern as GetUniqueFiltersAsync, for the instruments endpoint.
        /// </summary>
        public async Task<List<string>> GetUniqueInstrumentsAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/instruments");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var instruments = JsonSerializer.Deserialize<List<string>>(content, _jsonOptions);
                
                return instruments ?? new List<string>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting unique instruments");
                throw new ApplicationException("Failed to get unique instruments. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing unique instruments");
                throw new ApplicationException("Error processing instrument data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Same pattern as GetUniqueFiltersAsync, for the telescopes endpoint.
        /// </summary>
        public async Task<List<string>> GetUniqueTelescopesAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/telescopes");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var telescopes = JsonSerializer.Deserialize<List<string>>(content, _jsonOptions);
                
                return telescopes ?? new List<string>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting unique telescopes");
                throw new ApplicationException("Failed to get unique telescopes. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing unique telescopes");
                throw new ApplicationException("Error processing telescope data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Same pattern as GetUniqueFiltersAsync, for the observers endpoint.
        /// </summary>
        public async Task<List<string>> GetUniqueObserversAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/observers");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var observers = JsonSerializer.Deserialize<List<string>>(content, _jsonOptions);
                
                return observers ?? new List<string>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting unique observers");
                throw new ApplicationException("Failed to get unique observers. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing unique observers");
                throw new ApplicationException("Error processing observer data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Same pattern as GetUniqueFiltersAsync, for the cameras endpoint.
        /// </summary>
        public async Task<List<string>> GetUniqueCamerasAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync("api/astroimage/cameras");
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                var cameras = JsonSerializer.Deserialize<List<string>>(content, _jsonOptions);

                return cameras ?? new List<string>();
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Error getting unique cameras");
                throw new ApplicationException("Failed to get unique cameras. Please try again later.", ex);
            }
            catch (JsonException ex)
            {
                _logger.LogError(ex, "Error deserializing unique cameras");
                throw new ApplicationException("Error processing camera data. Please try again later.", ex);
            }
        }

        /// <summary>
        /// Formats a number of seconds as hours, minutes and seconds, leaving out the larger units
        /// when they are zero. Fractions of a second are dropped, so 59.9 gives "59s". The method
        /// does not use the HTTP client.
        /// </summary>
        public string FormatExposureTime(double totalSeconds)
        {
            // Zero and negative totals both give "0s". NaN is not caught here, and
            // TimeSpan.FromSeconds throws on it.
            if (totalSeconds <= 0)
                return "0s";

            var timeSpan = TimeSpan.FromSeconds(totalSeconds);
            
            // TotalHours is floored rather than using the Hours component, so whole days fold into
            // the hour count. For example, 3725 s gives "1h 2m 5s" and 90000 s gives "25h 0m 0s".
            if (timeSpan.TotalHours >= 1)
                return $"{Math.Floor(timeSpan.TotalHours)}h {timeSpan.Minutes}m {timeSpan.Seconds}s";
            
            // Covers totals from 60 s up to just under an hour. For example, 125 s gives "2m 5s".
            if (timeSpan.TotalMinutes >= 1)
                return $"{timeSpan.Minutes}m {timeSpan.Seconds}s";
            
            // Only totals under a minute reach this line. For example, 0.4 s gives "0s", because
            // the Seconds component is a whole number.
            return $"{timeSpan.Seconds}s";
        }
    }
}
