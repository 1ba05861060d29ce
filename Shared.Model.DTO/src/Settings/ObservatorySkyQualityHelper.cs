namespace Shared.Model.DTO.Settings;

/// <summary>
/// Conversions between the sky brightness an observatory reports (SQM, mag/arcsec²) and the
/// Bortle class.
/// </summary>
public static class ObservatorySkyQualityHelper
{
    /// <summary>
    /// The Bortle class (1 darkest .. 9 brightest) of a sky brightness in mag/arcsec²; a value
    /// on a limit belongs to the darker class.
    /// </summary>
    public static int DeriveBortleClassFromSkyQuality(double skyQualityMpsas)
    {
        if (skyQualityMpsas >= 21.99) return 1;
        if (skyQualityMpsas >= 21.89) return 2;
        if (skyQualityMpsas >= 21.69) return 3;
        if (skyQualityMpsas >= 20.49) return 4;
        if (skyQualityMpsas >= 19.50) return 5;
        if (skyQualityMpsas >= 18.94) return 6;
        if (skyQualityMpsas >= 18.38) return 7;
        if (skyQualityMpsas >= 17.80) return 8;
        return 9;
    }
}
