using Microsoft.Extensions.Configuration;

namespace Blazor.UI.RCL.Services;

public class OfflineDatabaseConfigService
{
    private readonly IConfiguration _configuration;

    public OfflineDatabaseConfigService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// A missing OfflineDatabase:EnableOfflineDatabase key yields true, so offline loading stays on
    /// unless configuration sets it false.
    /// </summary>
    public bool ShouldLoadOfflineDatabase() =>
        _configuration.GetValue("OfflineDatabase:EnableOfflineDatabase", defaultValue: true);

    /// <summary>
    /// Always false, whatever the configuration holds.
    /// </summary>
    public bool PreferOnlineSearch() => false;

    /// <summary>
    /// Like the offline switch, a missing key defaults to true.
    /// </summary>
    public bool UseAsyncInitialization() =>
        _configuration.GetValue("OfflineDatabase:AsyncInitialization", defaultValue: true);

    /// <summary>
    /// Always false; no setting is read.
    /// </summary>
    public bool IsAndroid() => false;
}
