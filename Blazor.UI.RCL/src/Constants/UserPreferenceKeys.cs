/*
 * Holds the string keys for user preferences. The dotted prefix of each key groups it by area,
 * such as tools or the image library.
 */
namespace Blazor.UI.RCL.Constants;

public static class UserPreferenceKeys
{
    public const string AstapExecutablePath = "tools.astap.executablePath";
    public const string ImageLibraryReviewMode = "images.library.reviewMode";
    public const string ImageLibraryCompactColumns = "images.library.compact.columns";
    public const string ImageLibraryCompactColumnConfigs = "images.library.compact.columnConfigs";
}
