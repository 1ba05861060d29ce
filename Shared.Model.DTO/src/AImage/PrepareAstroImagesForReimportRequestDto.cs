/*
 * Holds the image ids to prepare for reimport, and the counts of what was deleted or not found.
 */
using System;
using System.Collections.Generic;

namespace Shared.Model.DTO.AImage;

public class PrepareAstroImagesForReimportRequestDto
{
    public List<Guid> AstroImageIds { get; set; } = new();
}

public class PrepareAstroImagesForReimportResultDto
{
    public int RequestedCount { get; set; }
    public int AstroImageDeletedCount { get; set; }
    public int CapturedImageDeletedCount { get; set; }
    public int NotFoundCount { get; set; }
}
