/*
 * Immutable record describing a downloaded original captured image: saved path, name, type, bytes.
 */
namespace Blazor.Services.Api.CloudStorage.Interfaces;

public sealed record CapturedImageOriginalDownloadResult(string FilePath, string FileName, string ContentType, long BytesDownloaded);
