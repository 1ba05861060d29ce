/*
 * Immutable record holding image bytes in memory with their content type, not a file path.
 */
namespace Blazor.Services.Api.CloudStorage.Interfaces;

public sealed record CloudImageContentResult(byte[] Content, string ContentType);
