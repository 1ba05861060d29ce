namespace Blazor.Model.AImage;

/// <summary>
/// Canonical FITS keyword aliases used by the import review, insight, and quality panels.
/// </summary>
/// <remarks>
/// <para>
/// This keeps keyword selection consistent across models, docs, and client cards while still
/// allowing broader provider-specific aliases to be added in one place when needed.
/// </para>
/// </remarks>
public static class ImportReviewMetricHeaderKeywords
{
    /// <summary>
    /// FITS header keywords are at most 8 characters, and every name here fits. HFR is half of HFD,
    /// so an HFD of 4.0 px is an HFR of 2.0.
    /// </summary>
    public const string Hfr = "HFR";
    public const string Hfd = "HFD";
    public const string StarCount = "STARS";
    public const string SignalToNoiseRatio = "SNR";
    public const string Eccentricity = "ECCENT";
    public const string MedianAdu = "MEDIAN";
    public const string BackgroundMean = "BKGMEAN";
    public const string BackgroundNoise = "BKGSTD";
    public const string Altitude = "OBJCTALT";
    public const string Airmass = "AIRMASS";
    public const string GradeBand = "GRADE";
    public const string GradeScore = "GRDSCORE";

    /// <summary>
    /// Each alias array lists the canonical keyword first, followed by other spellings. readonly
    /// fixes only the array reference, so writing an element changes the aliases for every user.
    /// </summary>
    public static readonly string[] HfrAliases = [Hfr];
    public static readonly string[] HfdAliases = [Hfd];
    public static readonly string[] StarCountAliases = [StarCount, "STARCNT"];
    public static readonly string[] SignalToNoiseRatioAliases = [SignalToNoiseRatio];
    public static readonly string[] EccentricityAliases = [Eccentricity, "ECC", "ECCEN"];
    public static readonly string[] MedianAduAliases = [MedianAdu];
    public static readonly string[] BackgroundMeanAliases = [BackgroundMean, "MEAN"];
    public static readonly string[] BackgroundNoiseAliases = [BackgroundNoise, "STDDEV"];
    public static readonly string[] AltitudeAliases = [Altitude, "ALTITUDE"];
    public static readonly string[] AirmassAliases = [Airmass];
    public static readonly string[] GradeBandAliases = [GradeBand, "QUALITY", "AMGRADE", "AM_GRADE", "GRDBAND", "GRADEBND"];
    public static readonly string[] GradeScoreAliases = [GradeScore, "SCORE", "AM_SCORE", "AMSCORE", "AMGRDSCR", "GRADESCR"];
}
