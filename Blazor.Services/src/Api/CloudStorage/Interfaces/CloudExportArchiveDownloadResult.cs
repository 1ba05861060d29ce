/*
 * Immutable record describing a downloaded export archive: saved path, file name, content type,
 * bytes.
 */
namespace Blazor.Services.Api.CloudStorage.Interfaces;

public sealed record CloudExportArchiveDownloadResult(string FilePath, string FileName, string ContentType, long BytesDownloaded);
