/*
 * Immutable record reporting an upload's stage, bytes sent so far, total bytes and percent.
 */
namespace Blazor.Services.Api.CloudStorage;

public sealed record CloudUploadProgressInfo(CloudUploadStage Stage, long BytesTransferred, long TotalBytes, double Percent);
