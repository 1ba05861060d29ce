/*
 * Request to publish an integration preview to a community target, with an optional title and
 * SetAsPreferredPreview defaulting to true.
 */
namespace Shared.Model.DTO.ATarget;

public class PublishIntegrationPreviewToCommunityTargetDto
{
    public Guid IntegrationPreviewId { get; set; }
    public string? TitleOverride { get; set; }
    public bool SetAsPreferredPreview { get; set; } = true;
}
