/*
 * Wraps the server's remote-command and client-status endpoints, turning every failure into null,
 * false or an empty result instead of an exception. Two static caches are shared by all instances:
 * the lite client-status list, kept for 2 seconds and refreshed by one caller at a time under a
 * semaphore, and auto-stretch results, keyed by a SHA-256 hash of the thumbnail, kept for 10
 * minutes and capped near 2,000 entries. A successful manual-filter change expires the lite status
 * cache so the next read goes to the server.
 */
using System.Net.Http.Json;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Blazor.Services.Api.Client.Interfaces;
using Shared.Model.DTO.Client;

namespace Blazor.Services.Api.Client;

/// <summary>
/// API client for remote command endpoints
/// </summary>
public class RemoteCommandApiService : IRemoteCommandApiService
{
	/// <summary>
	/// The key is the hex SHA-256 of the thumbnail string from ComputeSha256. The value holds the
	/// response text and an absolute expiry time.
	/// </summary>
	private static readonly ConcurrentDictionary<string, (string Result, DateTimeOffset ExpiresAt)> _autoStretchCache = new();
	private static readonly TimeSpan AutoStretchCacheTtl = TimeSpan.FromMinutes(10);
	/// <summary>
	/// This is a soft cap: it is trimmed only inside CleanupAutoStretchCacheIfNeeded, just before a
	/// write, so a new key can leave the count one above it.
	/// </summary>
	private const int AutoStretchCacheMaxEntries = 2_000;
	private static readonly TimeSpan ClientsStatusLiteCacheTtl = TimeSpan.FromSeconds(2);
	/// <summary>
	/// A single permit means one caller refetches after expiry while the others wait and then read
	/// the refreshed list.
	/// </summary>
	private static readonly SemaphoreSlim _clientsStatusLiteLock = new(1, 1);
	private static List<ClientStatusDto>? _clientsStatusLiteCache;
	/// <summary>
	/// MinValue marks the cache as expired. SetManualCurrentFilterAsync resets it to this to force
	/// a refetch.
	/// </summary>
	private static DateTimeOffset _clientsStatusLiteCacheExpiresAt = DateTimeOffset.MinValue;
	private readonly HttpClient _httpClient;
	private readonly ILogger<RemoteCommandApiService> _logger;

	public RemoteCommandApiService(HttpClient httpClient, ILogger<RemoteCommandApiService> logger)
	{
		_httpClient = httpClient;
		_logger = logger;
	}

	/// <summary>
	/// A non-success status is logged to both the logger and the console. It then returns null, the
	/// same as a thrown exception.
	/// </summary>
	public async Task<List<ClientStatusDto>?> GetClientsStatusAsync()
	{
		try
		{
			var response = await _httpClient.GetAsync("api/client/commands/clients-status");
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadFromJsonAsync<List<ClientStatusDto>>();
			}
			var errorContent = await response.Content.ReadAsStringAsync();
			_logger.LogError("Error getting clients status. Status: {StatusCode}, Body: {Body}", response.StatusCode, errorContent);
			Console.WriteLine($"API ERROR: {response.StatusCode} - {errorContent}");
			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting clients status");
			return null;
		}
	}

	public async Task<List<ClientStatusDto>?> GetClientsStatusLiteAsync()
	{
		// The fast path reads without the lock. It returns a new list so callers cannot change the
		// shared one, though the DTO items inside are the same objects.
		var now = DateTimeOffset.UtcNow;
		if (_clientsStatusLiteCache is not null && _clientsStatusLiteCacheExpiresAt > now)
		{
			return new List<ClientStatusDto>(_clientsStatusLiteCache);
		}

		await _clientsStatusLiteLock.WaitAsync();
		try
		{
			// Check again after getting the lock, because a caller that waited may find that
			// another one has already refreshed the cache.
			now = DateTimeOffset.UtcNow;
			if (_clientsStatusLiteCache is not null && _clientsStatusLiteCacheExpiresAt > now)
			{
				return new List<ClientStatusDto>(_clientsStatusLiteCache);
			}

			var response = await _httpClient.GetAsync("api/client/commands/clients-status-lite");
			if (response.IsSuccessStatusCode)
			{
				// A null body is stored as an empty list so the cache still counts as filled for 2
				// seconds. Failed responses are not cached, so the next call tries again.
				_clientsStatusLiteCache = await response.Content.ReadFromJsonAsync<List<ClientStatusDto>>() ?? [];
				_clientsStatusLiteCacheExpiresAt = DateTimeOffset.UtcNow.Add(ClientsStatusLiteCacheTtl);
				return new List<ClientStatusDto>(_clientsStatusLiteCache);
			}
			var errorContent = await response.Content.ReadAsStringAsync();
			_logger.LogError("Error getting lite clients status. Status: {StatusCode}, Body: {Body}", response.StatusCode, errorContent);
			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting lite clients status");
			return null;
		}
		finally
		{
			// Releasing in finally frees the permit on every return and every exception; otherwise
			// all later callers would wait forever.
			_clientsStatusLiteLock.Release();
		}
	}

	/// <summary>
	/// GetFromJsonAsync throws on a non-success status, so a 404 also ends in the catch and returns
	/// null.
	/// </summary>
	public async Task<ClientStatusDto?> GetClientStatusAsync(Guid clientLicenseId)
	{
		try
		{
			var response = await _httpClient.GetFromJsonAsync<ClientStatusDto>($"api/client/commands/{clientLicenseId}/status");
			return response;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting client status for {ClientLicenseId}", clientLicenseId);
			return null;
		}
	}

	public async Task<RemoteCommandDto?> SendCommandAsync(CreateRemoteCommandDto command)
	{
		try
		{
			var response = await _httpClient.PostAsJsonAsync("api/client/commands", command);
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadFromJsonAsync<RemoteCommandDto>();
			}
			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error sending command");
			return null;
		}
	}

	public async Task<bool> SetManualCurrentFilterAsync(SetManualCurrentFilterDto request)
	{
		try
		{
			var response = await _httpClient.PostAsJsonAsync("api/client/commands/manual-current-filter", request);
			if (response.IsSuccessStatusCode)
			{
				// Only the expiry is reset. The stale list stays in memory, but the fast path now
				// skips it, so the next lite call refetches instead of serving status from before
				// the filter change.
				_clientsStatusLiteCacheExpiresAt = DateTimeOffset.MinValue;
				return true;
			}

			var errorContent = await response.Content.ReadAsStringAsync();
			_logger.LogWarning("Failed to set manual current filter for {ClientLicenseId}: {StatusCode} - {Body}",
				request.ClientLicenseId,
				response.StatusCode,
				errorContent);
			return false;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error setting manual current filter for {ClientLicenseId}", request.ClientLicenseId);
			return false;
		}
	}

	public async Task<List<RemoteCommandDto>?> GetCommandHistoryAsync(Guid clientLicenseId, int take = 50)
	{
		try
		{
			var response = await _httpClient.GetFromJsonAsync<List<RemoteCommandDto>>(
				$"api/client/commands/history/{clientLicenseId}?take={take}");
			return response;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting command history");
			return null;
		}
	}

	public async Task<List<RemoteCommandDto>?> GetCommandHistoryLiteAsync(Guid clientLicenseId, int take = 50)
	{
		try
		{
			// For example, take=500 becomes 200 and take=0 becomes 1. GetCommandHistoryAsync
			// passes take through unclamped.
			var safeTake = Math.Clamp(take, 1, 200);
			var response = await _httpClient.GetFromJsonAsync<List<RemoteCommandDto>>(
				$"api/client/commands/history-lite/{clientLicenseId}?take={safeTake}");
			return response;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting lightweight command history");
			return null;
		}
	}

	public async Task<RemoteCommandDto?> GetCommandAsync(Guid commandId)
	{
		try
		{
			return await _httpClient.GetFromJsonAsync<RemoteCommandDto>($"api/client/commands/{commandId}");
		}
		catch (Exception ex)
		{
			// Errors here go to the console only, not to the logger.
			Console.WriteLine($"Error getting command: {ex.Message}");
			return null;
		}
	}

	public async Task<RemoteCommandDto?> CancelCommandAsync(Guid commandId)
	{
		try
		{
			var response = await _httpClient.PostAsync($"api/client/commands/{commandId}/cancel", null);
			if (response.IsSuccessStatusCode)
			{
				return await response.Content.ReadFromJsonAsync<RemoteCommandDto>();
			}
			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error cancelling command");
			return null;
		}
	}

	public async Task<bool> DeleteCommandAsync(Guid commandId)
	{
		try
		{
			_logger.LogDebug("Deleting command {CommandId}", commandId);
			var response = await _httpClient.DeleteAsync($"api/client/commands/{commandId}");
			if (!response.IsSuccessStatusCode)
			{
				var content = await response.Content.ReadAsStringAsync();
				_logger.LogWarning("Failed to delete command {CommandId}: {StatusCode} - {Content}", 
					commandId, response.StatusCode, content);
			}
			return response.IsSuccessStatusCode;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error deleting command {CommandId}", commandId);
			return false;
		}
	}

	public async Task<string?> GetAutoStretchedImageAsync(string thumbnailBase64)
	{
		// Empty or whitespace input returns null without hashing it or calling the server.
		if (string.IsNullOrWhiteSpace(thumbnailBase64))
			return null;

		// Hashing the whole base64 payload means identical thumbnails share one cache entry.
		var cacheKey = ComputeSha256(thumbnailBase64);
		// An expired entry that is still stored is ignored here and removed by a later cleanup
		// pass.
		if (_autoStretchCache.TryGetValue(cacheKey, out var cached) && cached.ExpiresAt > DateTimeOffset.UtcNow)
		{
			return cached.Result;
		}

		try
		{
			var request = new AutoStretchRequestDto { ThumbnailBase64 = thumbnailBase64 };
			var response = await _httpClient.PostAsJsonAsync("api/client/commands/auto-stretch", request);
			
			if (response.IsSuccessStatusCode)
			{
				// The body is returned as raw text, not deserialized as JSON. Blank results are
				// returned but not cached.
				var result = await response.Content.ReadAsStringAsync();
				if (!string.IsNullOrWhiteSpace(result))
				{
					CleanupAutoStretchCacheIfNeeded();
					_autoStretchCache[cacheKey] = (result, DateTimeOffset.UtcNow.Add(AutoStretchCacheTtl));
				}
				return result;
			}
			else
			{
				_logger.LogWarning("Failed to get auto-stretched image: {StatusCode}", response.StatusCode);
				return null;
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting auto-stretched image");
			return null;
		}
	}

	/// <summary>
	/// Called only before an insert. The first pass drops expired entries. If more than 2,000
	/// remain, the entries expiring soonest are removed; because the TTL is fixed, these are the
	/// ones inserted first. For example, 2,005 live entries lose the 5 earliest.
	/// </summary>
	private static void CleanupAutoStretchCacheIfNeeded()
	{
		var now = DateTimeOffset.UtcNow;
		foreach (var entry in _autoStretchCache)
		{
			if (entry.Value.ExpiresAt <= now)
			{
				_autoStretchCache.TryRemove(entry.Key, out _);
			}
		}

		if (_autoStretchCache.Count <= AutoStretchCacheMaxEntries)
		{
			return;
		}

		var toRemove = _autoStretchCache.Count - AutoStretchCacheMaxEntries;
		// ToList takes a snapshot so removal does not change the sequence being enumerated.
		// Concurrent writers can change the count between steps, so the cap is only approximate.
		foreach (var key in _autoStretchCache.OrderBy(static kvp => kvp.Value.ExpiresAt).Take(toRemove).Select(static kvp => kvp.Key).ToList())
		{
			_autoStretchCache.TryRemove(key, out _);
		}
	}

	/// <summary>
	/// The result is a 64-character uppercase hex string, so the same input always gives the same
	/// key.
	/// </summary>
	private static string ComputeSha256(string input)
	{
		var bytes = Encoding.UTF8.GetBytes(input);
		var hash = SHA256.HashData(bytes);
		return Convert.ToHexString(hash);
	}

	public async Task<List<WeatherDataPointDto>?> GetWeatherHistoryAsync(Guid clientLicenseId, int hours = 12)
	{
		try
		{
			var response = await _httpClient.GetFromJsonAsync<List<WeatherDataPointDto>>(
				$"api/client/commands/weather-history/{clientLicenseId}?hours={hours}");
			return response;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting weather history for client {ClientLicenseId}", clientLicenseId);
			return null;
		}
	}

	public async Task<List<GuidingHistoryPointDto>?> GetGuidingHistoryAsync(Guid clientLicenseId, int minutes = 5)
	{
		try
		{
			// Minutes are clamped to 1–15; for example, 30 becomes 15.
			var safeMinutes = Math.Clamp(minutes, 1, 15);
			var response = await _httpClient.GetFromJsonAsync<List<GuidingHistoryPointDto>>(
				$"api/client/commands/{clientLicenseId}/guiding-history?minutes={safeMinutes}");
			return response;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting guiding history for client {ClientLicenseId}", clientLicenseId);
			return null;
		}
	}

	public async Task<ClientStatusDto?> GetClientSequenceSnapshotAsync(Guid clientLicenseId)
	{
		try
		{
			var response = await _httpClient.GetFromJsonAsync<ClientStatusDto>(
				$"api/client/commands/{clientLicenseId}/sequence-snapshot");
			return response;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting sequence snapshot for client {ClientLicenseId}", clientLicenseId);
			return null;
		}
	}
}
