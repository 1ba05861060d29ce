/*
 * Reports a batch image create, with the records created and the per-item failures kept apart.
 */
using System.Collections.Generic;
using Shared.Model.DTO.Scheduler;

namespace Shared.Model.DTO.AImage;

public class AstroImageBatchCreateResultDto
{
    public List<AstroImageDto> CreatedImages { get; set; } = new();
    public List<ImportBatchItemFailureDto> Failures { get; set; } = new();
}
