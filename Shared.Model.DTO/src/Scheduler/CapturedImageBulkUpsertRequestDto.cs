/*
 * Batch of captured images to upsert; RecalculateGoalProgress is true unless a request sets it
 * otherwise.
 */
using System.Collections.Generic;

namespace Shared.Model.DTO.Scheduler
{
    public class CapturedImageBulkUpsertRequestDto
    {
        public List<CapturedImageDto> Images { get; set; } = [];
        public bool RecalculateGoalProgress { get; set; } = true;
    }
}
