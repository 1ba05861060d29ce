/*
 * Resolves per-user config and cache folders following the XDG base directory convention. Each
 * property read checks the environment again and creates the folder if it is missing before
 * returning it.
 */
using System;
using System.IO;

namespace Blazor.UI.LinuxDesktop.Services;

internal static class LinuxAppPaths
{
    public static string ConfigDirectory
    {
        get
        {
            var configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

            if (string.IsNullOrWhiteSpace(configHome))
            {
                // An unset or whitespace-only XDG_CONFIG_HOME falls back to ~/.config. For
                // example, home /home/u gives /home/u/.config/AstroManager.
                configHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
            }

            var directory = Path.Combine(configHome, "AstroManager");
            Directory.CreateDirectory(directory);
            return directory;
        }
    }

    public static string CacheDirectory
    {
        get
        {
            var cacheHome = Environment.GetEnvironmentVariable("XDG_CACHE_HOME");

            if (string.IsNullOrWhiteSpace(cacheHome))
            {
                cacheHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache");
            }

            var directory = Path.Combine(cacheHome, "AstroManager");
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
