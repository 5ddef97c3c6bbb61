/*
 * Serves three fixed themes and resolves the current one from the user settings. Setting a theme
 * writes its code into the settings and saves them at once.
 */
using System.Runtime.InteropServices;
using LorsaLio.LocalMoney.Features.UserSettings;

namespace LorsaLio.LocalMoney.Features.Themes;

/// <summary>
/// Holds the themes os, light and dark; the current one is kept in the user settings.
/// </summary>
public class ThemesService : IThemesService
{
    private readonly IUserSettingsService _userSettingsService;

    public ThemesService(IUserSettingsService userSettingsService)
    {
        _userSettingsService = userSettingsService;
        // Keys ignore case, so a stored code such as "Dark" still finds its theme.
        Themes = new[] { "os", "light", "dark" }
            .ToDictionary(code => code, code => new Theme { Code = code, NameKey = "themes/" + code }, StringComparer.OrdinalIgnoreCase);
        // Any platform that is neither Windows nor macOS counts as Linux.
        OSPlatform = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OSPlatform.Windows
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OSPlatform.OSX : OSPlatform.Linux;
    }

    public string ThemeCssFilePath => Path.Combine(AppContext.BaseDirectory, "Themes", CurrentTheme.Code + ".css");

    public Theme CurrentTheme
    {
        // A null or unknown stored code falls back to the os theme instead of throwing.
        get => Themes.TryGetValue(_userSettingsService.UserSettings.CurrentThemeCode ?? "", out var theme) ? theme : Themes["os"];
        set
        {
            _userSettingsService.UserSettings.CurrentThemeCode = value.Code;
            _userSettingsService.Save();
        }
    }

    public Dictionary<string, Theme> Themes { get; }

    public OSPlatform OSPlatform { get; }
}
