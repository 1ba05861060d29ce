/*
 * Immutable record describing a downloaded calibration asset: saved path, name, content type, byte
 * count.
 */
namespace Blazor.Services.Api.CloudStorage.Interfaces;

public sealed record CalibrationAssetDownloadResult(string FilePath, string FileName, string ContentType, long BytesDownloaded);
