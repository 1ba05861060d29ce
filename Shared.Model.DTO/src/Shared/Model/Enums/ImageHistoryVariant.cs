namespace Shared.Model.Enums;

/// <summary>
/// Which rendering of a captured image the backend returns.
/// </summary>
public enum ImageHistoryVariant
{
    ViewPreview
}
