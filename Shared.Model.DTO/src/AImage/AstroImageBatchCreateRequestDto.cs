/*
 * Carries the list of image records sent in one batch create request.
 */
using System.Collections.Generic;

namespace Shared.Model.DTO.AImage;

public class AstroImageBatchCreateRequestDto
{
    public List<AstroImageDto> Images { get; set; } = new();
}
