namespace Shared.Services.ImageGrading;

/// <summary>
/// AstroManager-native image metrics (not from APA / not from a plugin).
/// </summary>
public static class AstroManagerImageGradingMetricKeys
{
    /// <summary>
    /// String keys identify metrics by name, so changing a value breaks matches against stored or
    /// configured metrics.
    /// </summary>
    public const string CenterOffset = "centerOffset";
    public const string CameraTemperature = "cameraTemperature";
    public const string Eccentricity = "eccentricity";
}
