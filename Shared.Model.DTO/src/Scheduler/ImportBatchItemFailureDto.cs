/*
 * Describes one failed batch item; ImageId is nullable, and IsDuplicate separates duplicates from
 * other errors.
 */
using System;

namespace Shared.Model.DTO.Scheduler
{
    public class ImportBatchItemFailureDto
    {
        public Guid? ImageId { get; set; }
        public string FileName { get; set; }
        public string Error { get; set; } = string.Empty;
        public bool IsDuplicate { get; set; }
    }
}
