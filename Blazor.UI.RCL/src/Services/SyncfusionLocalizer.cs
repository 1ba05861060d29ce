using System.Resources;
using Blazor.UI.RCL.LocalizationResources;

namespace Blazor.UI.RCL.Services;

/// <summary>
/// The text source for the Syncfusion components' own words, read from the SfResources tables.
/// </summary>
public class SyncfusionLocalizer : Syncfusion.Blazor.ISyncfusionStringLocalizer
{
    public ResourceManager ResourceManager => SfResources.ResourceManager;

    /// <summary>
    /// The text for a key in the current UI culture; with no resource for the key, the key itself.
    /// </summary>
    public string GetText(string key)
    {
        try
        {
            return ResourceManager.GetString(key) ?? key;
        }
        catch (MissingManifestResourceException)
        {
            return key;
        }
    }
}
