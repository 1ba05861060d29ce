/*
 * Each validator name and message part is a fixed string equal to its property name, so messages
 * show these keys as they stand. Only the last entry differs: @ merely marks a verbatim
 * identifier, and its text is the lowercase word.
 */
namespace Shared.Services;

/// <summary>
/// Names and message parts used by the validators. With no resource file behind them each key
/// stands for itself.
/// </summary>
public static class ValidationLoc
{
    public static string Aperture => "Aperture";
    public static string ArchivePath => "ArchivePath";
    public static string BasePath => "BasePath";
    public static string FilterList => "FilterList";
    public static string FocalLength => "FocalLength";
    public static string Latitude => "Latitude";
    public static string Longitude => "Longitude";
    public static string MinAltitude => "MinAltitude";
    public static string MustBeBetween => "MustBeBetween";
    public static string MustBeDifferentTo => "MustBeDifferentTo";
    public static string Name => "Name";
    public static string NotImpPath => "NotImpPath";
    public static string Notes => "Notes";
    public static string PathNotAccessible => "PathNotAccessible";
    public static string PixelCount => "PixelCount";
    public static string PixelSize => "PixelSize";
    public static string StoragePathNotValid => "StoragePathNotValid";
    public static string Timezone => "Timezone";
    public static string @and => "and";
}
