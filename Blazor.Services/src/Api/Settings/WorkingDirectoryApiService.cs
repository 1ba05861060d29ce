using System.Net.Http.Json;
using System.Text.Json;
using Blazor.Services.Api.Settings.Interfaces;
using Microsoft.Extensions.Logging;
using Shared.Model.DTO.Settings;

namespace Blazor.Services.Api.Settings
{
    /// <summary>
    /// Service for interacting with working directory API endpoints
    /// </summary>
    public class WorkingDirectoryApiService : IWorkingDirectoryApiService
    {
        /// <summary>
        /// Each call uses a relative URI, so this client must have its BaseAddress set to the API
        /// host.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger<WorkingDirectoryApiService> _logger;

        /// <summary>
        /// Initializes a new instance of the WorkingDirectoryApiService
        /// </summary>
        /// <param name="httpClient">The HTTP client</param>
        /// <param name="logger">The logger</param>
        public WorkingDirectoryApiService(HttpClient httpClient, ILogger<WorkingDirectoryApiService> logger)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Gets all working directories
        /// </summary>
        /// <returns>A collection of working directory DTOs</returns>
        public async Task<IEnumerable<WorkingDirectoryDto>> GetAllAsync()
        {
            try
            {
                // Errors are logged and rethrown. The caller always sees the original exception,
                // and nothing is turned into an empty result.
                return await _httpClient.GetFromJsonAsync<IEnumerable<WorkingDirectoryDto>>("api/workingdirectories");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting all working directories");
                throw;
            }
        }

        /// <summary>
        /// Gets a working directory by ID
        /// </summary>
        /// <param name="id">The working directory ID</param>
        /// <returns>A working directory DTO if found, null otherwise</returns>
        public async Task<WorkingDirectoryDto?> GetByIdAsync(Guid id)
        {
            try
            {
                // GetFromJsonAsync throws on a non-success status, so a missing directory surfaces
                // as an exception, not null. Null comes back only when the body is JSON null.
                return await _httpClient.GetFromJsonAsync<WorkingDirectoryDto>($"api/workingdirectories/{id}");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting working directory with ID: {Id}", id);
                throw;
            }
        }

        /// <summary>
        /// Creates a new working directory
        /// </summary>
        /// <param name="workingDirectory">The working directory DTO</param>
        /// <returns>The created working directory DTO</returns>
        public async Task<WorkingDirectoryDto?> CreateAsync(WorkingDirectoryDto workingDirectory)
        {
            try
            {
                var response = await _httpClient.PostAsJsonAsync("api/workingdirectories", workingDirectory);
                // Throws before reading the body, so a failed POST never returns a partly filled
                // DTO.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<WorkingDirectoryDto>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating working directory");
                throw;
            }
        }

        /// <summary>
        /// Updates an existing working directory
        /// </summary>
        /// <param name="workingDirectory">The working directory DTO</param>
        /// <returns>The updated working directory DTO</returns>
        public async Task<WorkingDirectoryDto?> UpdateAsync(WorkingDirectoryDto workingDirectory)
        {
            try
            {
                var response = await _httpClient.PutAsJsonAsync($"api/workingdirectories/{workingDirectory.Id}", workingDirectory);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadFromJsonAsync<WorkingDirectoryDto>();
            }
            catch (Exception ex)
            {
                // The null-conditional on Id only keeps the log call from throwing. A null
                // argument has already failed when the URI was built.
                _logger.LogError(ex, "Error updating working directory with ID: {Id}", workingDirectory?.Id);
                throw;
            }
        }

        /// <summary>
        /// Deletes a working directory
        /// </summary>
        /// <param name="id">The working directory ID</param>
        /// <returns>True if the working directory was deleted, false otherwise</returns>
        public async Task<bool> DeleteAsync(Guid id)
        {
            try
            {
                var response = await _httpClient.DeleteAsync($"api/workingdirectories/{id}");
                // Unlike the other calls, a non-success status is reported as false instead of
                // being thrown. Only transport errors are rethrown.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting working directory with ID: {Id}", id);
                throw;
            }
        }

        /// <summary>
        /// Gets time-based path placeholders
        /// </summary>
        /// <returns>A collection of path placeholder DTOs</returns>
        public async Task<IEnumerable<PathPlaceholderDto>> GetPlaceholdersAsync()
        {
            try
            {
                return await _httpClient.GetFromJsonAsync<IEnumerable<PathPlaceholderDto>>("api/workingdirectories/placeholders");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting path placeholders");
                throw;
            }
        }

        /// <summary>
        /// Generates a full path from a working directory and path segments
        /// </summary>
        /// <param name="directory">The working directory with path elements</param>
        /// <param name="placeholders">A dictionary of placeholder names and values</param>
        /// <returns>A string containing the full resolved path</returns>
        public string GetFullPath(WorkingDirectoryDto directory, Dictionary<string, string> placeholders)
        {
            // Null arguments are logged and thrown as ArgumentNullException outside the try, so
            // the ApplicationException wrapper below never hides them.
            if (directory == null)
            {
                _logger.LogError("Working directory cannot be null");
                throw new ArgumentNullException(nameof(directory));
            }
            
            if (placeholders == null)
            {
                _logger.LogError("Placeholders dictionary cannot be null");
                throw new ArgumentNullException(nameof(placeholders));
            }
            
            try
            {
                _logger.LogDebug("Generating full path for working directory ID: {WorkingDirectoryId}", directory.Id);
                
                var pathParts = new List<string> { directory.BasePath };
            
            // Sort elements by order and build the path
            if (directory.SubPathElements != null)
            {
                // Segments are joined in ascending Order, whatever order the list holds. Elements
                // with the same Order keep their list order, because OrderBy is stable.
                foreach (var element in directory.SubPathElements.OrderBy(e => e.Order))
                {
                    // Replace placeholders with their values
                    var segment = element.PathSegment;
                    // Each placeholder is a plain, case-sensitive text replace done in dictionary
                    // order. A value that contains another key can be replaced again by a later
                    // pass, and a key that is a prefix of another can break the longer one.
                    foreach (var placeholder in placeholders)
                    {
                        segment = segment.Replace(placeholder.Key, placeholder.Value);
                    }
                    
                    pathParts.Add(segment);
                }
            }
            
            // Path.Combine drops every earlier part when a later segment is rooted. For example
            // "D:\Astro" with "\{date}" yields only the resolved "\{date}" on Windows. A null
            // segment throws and is wrapped as ApplicationException.
            var fullPath = Path.Combine(pathParts.ToArray());
            _logger.LogDebug("Generated full path: {FullPath}", fullPath);
            
            return fullPath;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error generating full path for working directory ID: {WorkingDirectoryId}", directory.Id);
                throw new ApplicationException("An error occurred while generating the full path. Please check the path segments and placeholders.", ex);
            }
        }
    }
}
