/*
 * Maps an AstroBin search response, made of "meta" and "objects", into typed parts.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Shared.Model.DTO.AstroBin;

public class AstroBinSearchResponseDto
{
    /// <summary>
    /// Both properties start as new instances, so an empty response still gives non-null defaults.
    /// </summary>
    [JsonPropertyName("meta")]    public AstroBinMetaDto Meta { get; set; } = new();
    [JsonPropertyName("objects")] public List<AstroBinImageDto> Objects { get; set; } = new();
}
