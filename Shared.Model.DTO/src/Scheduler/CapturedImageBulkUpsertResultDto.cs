/*
 * Splits a bulk upsert outcome into saved images and per-item failures; both lists start empty,
 * not null.
 */
using System.Collections.Generic;

namespace Shared.Model.DTO.Scheduler
{
    public class CapturedImageBulkUpsertResultDto
    {
        public List<CapturedImageDto> SavedImages { get; set; } = [];
        public List<ImportBatchItemFailureDto> Failures { get; set; } = [];
    }
}
