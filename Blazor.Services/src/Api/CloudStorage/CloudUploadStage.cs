/*
 * Four upload stages with implicit values 0 (Preparing) through 3 (Completed).
 */
namespace Blazor.Services.Api.CloudStorage;

public enum CloudUploadStage
{
    Preparing,
    Uploading,
    Finalizing,
    Completed,
}
