namespace Blazor.UI.RCL.Components.Pages.AImage;

/// <summary>
/// One label/value row shown by the review metrics tool.
/// </summary>
public sealed record ImageReviewMetricValue(string Label, string Value);
