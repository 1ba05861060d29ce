/*
 * Immutable download progress record; total bytes and percent are nullable, so either may be
 * absent.
 */
namespace Blazor.Services.Api.CloudStorage.Interfaces;

public sealed record CloudDownloadProgressInfo(long BytesTransferred, long? TotalBytes, double? Percent);
