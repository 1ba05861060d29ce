/*
 * One page of captured images with the total count and the Skip and Take values used; Items
 * defaults to an empty array.
 */
using System;
using System.Collections.Generic;

namespace Shared.Model.DTO.Scheduler
{
    public class PagedCapturedImagesResultDto
    {
        public IReadOnlyList<CapturedImageDto> Items { get; set; } = Array.Empty<CapturedImageDto>();
        public int TotalCount { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }
}
